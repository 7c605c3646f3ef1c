/*
 * Runs one automatic update pass for the configured application. Start claims an in-progress flag
 * through Interlocked and, under _AccessSync, applies prescribed updates for consumer clients.
 * When scheduled scanning is on or auto push is allowed, and no user activity is in progress, it
 * then scans, downloads and applies updates in that order. Each step reads the OperationResult the
 * previous one left in the shared AutoUpdateActionResult. Exceptions from these steps become
 * result codes rather than being rethrown. The scan, download and apply calls block on .Result
 * with the shared token, which Stop cancels while a run is in progress.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Net;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core.Channels;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Notifications;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.UserActivityMonitor;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torritix.Obviria.UpdateScheduler.Actions
{
    /// <summary>
    /// One instance serves one ApplicationInfo; a Start call made while a run is underway returns
    /// at once instead of waiting for that run.
    /// </summary>
    internal sealed class AutoUpdateAction : IScheduledAction
    {
        private const int MANDATORY_UPDATE_CHECK_INTERVAL_MILLISECS = 250;

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AutoUpdateAction));

        /// <summary>
        /// Identifies the client to every UpdateClient created here, and to telemetry consent,
        /// logging, scheduler events and notifications.
        /// </summary>
        private readonly ApplicationInfo _ApplicationInfo;
        /// <summary>
        /// Held for a whole run and by Dispose, so Dispose waits for the run to leave Start before
        /// disposing the token source.
        /// </summary>
        private readonly object _AccessSync = new object();

        /// <summary>
        /// Passed to every client call of a run; ResetCancelToken replaces it only once it has been
        /// cancelled, so a token cancelled by Stop is not carried into the next run.
        /// </summary>
        private CancellationTokenSource _Cancellation = new CancellationTokenSource();
        /// <summary>
        /// 1 from Start until its run ends, 0 otherwise; only Start changes it, through Interlocked,
        /// so that concurrent Start calls agree.
        /// </summary>
        private int _InProgress;

        /// <summary>
        /// Held by Stop and by the end of a run, so Stop cancels the token of the run in progress.
        /// </summary>
        private readonly object _CancelSync = new object();

        /// <summary>
        /// Set from CanAutoPush at the start of a run, possibly turned off by TryGetUpdates, read
        /// by the download and apply steps, and cleared when the run ends.
        /// </summary>
        private bool _IsAutoPush;
        /// <summary>
        /// A new ConnectivityManager is queried on every read, so each read reflects the connection
        /// cost at that moment.
        /// </summary>
        private bool _IsMeteredConnection => new ConnectivityManager().GetConnectivityStatus(null).Cost == CostType.MeteredConnection;

        /// <summary>
        /// Passed to every client call; the single entry added by the constructor marks those calls
        /// as coming from a scheduled action.
        /// </summary>
        private readonly Dictionary<string, object> extendedParameters = new Dictionary<string, object>();

        public AutoUpdateAction(ApplicationInfo applicationInfo)
        {
            _ApplicationInfo = applicationInfo;
            extendedParameters.Add("IS_SCHEDULED_ACTION", true);
        }

        /// <summary>
        /// The telemetry consent is refreshed from the current user setting before each client is
        /// built, so a changed consent applies to the next call; callers dispose the client with
        /// using.
        /// </summary>
        private UpdateClient.UpdateClient GetClient()
        {
            _ApplicationInfo.UpdateTelemetryConsent(Constants.Client.GetCommercialClientInfoName(), Settings.General.UserConsent);
            return new UpdateClient.UpdateClient(_ApplicationInfo);
        }

        /// <summary>
        /// Stop cancels a running pass; the lock then blocks until that pass has left Start, and
        /// only then is the token source disposed.
        /// </summary>
        public void Dispose()
        {
            Stop();
            lock (_AccessSync)
            {
                _Cancellation.Dispose();
            }
        }

        private bool IsValidConsumerClient()
        {
            return Constants.Client.IsConsumerClient(_ApplicationInfo.Name) &&
                   Constants.Client.IsOneOfOurs(_ApplicationInfo.Name);
        }

        /// <summary>
        /// Commercial clients never auto push. Otherwise both branches also require
        /// best-known-configuration compliance.
        /// </summary>
        private bool CanAutoPush()
        {
            
            // check if the client is commercial client
            if (Constants.Client.IsCommercialClient(_ApplicationInfo.Name))
                return false;

            // if the application is TorritixTpad, use the Configuration service values,
            // else use the HKLM User_Settings
            if (!string.IsNullOrWhiteSpace(ServiceCfg.UpdateScheduler.ApplicationInfo.Name) && Constants.Client.IsSupportAssistClient(ServiceCfg.UpdateScheduler.ApplicationInfo.Name))
            {
                // Here the consent comes from the scheduler's configured application, not from the
                // user settings.
                return ServiceCfg.UpdateScheduler.ApplicationInfo.AutoUpdateUserConsent && ServiceCfg.BestKnownCfg.BkcCompliant;
            }
            else
            {
                return Constants.Client.IsConsumerClient(_ApplicationInfo.Name) && Settings.General.AutoUpdateUserConsent
                && ServiceCfg.BestKnownCfg.BkcCompliant;
            }
        }

        private bool IsValidCommercialClient()
        {
            return Constants.Client.IsCommercialClient(_ApplicationInfo.Name);
        }

        /// <summary>
        /// Any schedule mode other than Off allows the scheduled scan; auto push can still run a
        /// pass when the mode is Off.
        /// </summary>
        private bool CanRunAutomatedUpdateScan()
        {
            return Settings.Schedule.ScheduleMode != ScheduleModeOption.Off;
        }

        /// <summary>
        /// Result is true only when another run is in progress or the scan, download and apply
        /// steps all returned. It stays false when user activity postpones the pass, when neither
        /// scanning nor auto push applies, or when an exception is caught.
        /// </summary>
        public IScheduledActionResult Start()
        {
            // Starts as "not run", with the Unknown code and no notification; the steps below only
            // overwrite fields of this object.
            var autoScanResult = new AutoUpdateActionResult(false, 0, NotificationType.Null, AutoUpdateActionResultCode.Unknown);
            // CompareExchange moves the flag from 0 to 1 in one step. If it was already 1, this
            // call reports ActionInProgress and touches neither the token nor the state monitor.
            if (Interlocked.CompareExchange(ref _InProgress, 1, 0) == 1)
            {
                autoScanResult.Result = true;
                autoScanResult.Code = AutoUpdateActionResultCode.ActionInProgress;
            }
            else
            {
                lock (_AccessSync)
                {
                    // Obtained before the try so that the finally block can restore the service
                    // state and stop the event monitor even after a failure.
                    var stateMonitor = StateMonitorFactory.GetInstance();
                    try
                    {
                        _Logger.ActivityNormal(_ApplicationInfo.Name, "Auto update starts.");
                        _Logger.Debug($"Auto update starts. Initiated by {_ApplicationInfo.Name}");

                        // Start event monitor.
                        stateMonitor.StartEventMonitor();

                        _ApplicationInfo.UpdateTelemetryConsent(Constants.Client.GetCommercialClientInfoName(), Settings.General.UserConsent);

                        // Check, download, and apply high importance updates
                        using (var clientAPI = new UpdateClient.UpdateClient(_ApplicationInfo))
                        {
                            clientAPI.SetScheduledAction(true); // turn on scheduled action so RO can know if this is a scheduled action or not
                        }

                        // Snapshot so that any change the prescribed-update step makes to the
                        // scheduler's update state is put back right after it.
                        var oldUpdateState = ServiceCfg.UpdateScheduler.CurrentUpdateState;
                        ApplyMandatoryUpdatesIfNeeded();
                        if (ServiceCfg.UpdateScheduler.CurrentUpdateState != oldUpdateState) // Note: update state or other change can happey during 
                        {
                            ServiceCfg.UpdateScheduler.CurrentUpdateState = oldUpdateState;
                        }

                        // Decided once per run, before scanning; TryGetUpdates may still turn it
                        // off.
                        _IsAutoPush = CanAutoPush();

                        // Check, download and apply optional updates
                        if (CanRunAutomatedUpdateScan() || _IsAutoPush)
                        {
                            var userActivity = new UserActivity();

                            // While the user is active, the whole optional phase is skipped. The
                            // code becomes PostponeAutoUpdateAction and Result stays false.
                            if (userActivity.IsUserActivityInProgress())
                            {
                                autoScanResult.Code = AutoUpdateActionResultCode.PostponeAutoUpdateAction;
                                _Logger.Info("Auto update will continue after the user activity is over");
                            }
                            else
                            {
                                // Each step checks the type of OperationResult left by the one
                                // before and returns early if it does not match. The scan leaves
                                // ApplicableUpdatesData, the download replaces it with
                                // UpdatesDownloadResult, and the apply step replaces that with its
                                // apply result.
                                TryGetUpdates(autoScanResult);
                                TryDownloadUpdates(autoScanResult);
                                TryApplyForUpdates(autoScanResult);
                                autoScanResult.Result = true;

                                // Unknown here means no step set a code, for example when
                                // downloads succeeded but nothing was applied, so the pass is
                                // reported as Complete.
                                if (autoScanResult.Code == AutoUpdateActionResultCode.Unknown)
                                {
                                    autoScanResult.Code = AutoUpdateActionResultCode.Complete;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string remoteDownloadErrorMessage;
                        var uce = ex as UnexpectedCommunicationException;
                        var aggregateException = ex as AggregateException;

                        // The checks run in this order and the first match wins. Only the
                        // communication exception is recognized both directly and as the first
                        // inner exception of the flattened AggregateException.
                        if (uce != null || (aggregateException != null && aggregateException.Flatten().InnerException is UnexpectedCommunicationException))
                        {
                            // This is a valid scenario. When the user closes the UI during the scheduled scan,
                            // an explicit communication termination occurs and the service throws a communication exception.
                            // IF and ONLY IF this exception is a communication exception, this exception is ignored.
                            autoScanResult.Code = AutoUpdateActionResultCode.ActionCancelled;
                            _Logger.Debug($"Auto update is interrupted due to unexpected communication exception.", ex);
                        }
                        else if ((aggregateException != null && aggregateException.Flatten().InnerException is OperationCanceledException) || ex is OperationCanceledException)
                        {
                            // A cancellation request does not imply termination.
                            // IF and ONLY IF it is a valid operation, the operation needs to check for the termination signal and manage its internal data. (i.e. do not cancel at an arbitrary point in time)
                            autoScanResult.Code = AutoUpdateActionResultCode.ActionCancelled;
                            _Logger.Debug($"Auto update is interrupted due to cancellation.", ex);
                        }
                        else if (aggregateException != null && aggregateException.Flatten().InnerException is ServiceBusyException)
                        {
                            autoScanResult.Code = AutoUpdateActionResultCode.ServiceBusy;
                        }
                        else if (aggregateException != null && aggregateException.Flatten().InnerException is RebootPendingException)
                        {
                            _Logger.Debug("Skipping Auto update since previous update needs a system reboot");
                        }
                        else if (aggregateException != null && aggregateException.Flatten().InnerException is ServiceBlockedException)
                        {
                            _Logger.Debug("Skipping Auto update since service is blocked to apply pending update package");
                        }
                        else if (aggregateException != null && RemoteDownloadException.IsRemoteDownloadException(aggregateException.Flatten().InnerException,out remoteDownloadErrorMessage))
                        {
                            var intOp = new InterruptedOperations();
                            _Logger.Debug($"Network might have been disconnected");
                            intOp.RemoveInterruptedOperation(InterruptedOperationsTypes.Scan);
                            intOp.RemoveInterruptedOperation(InterruptedOperationsTypes.Apply);
                            autoScanResult.Code = AutoUpdateActionResultCode.ActionFailed;
                        }
                        else if (ex is InvalidFilterException)
                        {
                            _Logger.Debug($"AutoUpdateAction Scan operation failed. Please Select atleast one filter for updates.");
                            autoScanResult.Code = AutoUpdateActionResultCode.ActionFailed;
                        }
                        else
                        {
                            autoScanResult.Code = AutoUpdateActionResultCode.ActionFailed;
                            _Logger.Debug(ex);
                        }
                    }
                    finally
                    {
                        // The run ends here: a token cancelled by Stop is replaced and the next
                        // Start may go ahead, even if a step below throws.
                        lock (_CancelSync)
                        {
                            ResetCancelToken(ref _Cancellation);
                            Interlocked.Exchange(ref _InProgress, 0);
                        }

                        // If the state read here is reboot-needed or a self or chained update, it
                        // is written back after the client call below, so those states are kept
                        // whatever that call changes.
                        var oldState = stateMonitor.CurrentServiceState;

                        using (var clientAPI = new UpdateClient.UpdateClient(_ApplicationInfo))
                        {
                            clientAPI.SetScheduledAction(false); // turn off scheduled action so other applications complete operation do not assume this is a scheduled action
                        }

                        if (ServiceStateMonitor.IsRebootNeeded(oldState) || ServiceStateMonitor.IsSelfOrChainedUpdate(oldState))
                        {
                            stateMonitor.CurrentServiceState = oldState;
                        }
                        stateMonitor.StopEventMonitor();
                        // Cleared so the next run starts again from CanAutoPush.
                        _IsAutoPush = false;
                        // Sent inside finally, so a notification a step already chose still goes
                        // out after a caught failure. SendNotificationIfNeeded never throws.
                        SendNotificationIfNeeded(autoScanResult);
                    }
                }
            }

            // Logged for every call, including one refused with ActionInProgress.
            _Logger.ActivityNormal(_ApplicationInfo.Name, "Auto update completes.");
            return autoScanResult;
        }

        /// <summary>
        /// Stop does not wait; a run notices the cancellation only through the token passed to its
        /// client calls.
        /// </summary>
        public void Stop()
        {
            // Only the run clears the in-progress flag, as it ends, so a Start made before then is
            // refused.
            lock (_CancelSync)
            {
                if (_InProgress == 1) _Cancellation.Cancel();
            }
        }

        public bool InProgress => _InProgress == 1;

        /// <summary>
        /// A source that was never cancelled is kept. A cancelled one is disposed and replaced
        /// through ref, so the field itself is updated. The caller holds _CancelSync, so Stop
        /// cannot cancel between the check and the replacement.
        /// </summary>
        private void ResetCancelToken(ref CancellationTokenSource tokenSource)
        {
            if (!tokenSource.IsCancellationRequested) return;

            tokenSource.Dispose();
            tokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Runs only for consumer clients. Failures are logged and rethrown, so Start classifies
        /// them and skips the optional phase.
        /// </summary>
        private void ApplyMandatoryUpdatesIfNeeded()
        {
            if (Constants.Client.IsConsumerClient(_ApplicationInfo.Name))
            {
                _Logger.Debug("Consumer client get prescribed updates");

                try
                {
                    var mandatoryUpdateOperationResult = GetMandatoryUpdates();
                    // Results of any other type, an empty list, or a metered connection all skip
                    // applying; for example, three prescribed updates on a metered link are left
                    // for a later run.
                    if (mandatoryUpdateOperationResult is ApplicableUpdatesData mandatoryUpdates && mandatoryUpdates.PdkUpdates.Count > 0 && !_IsMeteredConnection)
                    {
                        var applyResult = ApplyForUpdates(mandatoryUpdates.PdkUpdates);
                        if (applyResult.IsRebootRequired)
                        {
                            _Logger.ActivityNormal(_ApplicationInfo.Name, "Prescribed update applied, and the system will reboot after 60 minutes.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Debug("Failed to install prescribed updates", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Blocks until the client returns; no progress reporting is used.
        /// </summary>
        private OperationResult GetMandatoryUpdates()
        {
            IProgress<OperationProgress> downloadProgress = null;

            using (var clientAPI = GetClient())
            {
                return clientAPI.GetMandatoryUpdatesDataAsync(_Cancellation.Token, downloadProgress, UserSettingsBuilder.UserCustomizedProxy,extendedParameters).Result;
            }
        }

        private void TryGetUpdates(AutoUpdateActionResult autoScanResult)
        {
            Uri serviceTagBasedWarrantyInfoUrl = null; // <-- will try to find the URL at runtime

            IProgress<OperationProgress> downloadProgress = null;
            // The filter is read once only as a check: any exception while reading it becomes
            // InvalidFilterException, which Start reports as ActionFailed. The call below reads
            // the filter again.
            try
            {
                var userFilter = UserSettingsBuilder.UserCustomizedFilter;
            }
            catch (Exception)
            {
                throw new InvalidFilterException();
            }

            using (var clientAPI = GetClient())
            {
                var extendedOperationResult = clientAPI.GetApplicableUpdatesDataAsync(
                    _Cancellation.Token,
                    downloadProgress,
                    UserSettingsBuilder.UserCustomizedFilter,
                    UserSettingsBuilder.UserCustomizedProxy,
                    serviceTagBasedWarrantyInfoUrl,
                    extendedParameters,
                    false).Result;

                autoScanResult.OperationResult = extendedOperationResult;
                autoScanResult.Count = extendedOperationResult.PdkUpdates.Count;
                // With auto push, only packages that support the best-known configuration are
                // kept. When there are none, a scheduled run goes on without auto push over the
                // full list, and a run for auto push alone keeps the empty list.
                var bkcUpdates = extendedOperationResult.PdkUpdates.Where(item => item.IsBkcSupportedPackage()).ToList();               
                // Example: auto push with 3 updates, none BKC-supported. With a schedule mode
                // other than Off, auto push turns off and all 3 are kept. With the mode Off, auto
                // push stays on, the list is narrowed to 0 and Count becomes 0.
                _IsAutoPush = _IsAutoPush && (bkcUpdates.Count > 0 || !CanRunAutomatedUpdateScan());

                if (_IsAutoPush)
                {
                    _Logger.Info($"System is configured for auto push for {bkcUpdates.Count} update(s).");

                    extendedOperationResult.SetPdkUpdates(bkcUpdates);

                    autoScanResult.OperationResult = extendedOperationResult;
                    autoScanResult.Count = extendedOperationResult.PdkUpdates.Count;
                    int count = 1;
                    foreach(var pakUpdate in extendedOperationResult.PdkUpdates)
                    {
                        _Logger.Info($"[{count++}] ReleaseId: {pakUpdate.ReleaseId}, Name: {pakUpdate.Name}");
                    }
                }
                else if (_IsMeteredConnection)
                {
                    autoScanResult.NotificationToSend = NotificationType.UpdateSuspended;
                }
                else if (Settings.Schedule.AutomationMode <= AutomationModes.NotifyAndScan && autoScanResult.Count > 0)
                {
                    autoScanResult.NotificationToSend = NotificationType.UpdateAvailable;
                }
            }
        }

        /// <summary>
        /// Needs the ApplicableUpdatesData left by the scan; otherwise nothing is downloaded and
        /// the result is left as it is.
        /// </summary>
        private void TryDownloadUpdates(AutoUpdateActionResult autoScanResult)
        {
            var operationResult = autoScanResult.OperationResult as ApplicableUpdatesData;
            if (operationResult == null || !autoScanResult.UpdatesToBeProcessed) return;

            Uri servicePageUri = null; // try to find servic url at runtime
            IProgress<OperationProgress> downloadProgress = null;
            using (var client = GetClient())
            {
                var downloadResult = client.DownloadUpdatesAsync(operationResult.PdkUpdates, _Cancellation.Token, downloadProgress,UserSettingsBuilder.UserCustomizedProxy, servicePageUri, extendedParameters).Result;

                // Only successful downloads are kept, so Count becomes the number of successes and
                // only those reach the apply step.
                autoScanResult.OperationResult = new UpdatesDownloadResult(
                    downloadResult.UpdateComponentDownloadResultList.Where(result => result.Code == DownloadResultCode.Success).ToList());

                autoScanResult.Count = (autoScanResult.OperationResult as UpdatesDownloadResult).UpdateComponentDownloadResultList.Count;

                // Example: 4 downloads, one of them DownloadedByAnotherClient. The code becomes
                // PostponeAutoUpdateAction despite 3 successes, which makes TryApplyForUpdates and
                // the notification step skip.
                if (downloadResult.UpdateComponentDownloadResultList.Any(
                        result => result.Code == DownloadResultCode.DownloadedByAnotherClient || result.Code == DownloadResultCode.RestrictedDownloadFrequency))
                {
                    autoScanResult.Code = AutoUpdateActionResultCode.PostponeAutoUpdateAction;
                }
                else if (autoScanResult.Count == 0)
                {
                    autoScanResult.Code = AutoUpdateActionResultCode.DownloadAllUpdatesFailed;
                }
                else if (Settings.Schedule.AutomationMode <= AutomationModes.NotifyAndScanAndDownload && !_IsAutoPush)
                {
                    autoScanResult.NotificationToSend = NotificationType.UpdateAvailable;
                }
            }
        }

        /// <summary>
        /// Needs the UpdatesDownloadResult from the download step and is skipped once the run is
        /// postponed.
        /// </summary>
        private void TryApplyForUpdates(AutoUpdateActionResult autoScanResult)
        {
            var operationResult = autoScanResult.OperationResult as UpdatesDownloadResult;
            if (operationResult == null || !autoScanResult.UpdatesToBeProcessed || autoScanResult.Code == AutoUpdateActionResultCode.PostponeAutoUpdateAction)
                return;

            // Updates are applied now when the schedule applies them with no installation
            // deferral, or when auto push is active. Otherwise the branch below may schedule a
            // deferred install.
            if ((Settings.Schedule.AutomationMode == AutomationModes.ScanAndDownloadAndApply && !Settings.Schedule.InstallationDeferral) || _IsAutoPush)
            {
                var applyResult = ApplyForUpdates(operationResult.UpdateComponentDownloadResultList.Select(update => update.UpdateComponent).ToList());
                autoScanResult.OperationResult = applyResult;

                // Count is taken after ApplyForUpdates has kept only installed or
                // activity-interrupted packages, so 0 means none of them got that far.
                autoScanResult.Count = applyResult.UpdateComponentApplyResultList.Count();                

                // A pending reboot or a restricted apply frequency on any package postpones the
                // run, which also suppresses the notification.
                if (applyResult.UpdateComponentApplyResultList
                    .Any(result => result.Code == ExtensibleApplyResultCode.ApplyPendingReboot || result.Code == ExtensibleApplyResultCode.RestrictedApplyFrequency))
                {
                    autoScanResult.Code = AutoUpdateActionResultCode.PostponeAutoUpdateAction;
                }
                else if (autoScanResult.Count == 0)
                {
                    autoScanResult.Code = AutoUpdateActionResultCode.ApplyAllUpdatesFailed;
                }
            }
            else if (Settings.Schedule.AutomationMode == AutomationModes.ScanAndDownloadAndApply && !Settings.Schedule.DisableNotification && Settings.Schedule.InstallationDeferral
                && Helper.IsValidDeferrals(Settings.Schedule.DeferralInstallInterval, Settings.Schedule.DeferralInstallCount, true) && !IsDeferUpdatesActive())
            {
                var storedTimeout = Helper.CreateNotificationIntervals(
                    Convert.ToInt16(Settings.Schedule.DeferralInstallInterval),
                    Convert.ToInt16(Settings.Schedule.DeferralInstallCount),
                    true);

                //To save 8 hours max defer time
                Helper.CalculateMaximumInstallDeferralTime(storedTimeout);

                ServiceCfg.UpdateScheduler.DeferralInstallInterval = Settings.Schedule.DeferralInstallInterval;
                // With no intervals nothing is scheduled and the result keeps the code and
                // notification it already had.
                if (storedTimeout == null || storedTimeout.Count == 0)
                {
                    _Logger.Info("Empty values of deferral intervals/deferral count");
                    return;
                }

                // Example: three timestamps. The first becomes the time of the one-time defer
                // event, and the remaining two are stored as JSON for later notifications.
                var timeout = storedTimeout[0];
                UpdateOneTimeSchedule(Program.DEFER_AUTO_UPDATE_EVENT, timeout);
                storedTimeout.RemoveAt(0);

                ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp = storedTimeout != null ? (ConfigValue<string>)Json.Serialize<List<DateTime>>(storedTimeout) : ConfigValue<string>.Default;
                // Count still holds the number of successful downloads here.
                if (autoScanResult.Count == 0)
                {
                    autoScanResult.Code = AutoUpdateActionResultCode.DownloadAllUpdatesFailed;
                }
                else if (Settings.Schedule.AutomationMode == AutomationModes.ScanAndDownloadAndApply)
                {
                    autoScanResult.NotificationToSend = NotificationType.InstallationPending;
                }
            }
        }

        /// <summary>
        /// Deferral counts as active whenever a maximum deferral install time is stored; the
        /// notification timestamps do not change the outcome.
        /// </summary>
        private bool IsDeferUpdatesActive()
        {
            var deferUpdatesStatus = false;
            if (ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp != string.Empty)
            {
                var deferredNotifications = Json.Deserialize<List<DateTime>>(ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp);
            }

            if (ServiceCfg.UpdateScheduler.MaximumDeferralInstallTime != string.Empty)
            {
                _Logger.Debug("Skipping this scheduled  auto update event because defer updates is active.");
                deferUpdatesStatus = true;
            }

            return deferUpdatesStatus;
        }

        /// <summary>
        /// The event must already exist for this application and be one-time; otherwise the
        /// exception propagates out of the run and Start reports ActionFailed.
        /// </summary>
        private void UpdateOneTimeSchedule(int eventID, DateTime timeout)
        {
            var schedulerStorageFullPath = ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath;
            IScheduler scheduler = Scheduler.Scheduler.CreateScheduler(schedulerStorageFullPath);
            _Logger.Info($"Update scheduler is using location {schedulerStorageFullPath}");

            var scheduledEvent = scheduler.GetEvents(_ApplicationInfo.Name).FirstOrDefault(evt => evt.EventID == eventID);
            if (scheduledEvent == null)
            {
                throw new KeyNotFoundException($"Cannot find the specified One-Time event: {eventID}");
            }
            if (scheduledEvent.RecurrenceType != RecurrenceType.OneTime)
            {
                throw new ArgumentException($"The specified event is not an One-Time event: {eventID}");
            }

            _Logger.Debug($"Update the DeferAutoUpdate event schedule to {timeout}");
            // Registering again under the same event ID moves the existing one-time event to the
            // new time.
            scheduler.RegisterOneTimeEvent(_ApplicationInfo.Name, eventID, timeout);
        }

        /// <summary>
        /// Used for both prescribed and downloaded updates; it blocks on the client call and
        /// returns the filtered apply result.
        /// </summary>
        private ExtendedUpdatesApplyResult ApplyForUpdates(List<TorritixUpdatePackageInfo> downloadedList)
        {
            Uri servicePageUri = null;
            IProgress<OperationProgress> applyProgress = null;
            using (var client = GetClient())
            {
                var extendedApplyResult = client.ApplyUpdatesAsync(downloadedList, _Cancellation.Token,false, applyProgress,UserSettingsBuilder.UserCustomizedProxy, servicePageUri, extendedParameters, false).Result;

                // only include the packages that are installed/pending reboot.
                // if package is not applied cause it is being interrupted by activity, such package component will be needed later for either repeated scenario or apply resume scenario. 
                // those components in UserActivityMonitorRoamingProfileHelper will be removed in reboot pending notification or interrupt resume. 
                extendedApplyResult.UpdateComponentList(extendedApplyResult.UpdateComponentApplyResultList.Where(
                    result =>
                    {
                        var resultUnit = new ApplyResultCodeUnit(result.Code);
                        return resultUnit.IsPackageInstalled || resultUnit.IsInterruptedByUserActivity;
                    }).ToList());

                return extendedApplyResult;
            }
        }

        /// <summary>
        /// Nothing is sent when no notification was chosen or the run was postponed.
        /// </summary>
        private void SendNotificationIfNeeded(AutoUpdateActionResult autoScanUpdateResult)
        {
            try
            {
                if (autoScanUpdateResult.NotificationToSend == NotificationType.Null || autoScanUpdateResult.Code == AutoUpdateActionResultCode.PostponeAutoUpdateAction)
                    return;

                // Consumer clients never receive these two notification types; the field is
                // cleared so the returned result shows nothing pending.
                if (Constants.Client.IsConsumerClient(_ApplicationInfo.Name) &&
                    (autoScanUpdateResult.NotificationToSend == NotificationType.UpdateComplete ||
                     autoScanUpdateResult.NotificationToSend == NotificationType.SupportAgentDeployment))
                {
                    _Logger.Warn($"{autoScanUpdateResult.NotificationToSend} does not apply to {_ApplicationInfo.Name} application name");
                    autoScanUpdateResult.NotificationToSend = NotificationType.Null;
                    return;
                }

                // NotificationToSend is cleared only after a successful queue, so a failed attempt
                // leaves it set in the returned result.
                if (AppNotifications.QueueEvent(_ApplicationInfo, autoScanUpdateResult.NotificationToSend).Result == AppNotifications.NotificationResult.Success)
                {
                    _Logger.ActivityNormal(_ApplicationInfo.Name, $"{autoScanUpdateResult.Count} update processed. Sent {autoScanUpdateResult.NotificationToSend.ToString()} notification.");
                    autoScanUpdateResult.NotificationToSend = NotificationType.Null;
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed because this runs inside Start's finally block.
                _Logger.Error(ex.Message, ex);
            }
        }
    }
}
