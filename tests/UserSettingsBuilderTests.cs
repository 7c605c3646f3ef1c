/*
 * Checks how UserSettingsBuilder turns the saved user settings and the BIOS system family into a
 * proxy and a compiled component filter. Kept applies that filter to a fixed table of six
 * components and labels each survivor by its criticality, type and category. The filter drops the
 * component that is not in the inventory in every test, so the "Critical-Driver-Audio" label
 * appears at most once. Alienware families use the user's level, type and category choices. Other
 * brands keep Critical or Recommended components unless the client runs as the commercial
 * executable.
 */
using System;
using System.Linq;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Xunit;
using Level = Torritix.Obviria.UserSettings.Configuration.Settings.UpdateFilter.RecommendedLevel;
using Kind = Torritix.Obviria.UserSettings.Configuration.Settings.UpdateFilter.UpdateType;
using Category = Torritix.Obviria.UserSettings.Configuration.Settings.UpdateFilter.DeviceCategory;

namespace Torritix.Obviria.UpdateScheduler.Tests
{
    public class UserSettingsBuilderTests : DataFolder
    {
        private const string Family = "HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System\\BIOS\\SystemFamily";

        // Name: criticality, type, category, in the inventory.
        private static readonly SoftwareComponentFilter[] Components = new[]
        {
            ("critical-driver-audio", "Critical", "Driver", "Audio", true),
            ("critical-driver-audio-absent", "Critical", "Driver", "Audio", false),
            ("security-bios-chipset", "Security", "BIOS", "Chipset", true),
            ("recommended-driver-video", "Recommended", "Driver", "Video", true),
            ("optional-app-camera", "Optional", "Application", "Camera", true),
            ("critical-dock-storage", "Critical", "Dock", "Storage", true),
        }.Select(c => new SoftwareComponentFilter { Criticality = c.Item2, ComponentType = c.Item3, Category = c.Item4, IsInventoryComponent = c.Item5 }).ToArray();

        private static string[] Kept()
        {
            // Compile is called on each call, so every call reflects the settings stored at that
            // moment.
            Predicate<SoftwareComponentFilter> filter = UserSettingsBuilder.UserCustomizedFilter.Compile();
            return Components.Where(c => filter(c)).Select(c => $"{c.Criticality}-{c.ComponentType}-{c.Category}").ToArray();
        }

        [Fact]
        public void ProxyAndFilterFollowTheSavedSettings()
        {
            Registry((Family, "Alienware"));
            // With the default proxy in use, no custom proxy object is built.
            Assert.Null(UserSettingsBuilder.UserCustomizedProxy);

            Set(typeof(Settings.General.CustomProxySettings), "UseDefaultProxy", false);
            Set(typeof(Settings.General.CustomProxySettings), "Server", "proxy.example:8080");
            Set(typeof(Level), "IsRecommendedUpdatesSelected", false);

            Assert.Equal("proxy.example:8080", UserSettingsBuilder.UserCustomizedProxy.Server);
            // With Recommended turned off, only critical components remain. The security BIOS
            // entry is dropped by its level.
            Assert.Equal(new[] { "Critical-Driver-Audio", "Critical-Dock-Storage" }, Kept());
        }

        [Fact]
        public void GroupsAreJoinedWithAndTheirOptionsWithOr()
        {
            // The lowercase family name still gets the user's choices applied, unlike the other
            // brand in the last test.
            Registry((Family, "alienware"));
            Set(typeof(Level), "IsSecurityUpdatesSelected", true);
            Set(typeof(Kind), "IsBiosSelected", true);
            Set(typeof(Kind), "IsUpdateTypeOtherSelected", true);
            // Security-BIOS-Chipset passes because Security matches the level group and BIOS
            // matches the type group. A component must match an option in every group.
            Assert.Equal(new[] { "Security-BIOS-Chipset", "Critical-Dock-Storage" }, Kept());

            Set(typeof(Category), "IsDeviceCategoryOtherSelected", true);
            Set(typeof(Kind), "IsApplicationSelected", true);
            Set(typeof(Level), "IsOptionalUpdatesSelected", true);
            Assert.Equal(new[] { "Optional-Application-Camera" }, Kept());
        }

        [Fact]
        public void NothingSelectedThrows()
        {
            Registry((Family, "Alienware"));
            Set(typeof(Level), "IsCriticalUpdatesSelected", false);
            Set(typeof(Level), "IsRecommendedUpdatesSelected", false);

            // With no level selected there is no expression, and reading the filter then throws an
            // ArgumentException or a subtype.
            Assert.Null(UserSettingsBuilder.GetFilterExpression());
            Assert.ThrowsAny<ArgumentException>(() => UserSettingsBuilder.UserCustomizedFilter);
        }

        [Fact]
        public void OtherBrandsKeepCriticalOrRecommendedWhateverIsSelected()
        {
            Registry((Family, "Brelmont"));
            Set(typeof(Level), "IsCriticalUpdatesSelected", false);
            Set(typeof(Level), "IsRecommendedUpdatesSelected", false);
            Set(typeof(Level), "IsSecurityUpdatesSelected", true);
            Set(typeof(Kind), "IsBiosSelected", true);
            // The selections above are ignored: the critical and recommended components in the
            // inventory pass, and the security BIOS entry does not.
            Assert.Equal(new[] { "Critical-Driver-Audio", "Recommended-Driver-Video", "Critical-Dock-Storage" }, Kept());

            // An unknown brand running as the commercial client uses the user's choice.
            Set(typeof(Settings), "AppExeName", "TorritixCommandUpdate");
            Assert.Equal(new[] { "Security-BIOS-Chipset" }, Kept());
        }
    }
}
