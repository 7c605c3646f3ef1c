/*
 * Checks that SystemStartMode reads the setup image state and the OOBE flag from the registry,
 * throws ArgumentException when either value is absent, and derives the post-OOBE quiet period
 * from the stored completion timestamp.
 */
using System;
using Torritix.Obviria.ServiceShell.Configuration;
using Xunit;

namespace Torritix.Obviria.UpdateScheduler.Tests
{
    public class SystemStartModeTests : DataFolder
    {
        private const string ImageState = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Setup\\State\\ImageState";
        private const string OOBEInProgress = "HKEY_LOCAL_MACHINE\\SYSTEM\\Setup\\OOBEInProgress";

        [Fact]
        public void SetupStateFollowsTheRegistry()
        {
            Registry((ImageState, "image_state_complete"), (OOBEInProgress, 0));
            Assert.False(SystemStartMode.AuditMode);
            Assert.False(SystemStartMode.OOBEInProgress);

            // The undeployable image state reads as audit mode, and a flag of 1 reads as OOBE in
            // progress.
            Registry((ImageState, "IMAGE_STATE_UNDEPLOYABLE"), (OOBEInProgress, 1));
            Assert.True(SystemStartMode.AuditMode);
            Assert.True(SystemStartMode.OOBEInProgress);
        }

        [Fact]
        public void AbsentRegistryValuesThrow()
        {
            Assert.Throws<ArgumentException>(() => SystemStartMode.AuditMode);
            Assert.Throws<ArgumentException>(() => SystemStartMode.OOBEInProgress);
        }

        [Fact]
        public void QuietPeriodLastsAnHourAfterOOBE()
        {
            // At 50 and 70 minutes ago, the two cases sit 10 minutes either side of the cutoff, so
            // a slow test run cannot flip either result.
            Set(typeof(ServiceCfg.UpdateScheduler), "OOBECompleteTimestamp", DateTime.Now.AddMinutes(-50));
            Assert.True(SystemStartMode.QuietPeriodPostOOBE);

            Set(typeof(ServiceCfg.UpdateScheduler), "OOBECompleteTimestamp", DateTime.Now.AddMinutes(-70));
            Assert.False(SystemStartMode.QuietPeriodPostOOBE);
        }
    }
}
