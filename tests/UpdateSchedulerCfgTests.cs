/*
 * Checks that UpdateSchedulerCfg returns defaults for values that are not set, writes assigned
 * values into settings.json, and keeps the nested Boot class in its own handler. Assigning
 * ConfigValue<bool>.Default removes the key from settings.json rather than storing a value.
 */
using System.IO;
using Torritix.Obviria.Configuration;
using Xunit;

namespace Torritix.Obviria.UpdateScheduler.Tests
{
    public class UpdateSchedulerCfgTests : DataFolder
    {
        [Fact]
        public void SetValuesPersistAndUnsetOnesGiveDefaults()
        {
            Assert.Equal(3, (int)UpdateSchedulerCfg.AutoUpdateIntervalDays);
            Assert.Equal(5.0, (double)UpdateSchedulerCfg.FirstScanDelayMinutes);
            Assert.Equal(UpdateSchedulerCfg.RemindMeLaterInterval.OneHour, (UpdateSchedulerCfg.RemindMeLaterInterval)UpdateSchedulerCfg.RemindMeLaterIntervalHours);

            UpdateSchedulerCfg.RemindMeLaterIntervalHours = UpdateSchedulerCfg.RemindMeLaterInterval.ThreeDays;
            UpdateSchedulerCfg.Boot.BootCounter = 2;

            string stored = File.ReadAllText(DataFile("settings.json"));
            // The stored number is the enum's value, so the interval is saved as a count of hours.
            Assert.Contains("\"RemindMeLaterIntervalHours\": 72", stored);
            Assert.Equal(UpdateSchedulerCfg.RemindMeLaterInterval.ThreeDays, (UpdateSchedulerCfg.RemindMeLaterInterval)UpdateSchedulerCfg.RemindMeLaterIntervalHours);
            Assert.Equal(2, (int)UpdateSchedulerCfg.Boot.BootCounter);
        }

        [Fact]
        public void BootValuesAreKeptApartFromTheOuterOnes()
        {
            UpdateSchedulerCfg.Boot.BootCounter = 7;
            UpdateSchedulerCfg.CurrentActionEvent = 4;

            // Reading each name through the other class's handler gives 0. A key set on one class
            // is therefore not visible from the other.
            Assert.Equal(0, (int)ConfigManager.GetHandler(typeof(UpdateSchedulerCfg)).Get(0, "BootCounter"));
            Assert.Equal(0, (int)ConfigManager.GetHandler(typeof(UpdateSchedulerCfg.Boot)).Get(0, "CurrentActionEvent"));
            Assert.Equal(7, (int)UpdateSchedulerCfg.Boot.BootCounter);
        }

        [Fact]
        public void AssigningDefaultPutsTheDefaultBack()
        {
            UpdateSchedulerCfg.IsFirstScanAfterOOBEPending = true;

            UpdateSchedulerCfg.IsFirstScanAfterOOBEPending = ConfigValue<bool>.Default;

            Assert.False(UpdateSchedulerCfg.IsFirstScanAfterOOBEPending);
            // After the reset the key is gone from the file, and reading it gives the default
            // false.
            Assert.DoesNotContain("IsFirstScanAfterOOBEPending", File.ReadAllText(DataFile("settings.json")));
        }
    }
}
