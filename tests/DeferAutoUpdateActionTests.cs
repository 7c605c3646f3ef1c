/*
 * Exercises the deferred auto-update action end to end against a copied example data folder,
 * either through Program.Main with the "AutoUpdate" and "DeferAutoUpdate" verbs or directly
 * through Run. The checks cover the action's result codes, the installed "Audio Driver" version,
 * the notifications log and the three deferral settings. xUnit builds a new instance for every
 * test, so the constructor's setup runs again before each one.
 */
using System;
using System.IO;
using System.Linq;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UpdateScheduler.Actions;
using Torritix.Obviria.UserSettings.Configuration;
using Xunit;

namespace Torritix.Obviria.UpdateScheduler.Tests
{
    public class DeferAutoUpdateActionTests : DataFolder
    {
        /// <summary>
        /// This must be a compile-time constant because it is also passed as an InlineData
        /// attribute argument.
        /// </summary>
        private const string Commercial = "TorritixCommandUpdate";

        public DeferAutoUpdateActionTests()
        {
            CopyExample();
            // OtherScheduleModesDoNothing shows that other modes make the action return Unknown,
            // so this mode is the baseline every other test relies on.
            Set(typeof(Settings.Schedule), "ScheduleMode", ScheduleModeOption.DottedAndCriticalUpdates);
        }

        /// <summary>
        /// The action is disposed by the using block even if Start throws; the cast throws
        /// InvalidCastException if Start returns another result type.
        /// </summary>
        private static AutoUpdateActionResult Run(string application)
        {
            using (var action = new DeferAutoUpdateAction(new ApplicationInfo(application)))
            {
                return (AutoUpdateActionResult)action.Start();
            }
        }

        /// <summary>
        /// Writing one marker value into all three settings lets a test prove that each of them was
        /// cleared, not just one.
        /// </summary>
        private static void SetDeferral(string value)
        {
            ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp = value;
            ServiceCfg.UpdateScheduler.MaximumDeferralInstallTime = value;
            ServiceCfg.UpdateScheduler.DeferralInstallInterval = value;
        }

        /// <summary>
        /// Keeps the same order as SetDeferral so results compare directly against an array of
        /// three empty strings.
        /// </summary>
        private static string[] Deferral() => new string[]
        {
            ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp, ServiceCfg.UpdateScheduler.MaximumDeferralInstallTime, ServiceCfg.UpdateScheduler.DeferralInstallInterval
        };

        [Theory]
        [InlineData("TorritixTpad")]
        [InlineData(Commercial)]
        public void EachRunTakesTheNextDeferralTimeAndTheLastInstalls(string application)
        {
            // With deferral enabled, the initial AutoUpdate run stores a JSON array of timestamps
            // instead of installing at once.
            Set(typeof(Settings.Schedule), "InstallationDeferral", true);
            Program.Main(new[] { "AutoUpdate", application });
            var scheduler = Scheduler.Scheduler.CreateScheduler(ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath);
            var times = Json.Deserialize<DateTime[]>(ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp);

            // With three stored timestamps, runs one to three move the app's single scheduled
            // event to timestamps one, two and three, and the driver stays at 6.0.0 throughout.
            foreach (DateTime time in times)
            {
                Program.Main(new[] { "DeferAutoUpdate", application });
                Assert.Equal(time, ((ScheduledEvent)scheduler.GetEvents(application).Single()).Time);
                Assert.Equal("6.0.0", Installed("Audio Driver"));
            }
            // Counts lines of the JSON-lines log that contain the quoted event name, across the
            // whole sequence so far.
            Assert.Equal(2, Notifications().Split('\n').Count(line => line.Contains("\"UpdatesInstallationStarted\"")));

            // Once the timestamps are used up, the next run installs and empties all three
            // deferral settings.
            Program.Main(new[] { "DeferAutoUpdate", application });
            Assert.Equal("6.0.1", Installed("Audio Driver"));
            Assert.Equal(new[] { "", "", "" }, Deferral());
        }

        [Fact]
        public void NothingToInstallClearsTheDeferral()
        {
            SetDeferral("4");
            // An empty JSON array as the catalog leaves nothing applicable to install.
            File.WriteAllText(DataFile("catalog/catalog.json"), "[]");

            Assert.Equal(AutoUpdateActionResultCode.Complete, Run(Commercial).Code);

            Assert.Equal(new[] { "", "", "" }, Deferral());
        }

        [Fact]
        public void OtherScheduleModesDoNothing()
        {
            Set(typeof(Settings.Schedule), "ScheduleMode", ScheduleModeOption.AllUpdates);
            Assert.Equal(AutoUpdateActionResultCode.Unknown, Run(Commercial).Code);
            Assert.Equal(AutoUpdateActionResultCode.Unknown, Run("TorritixTpad").Code);
            Assert.Equal("6.0.0", Installed("Audio Driver"));
        }

        [Fact]
        public void NotificationsFollowTheConnectionAndTheAutomationMode()
        {
            Set(typeof(Settings.Schedule), "AutomationMode", AutomationModes.DownloadAndNotify);
            Run(Commercial);
            Assert.Contains("\"UpdatesAvailableDownloadOnly\"", Notifications());

            Set(typeof(Settings.Schedule), "AutomationMode", AutomationModes.DownloadAndInstall);
            Environment.SetEnvironmentVariable("OBVIRIA_METERED", "1");
            // Truncating the log stops the next Contains check from matching output from the first
            // run.
            File.WriteAllText(DataFile("notifications.jsonl"), "");
            Run(Commercial);
            Assert.Contains("\"UpdatesAvailableNoninstalled\"", Notifications());
        }

        [Fact]
        public void FailuresGiveTheirCodes()
        {
            Environment.SetEnvironmentVariable("OBVIRIA_USER_BUSY", "1");
            Assert.Equal(AutoUpdateActionResultCode.PostponeAutoUpdateAction, Run(Commercial).Code);
            // Setting the variable to null deletes it, so later runs in this test are not
            // postponed.
            Environment.SetEnvironmentVariable("OBVIRIA_USER_BUSY", null);

            var operations = new InterruptedOperations();
            operations.AddInterruptedOperation(InterruptedOperationsTypes.NetworkDisconnected, InterruptionTypes.ServiceNotReady);
            // Without a catalog the run fails. The assertion that follows shows that the failed
            // run also cleared the interruption recorded just before it.
            File.Delete(DataFile("catalog/catalog.json"));
            Assert.Equal(AutoUpdateActionResultCode.ActionFailed, Run(Commercial).Code);
            Assert.False(operations.CheckForAnyInterruptedOperation());
            // A fresh action that has not yet been started also has to end with ActionFailed.
            Assert.Equal(AutoUpdateActionResultCode.ActionFailed, StartAgainAfterAFailedEnd(new DeferAutoUpdateAction(new ApplicationInfo(Commercial))).Code);
        }

        [Fact]
        public void StopDuringADownloadCancelsTheRun()
        {
            using (var action = new DeferAutoUpdateAction(new ApplicationInfo(Commercial)))
            {
                // The using block disposes the action after the cancelled run.
                Assert.Equal(AutoUpdateActionResultCode.ActionCancelled, StopDuringDownload(action).Code);
            }
        }
    }
}
