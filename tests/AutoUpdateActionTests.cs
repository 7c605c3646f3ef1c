/*
 * Drives AutoUpdateAction, and Program.Main for it, against a copy of the example data folder. It
 * checks the result codes, the inventory that the stub update client writes, and the notifications
 * file. Each test gets a fresh folder through DataFolder and changes settings with Set. It steers
 * the stubs through OBVIRIA_USER_BUSY and OBVIRIA_METERED, which they read on every call, so a
 * change takes effect on the next run.
 */
using System;
using System.IO;
using System.Linq;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UpdateScheduler.Actions;
using Torritix.Obviria.UserSettings.Configuration;
using Xunit;

namespace Torritix.Obviria.UpdateScheduler.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so every test starts
    /// from the example folder and ends with the environment variables cleared.
    /// </summary>
    public class AutoUpdateActionTests : DataFolder
    {
        private const string Consumer = "TorritixTpad";
        private const string Commercial = "TorritixCommandUpdate";

        public AutoUpdateActionTests()
        {
            // The base constructor has already created the folder and pointed OBVIRIA_DATA at it,
            // so the copy lands where the stubs read.
            CopyExample();
        }

        private static AutoUpdateActionResult Run(string application)
        {
            using (var action = new AutoUpdateAction(new ApplicationInfo(application)))
            {
                return (AutoUpdateActionResult)action.Start();
            }
        }

        [Fact]
        public void TheStartInstallsTheFilteredUpdatesAndTheNextRunFindsNothingLeft()
        {
            var output = new StringWriter();
            // Console output is captured to compare the summary line each Program.Main run writes.
            // RemoveEmptyEntries below drops the empty piece after the last newline.
            Console.SetOut(output);

            Program.Main(new[] { "AutoUpdate", Consumer });
            // The reboot the BIOS package needs outlives the service going back to idle.
            Assert.Equal(UpdateClient.ServiceStateMonitor.ServiceStates.RebootNeeded, (UpdateClient.ServiceStateMonitor.ServiceStates)ServiceCfg.UpdateScheduler.CurrentUpdateState);
            // The first run's install wrote the new versions to inventory.json, and the stub scan
            // keeps only catalog packages newer than their installed version, so this run reports
            // a count of 0.
            Program.Main(new[] { "AutoUpdate", Consumer });

            Assert.Equal(new[] { "Code: Complete, Result: True, Count: 2", "Code: Complete, Result: True, Count: 0" },
                output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            // The prescribed package first, then the critical and recommended ones; the optional one stays.
            Assert.Equal(new[] { "3.2.0", "6.0.1", "1.12.0", "21.0.0" },
                new[] { "Update Service Component", "Audio Driver", "System BIOS", "Network Driver" }.Select(Installed));
        }

        [Fact]
        public void LowerAutomationModesOnlyNotify()
        {
            Set(typeof(Settings.Schedule), "AutomationMode", AutomationModes.NotifyAndScan);

            var result = Run(Commercial);

            Assert.Equal(AutoUpdateActionResultCode.Complete, result.Code);
            Assert.Contains("\"UpdateAvailable\"", Notifications());
            Assert.Equal("6.0.0", Installed("Audio Driver"));
        }

        [Fact]
        public void MeteredConnectionsSkipPrescribedUpdatesAndSuspend()
        {
            Environment.SetEnvironmentVariable("OBVIRIA_USER_BUSY", "1");
            Assert.Equal(AutoUpdateActionResultCode.PostponeAutoUpdateAction, Run(Consumer).Code);
            Assert.Equal("", Notifications());
            Assert.Equal("3.2.0", Installed("Update Service Component"));
            Assert.Equal("6.0.0", Installed("Audio Driver"));

            // The service component is put back at 3.1.0, so still reading 3.1.0 after the metered
            // run shows that run installed nothing for it.
            File.WriteAllText(DataFile("inventory.json"), "{\"Update Service Component\": \"3.1.0\", \"Audio Driver\": \"6.0.0\"}");
            Environment.SetEnvironmentVariable("OBVIRIA_METERED", "1");
            Run(Consumer);
            Assert.Equal("3.1.0", Installed("Update Service Component"));

            Environment.SetEnvironmentVariable("OBVIRIA_USER_BUSY", null);
            Assert.Equal(AutoUpdateActionResultCode.Complete, Run(Consumer).Code);
            Assert.Contains("\"UpdateSuspended\"", Notifications());
        }

        [Fact]
        public void FailuresGiveTheirCodes()
        {
            // Without the package files, the stub download's File.OpenRead throws a
            // FileNotFoundException, which is an IOException, so every package is marked Failed.
            foreach (string package in Directory.GetFiles(DataFile("catalog"), "*.pkg"))
            {
                File.Delete(package);
            }
            Assert.Equal(AutoUpdateActionResultCode.DownloadAllUpdatesFailed, Run(Commercial).Code);

            Set(typeof(Settings.UpdateFilter.RecommendedLevel), "IsCriticalUpdatesSelected", false);
            Set(typeof(Settings.UpdateFilter.RecommendedLevel), "IsRecommendedUpdatesSelected", false);
            Assert.Equal(AutoUpdateActionResultCode.ActionFailed, Run(Commercial).Code);

            // All three interruptions are recorded before the run. Afterwards only the AutoUpdate
            // one is left, with Scan and Apply cleared even though the scan fails.
            var operations = new InterruptedOperations();
            operations.AddInterruptedOperation(InterruptedOperationsTypes.Scan, InterruptionTypes.ServiceNotReady);
            operations.AddInterruptedOperation(InterruptedOperationsTypes.Apply, InterruptionTypes.ServiceNotReady);
            operations.AddInterruptedOperation(InterruptedOperationsTypes.AutoUpdate, InterruptionTypes.ServiceNotReady);
            // The stub wraps the JsonException this text causes in a RemoteDownloadException.
            File.WriteAllText(DataFile("catalog/catalog.json"), "not a catalog");
            Assert.Equal(AutoUpdateActionResultCode.ActionFailed, Run(Consumer).Code);
            Assert.Equal(InterruptedOperationsTypes.AutoUpdate, operations.GetFirstInterruptedOperation().Operation);
            Assert.False(operations.CheckIfOperationIsInterrupted(InterruptedOperationsTypes.Scan));
            Assert.False(operations.CheckIfOperationIsInterrupted(InterruptedOperationsTypes.Apply));
            // The catalog is still unreadable here, so the second Start also fails. Getting
            // ActionFailed rather than ActionInProgress shows that the Start that threw did not
            // leave the action marked as running.
            Assert.Equal(AutoUpdateActionResultCode.ActionFailed, StartAgainAfterAFailedEnd(new AutoUpdateAction(new ApplicationInfo(Commercial))).Code);
        }

        [Fact]
        public void AutoPushInstallsOnlyBestKnownConfigurationPackages()
        {
            Set(typeof(Settings.Schedule), "ScheduleMode", ScheduleModeOption.Off);
            Set(typeof(Settings.General), "AutoUpdateUserConsent", true);
            Set(typeof(ServiceCfg.BestKnownCfg), "BkcCompliant", true);

            Assert.Equal(AutoUpdateActionResultCode.Unknown, Run(Commercial).Code);
            Assert.Equal(AutoUpdateActionResultCode.Complete, Run(Consumer).Code);
            // With nothing left to push, the other updates wait for the schedule.
            Assert.Equal(0, Run(Consumer).Count);

            // The BIOS package was pushed, while the audio driver stayed at 6.0.0.
            Assert.Equal("1.12.0", Installed("System BIOS"));
            Assert.Equal("6.0.0", Installed("Audio Driver"));

            Set(typeof(Settings.Schedule), "ScheduleMode", ScheduleModeOption.AllUpdates);
            Set(typeof(Settings.Schedule), "AutomationMode", AutomationModes.NotifyAndScan);
            Run(Consumer);
            Assert.Contains("\"UpdateAvailable\"", Notifications());
            Assert.Equal("6.0.0", Installed("Audio Driver"));
        }

        [Fact]
        public void DeferralReschedulesEventEightAndStoresTheOtherTimes()
        {
            Set(typeof(Settings.Schedule), "InstallationDeferral", true);
            var scheduler = Scheduler.Scheduler.CreateScheduler(ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath);
            scheduler.RegisterOneTimeEvent(Commercial, Program.DEFER_AUTO_UPDATE_EVENT, DateTime.Now);
            Assert.Equal(AutoUpdateActionResultCode.Complete, Run(Commercial).Code);
            Assert.Equal(AutoUpdateActionResultCode.Complete, Run(Commercial).Code);

            var first = ((ScheduledEvent)scheduler.GetEvents(Commercial).Single()).Time;
            var others = FrameworkCore.Serialization.Json.Deserialize<DateTime[]>(ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp);
            // The asserted times fit an interval of 4 hours and a count of 3. The times are
            // now+4h, +8h and +12h; the first becomes the event, and the other two are stored 4
            // and 8 hours after it. The event time is taken before this line's DateTime.Now, so it
            // is at most 4 hours ahead.
            Assert.InRange(first, DateTime.Now.AddHours(3.9), DateTime.Now.AddHours(4));
            Assert.Equal(new[] { first.AddHours(4), first.AddHours(8) }, others);
            // The round-trip "o" format used by Helper.CalculateMaximumInstallDeferralTime keeps
            // every tick, so parsing it back equals the latest stored time exactly.
            Assert.Equal(others[1], DateTime.Parse(ServiceCfg.UpdateScheduler.MaximumDeferralInstallTime));
            Assert.Single(Notifications().Split('\n', StringSplitOptions.RemoveEmptyEntries), line => line.Contains("\"InstallationPending\""));
            Assert.Equal("6.0.0", Installed("Audio Driver"));
        }

        [Fact]
        public void StopDuringADownloadCancelsTheRun()
        {
            using (var action = new AutoUpdateAction(new ApplicationInfo(Commercial)))
            {
                // StopDuringDownload turns the audio package into a named pipe, so the download
                // blocks until the test opens it. Stop then ends the run as cancelled.
                Assert.Equal(AutoUpdateActionResultCode.ActionCancelled, StopDuringDownload(action).Code);
            }
        }
    }
}
