using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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

namespace Torritix.Obviria.UpdateScheduler.Actions
{
    /// <summary>
    /// Auto update action
    /// </summary>
    internal sealed class DeferAutoUpdateAction : IScheduledAction, IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DeferAutoUpdateAction));
        private const int MANDATORY_UPDATE_CHECK_INTERVAL_MILLISECS = 250;

        /// <summary>
        /// The foreground application that initiates the scheduled Update action, which will help set the user session while getting/downloading/installing updates.
        /// </summary>
        private readonly ApplicationInfo _ApplicationInfo;

        /// <summary>
        /// To keep track of whether update process is in progress
        /// </summary>
        private int _InProgress;

        /// <summary>
        /// Held by Stop and by the end of a run, so Stop cancels the token of the run in progress
        /// </summary>
        private readonly object _CancelSync = new object();

        private bool _IsMeteredConnection
        {
            get
            {
                return new ConnectivityManager().GetConnectivityStatus().Cost == CostType.Metered;
            }
        }

        /// <summary>
        /// To keep track of cancellation of update process
        /// </summary>
        private CancellationTokenSource _Cancellation = new CancellationTokenSource();

        /// <summary>
        /// To synchronize threads accessing shared resources
        /// </summary>
        private readonly object _AccessSync = new object();

        /// <summary>
        /// Used to identify scheduled action from provider side
        /// </summary>
        private readonly Dictionary<string, object> extendedParameters = new Dictionary<string, object>() { { "IS_SCHEDULED_ACTION", true } };

        /// <summary>
        /// Explicit constructor of Auto Update Action
        /// </summary>
        /// <param name="applicationInfo">The Application information</param>
        public DeferAutoUpdateAction(ApplicationInfo applicationInfo)
        {
            _ApplicationInfo = applicationInfo;
        }

        /// <summary>
        /// Initialize an instance of pdk client with applicationInfo
        /// </summary>
        /// <returns>An instance of the update client</returns>
        private UpdateClient.UpdateClient GetClient()
        {
            // Telemetry consent is refreshed before every client is created, so a consent change
            // in settings reaches the next call.
            _ApplicationInfo.UpdateTelemetryConsent(Constants.Client.GetCommercialClientInfoName(), Settings.General.UserConsent);
            return new UpdateClient.UpdateClient(_ApplicationInfo);
        }

        /// <summary>
        /// Dispose the DeferAutoUpdate Action
        /// </summary>
        public void Dispose()
        {
            Stop();

            // The lock waits for a running Start to leave before the source is disposed, so Start
            // never uses a disposed token.
            lock (_AccessSync)
            {
                _Cancellation.Dispose();
            }
        }

        private bool IsValidConsumerClient()
        {
            return Constants.Client.IsConsumerClient(_ApplicationInfo.Name) && Constants.Client.IsOneOfOurs(_ApplicationInfo.Name);
        }

        /// <summary>
        /// Validate if the application name is one of the known commercial clients
        /// </summary>
        private bool IsValidCommercialClient()
        {
            return Constants.Client.IsCommercialClient(_ApplicationInfo.Name);
        }

        private bool CanRunAutomatedUpdateScan()
        {
            return IsValidConsumerClient() && Settings.Schedule.ScheduleMode == ScheduleModeOption.DottedAndCriticalUpdates
                  ||
                   IsValidCommercialClient() && Settings.Schedule.ScheduleMode != ScheduleModeOption.AllUpdates;
        }

        public IScheduledActionResult Start()
        {
            // A new result object for the action in progress
            var autoScanResult = new AutoUpdateActionResult(false, 0, NotificationType.Noop, AutoUpdateActionResultCode.Unknown);

            // Only the thread that moves _InProgress from 0 to 1 runs the update; a concurrent
            // caller gets Result true with ActionInProgress, so it is not treated as a fatal
            // error.
            if (Interlocked.CompareExchange(ref _InProgress, 1, 0) == 1)
            {
                // Another thread already updating
                autoScanResult.Result = true; // false means fatal error occurs and display further error message
                autoScanResult.Code = AutoUpdateActionResultCode.ActionInProgress;
            }
            else
            {
                lock (_AccessSync)
                {
                    // Monitor the service state
                    ServiceStateMonitor monitor = StateMonitorFactory.GetInstance();

                    try
                    {
                        _Logger.ActivityNormal(_ApplicationInfo.Name, "Deferred Auto update starts.", null, "Start");
                        _Logger.Debug("Deferred Auto update starts. Initiated by " + _ApplicationInfo.Name);

                        monitor.StartEventMonitor();

                        _ApplicationInfo.UpdateTelemetryConsent(Constants.Client.GetCommercialClientInfoName(), Settings.General.UserConsent);

                        // Automatic Update is always initiated by a scheduled action
                        using (var client = new UpdateClient.UpdateClient(_ApplicationInfo))
                        {
                            client.SetScheduledAction(true);
                        }

                        // Consumer clients scan only in DottedAndCriticalUpdates mode; commercial
                        // clients scan in any mode except AllUpdates. In every other case the
                        // result stays Unknown with Result false.
                        if (CanRunAutomatedUpdateScan())
                        {
                            var userActivity = new UserActivity();
                            if (userActivity.IsUserActivityInProgress())
                            {
                                autoScanResult.Code = AutoUpdateActionResultCode.PostponeAutoUpdateAction;
                                _Logger.Info("Deferred Auto update will continue after the user activity is over");
                            }
                            else
                            {
                                // These steps run in order, each reading the OperationResult,
                                // Count and Code left by the one before; an exception from any of
                                // them skips the rest.
                                TryGetUpdates(autoScanResult);
                                TryDownloadUpdates(autoScanResult);
                                TryApplyForUpdates(autoScanResult);

                                autoScanResult.Result = true; // Need the user to be notified, if required

                                // No step set a code, so the run finished without postponement or
                                // failure.
                                if (autoScanResult.Code == AutoUpdateActionResultCode.Unknown)
                                {
                                    // Still unknown, mark as complete
                                    autoScanResult.Code = AutoUpdateActionResultCode.Complete;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // CancellationToken will throw an exception if the components done, or
                        // Agent has removed the operations from interrupted operation manager

                        // Flatten aggregate exceptions and evaluate the inner exception.
                        AggregateException flatten = ex as AggregateException;
                        // Async calls waited on with Result throw AggregateException; it is
                        // flattened so nested aggregates show the real cause as InnerException.
                        if (flatten != null)
                        {
                            flatten = flatten.Flatten();
                        }

                        if (ex is UnexpectedCommunicationException || (flatten != null && flatten.InnerException is UnexpectedCommunicationException))
                        {
                            // Skip the auto-update when communication with Agent is interrupted
                            autoScanResult.Code = AutoUpdateActionResultCode.ActionCancelled;
                            _Logger.Debug("Deferred Auto update is interrupted due to unexpected communication exception.", ex);
                        }
                        else if (ex is OperationCanceledException || (flatten != null && flatten.InnerException is OperationCanceledException))
                        {
                            // Skip the auto-update
                            autoScanResult.Code = AutoUpdateActionResultCode.ActionCancelled;
                            _Logger.Debug("Deferred Auto update is interrupted due to cancellation.", ex);
                        }
                        else if (flatten != null && flatten.InnerException is ServiceBusyException)
                        {
                            // Skip the auto-update when the service is busy
                            autoScanResult.Code = AutoUpdateActionResultCode.ServiceBusy;
                        }
                        else if (flatten != null && flatten.InnerException is RebootPendingException)
                        {
                            // Skip the auto-update when there's a pending reboot
                            _Logger.Debug("Skipping deferred Auto update since previous update needs a system reboot");
                        }
                        else if (flatten != null && (flatten.InnerException is ServiceBlockedException))
                        {
                            // Skip the auto-update when the service is blocked
                            _Logger.Debug("Skipping deferred Auto update since service is blocked to apply pending update package");
                        }
                        else if (flatten != null && RemoteDownloadException.IsRemoteDownloadException(flatten.InnerException, out _))
                        {
                            // network is disconnected, no internet access
                            InterruptedOperations operations = new InterruptedOperations();

                            _Logger.Debug("Network might have been disconnected");

                            // no need to keep network disconnected operation, since we're going to check for updates later.
                            operations.RemoveInterruptedOperation(InterruptedOperationsTypes.NetworkDisconnected);

                            autoScanResult.Code = AutoUpdateActionResultCode.ActionFailed;
                        }
                        else
                        {
                            // Other normal failure case
                            autoScanResult.Code = AutoUpdateActionResultCode.ActionFailed;
                            _Logger.Debug(ex);
                        }
                    }
                    finally
                    {
                        // Reset the update state, and replace a token cancelled by Stop, before any
                        // step below can throw
                        lock (_CancelSync)
                        {
                            ResetCancelToken(ref _Cancellation);
                            Interlocked.Exchange(ref _InProgress, 0);
                        }

                        // Update action event delegate is removed from the RequestProcessor in the Agent, since the client issues this command remote,
                        // we have to notify the Agent for reseting the current service state if we were completed before Update agent has send the Agent
                        // Finished event.
                        ServiceStateMonitor.ServiceStates lastState = monitor.CurrentServiceState;

                        // Automatic (Predictive) Update is always initiated by a scheduled action, to keep consistence the client should continue using the current UserSession (if it is running)
                        using (var client = new UpdateClient.UpdateClient(_ApplicationInfo))
                        {
                            client.SetScheduledAction(false);
                        }


                        // resume the user changed service state back if needed
                        if (ServiceStateMonitor.IsRebootNeeded(lastState) || ServiceStateMonitor.IsSelfOrChainedUpdate(lastState))
                        {
                            // properly set back to the original service state
                            monitor.CurrentServiceState = lastState;
                        }

                        // terminate the monitor
                        monitor.StopEventMonitor();

                        // notify UC of apply results
                        SendNotificationIfNeeded(autoScanResult);
                    }
                }
            }

            _Logger.ActivityNormal(_ApplicationInfo.Name, "Deferred Auto update completes.", null, "Start");

            // Indicate Auto Update action is stopped
            return autoScanResult;
        }

        /// <summary>
        /// Stop this update action if progress
        /// </summary>
        public void Stop()
        {
            // Stop only cancels; the running Start sees cancellation through the token and sets
            // the flag to 0 as it ends, so a Start made before then is refused.
            lock (_CancelSync)
            {
                if (_InProgress == 1)
                {
                    _Cancellation.Cancel();
                }
            }
        }

        /// <summary>
        /// Inquire progress of update
        /// </summary>
        public bool InProgress { get { return _InProgress == 1; } }

        /// <summary>
        /// Reset Cancellation token if it's requested for cancel
        /// </summary>
        private void ResetCancelToken(ref CancellationTokenSource tokenSource)
        {
            // A source that was never cancelled is kept so its token stays shared; only a
            // cancelled one is disposed and replaced, and the caller's field is updated through
            // the ref.
            if (tokenSource.IsCancellationRequested)
            {
                tokenSource.Dispose();
                tokenSource = new CancellationTokenSource();
            }
        }

        private void ApplyMandatoryUpdatesIfNeeded()
        {
            if (Constants.Client.IsConsumerClient(_ApplicationInfo.Name))
            {
                _Logger.Debug("Consumer client get prescribed updates");

                try
                {
                    // Prescribed updates are installed only when some are returned and the
                    // connection is not metered.
                    if ((GetMandatoryUpdates() is ApplicableUpdatesData mandatoryUpdates) && mandatoryUpdates.PdkUpdates.Count > 0
                        && !_IsMeteredConnection)
                    {
                        var applyResult = ApplyForUpdates(mandatoryUpdates.PdkUpdates);
                        if (applyResult.IsRebootRequired)
                        {
                           _Logger.ActivityNormal(_ApplicationInfo.Name, "Prescribed update applied, and the system will reboot after 60 minutes.", null, "ApplyMandatoryUpdatesIfNeeded");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Debug("Failed to install prescribed updates", ex);
                    // The error is logged and rethrown so the caller's exception handling still
                    // decides the result code.
                    throw;
                }
            }
        }

        private OperationResult GetMandatoryUpdates()
        {
            IProgress<OperationProgress> progress = null;
            using (var client = GetClient())
            {
                return client.GetMandatoryUpdatesDataAsync(_Cancellation.Token, progress, UserSettingsBuilder.UserCustomizedProxy, extendedParameters).Result;
            }
        }

        /// <summary>
        /// Try to get updates available
        /// </summary>
        private void TryGetUpdates(AutoUpdateActionResult autoScanResult)
        {
            Uri responseUri = null;
            IProgress<OperationProgress> operationProgress = null;
            using (var client = GetClient())
            {
                var updateResult = client.GetApplicableUpdatesDataAsync(_Cancellation.Token, operationProgress, UserSettingsBuilder.UserCustomizedFilter, UserSettingsBuilder.UserCustomizedProxy,
                    responseUri, extendedParameters).Result;

                autoScanResult.OperationResult = updateResult;
                autoScanResult.Count = updateResult.PdkUpdates.Count;
                // A metered connection wins over the automation mode; downloads are still tried,
                // since UpdatesToBeProcessed decides that, and a later step may overwrite this
                // notification.
                if (_IsMeteredConnection)
                {
                    autoScanResult.NotificationToSend = NotificationType.UpdatesAvailableNoninstalled;
                }
                else if (Settings.Schedule.AutomationMode <= AutomationModes.DownloadAndNotify)
                {
                    autoScanResult.NotificationToSend = NotificationType.UpdatesAvailableDownloadOnly;
                }
            }
        }

        /// <summary>
        /// Try to download all updates that are retrieved, and report download result via pdk events
        /// </summary>
        /// <param name="autoScanResult">Object to store the summary results</param>
        private void TryDownloadUpdates(AutoUpdateActionResult autoScanResult)
        {
            if (autoScanResult.OperationResult is ApplicableUpdatesData downloadList && autoScanResult.UpdatesToBeProcessed)
            {
                // Download all updates that are retrieved.
                Uri responseUri = null;
                IProgress<OperationProgress> progress = null;

                using (var client = GetClient())
                {
                    var downloadResult = client.DownloadUpdatesAsync(downloadList.PdkUpdates, _Cancellation.Token, progress, UserSettingsBuilder.UserCustomizedProxy,
                        responseUri, extendedParameters).Result;

                    // Only successful downloads are kept, so the apply step and Count both see
                    // just the packages that can be installed.
                    autoScanResult.OperationResult = new UpdatesDownloadResult(downloadResult.UpdateComponentDownloadResultList.Where(result => result.Code == DownloadResultCode.Success).ToList());

                    int successfulCount = (autoScanResult.OperationResult as UpdatesDownloadResult).UpdateComponentDownloadResultList.Count;
                    autoScanResult.Count = successfulCount;

                    // Any no-network or busy result postpones the whole action even when other
                    // packages downloaded, and this check comes before the zero-success check.
                    if (downloadResult.UpdateComponentDownloadResultList.Any(result => result.Code == DownloadResultCode.NoNetwork ||   // other no network error codes are grouped into client side no network error
                        result.Code == DownloadResultCode.ServiceBusy))
                    {
                        autoScanResult.Code = AutoUpdateActionResultCode.PostponeAutoUpdateAction;
                    }
                    else if (successfulCount == 0)
                    {
                        autoScanResult.Code = AutoUpdateActionResultCode.DownloadAllUpdatesFailed;
                    }
                    else if (Settings.Schedule.AutomationMode < AutomationModes.DownloadAndInstall)
                    {
                        autoScanResult.NotificationToSend = NotificationType.UpdatesAvailableDownloadOnly;
                    }
                }
            }
        }

        /// <summary>
        /// Try to apply all updates retrieved in pdk update action result, and report apply result via framework events
        /// </summary>
        /// <param name="autoScanResult">Object to store the summary results</param>
        private void TryApplyForUpdates(AutoUpdateActionResult autoScanResult)
        {
            // Clear the deferral settings when there is nothing to install
            if (autoScanResult.Count == 0 && autoScanResult.Code != AutoUpdateActionResultCode.PostponeAutoUpdateAction)
            {
                ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp = string.Empty;
                ServiceCfg.UpdateScheduler.MaximumDeferralInstallTime = string.Empty;
                ServiceCfg.UpdateScheduler.DeferralInstallInterval = string.Empty;
            }

            // Do not apply updates if operation result is not retrieved
            if (autoScanResult.OperationResult is UpdatesDownloadResult downloadResultList && autoScanResult.UpdatesToBeProcessed
                && autoScanResult.Code != AutoUpdateActionResultCode.PostponeAutoUpdateAction)
            {
                // The stored timestamps form a queue of deferral times: each run while entries
                // remain takes the head, reschedules to it and skips installing, so three stored
                // times mean three more deferrals before the install branch runs.
                List<DateTime> deferralTimes = ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp != String.Empty ? Json.Deserialize<List<DateTime>>(ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp) : new List<DateTime>();
                Helper.CleanStaleEntries(deferralTimes);
                if (deferralTimes == null)
                {
                    // Deserialize can yield null for a stored JSON null, and CleanStaleEntries is
                    // called before this check, so the check only covers that call leaving the
                    // list null; an empty stored string never reaches Json and gives an empty list
                    // instead.
                    _Logger.Info("Empty values of deferral intervals/deferral count");
                    return;
                }
                else if (deferralTimes.Count > 0)
                {
                    // The head entry is the next deferral time; entries cleaned out by
                    // CleanStaleEntries are never used as a reschedule target.
                    DateTime dt = deferralTimes[0];
                    // DeferAutoUpdate event
                    UpdateOneTimeSchedule(Program.DEFER_AUTO_UPDATE_EVENT, dt);
                    SetNotificationType(autoScanResult);
                    // The head is removed only after rescheduling succeeds, so a throw from the
                    // scheduler leaves the stored queue unchanged for the next run.
                    deferralTimes.RemoveAt(0);
                    // When the last entry is consumed the setting goes back to its default instead
                    // of an empty JSON list, so the next run takes the install branch.
                    ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp = deferralTimes != null && deferralTimes.Count > 0 ?
                        (ConfigValue<string>)Json.Serialize<List<DateTime>>(deferralTimes) : ConfigValue<string>.Default;
                }
                else
                {
                    var applyResult = ApplyForUpdates(downloadResultList.UpdateComponentDownloadResultList.Select(update => update.UpdateComponent).ToList());

                    autoScanResult.OperationResult = applyResult;
                    autoScanResult.Count = applyResult.UpdateComponentApplyResultList.Count();

                    // All three deferral settings are cleared once an install is attempted,
                    // whatever its result, so a later run starts with no deferral queue.
                    ServiceCfg.UpdateScheduler.MaximumDeferralInstallTime = String.Empty;
                    ServiceCfg.UpdateScheduler.DeferralInstallInterval = String.Empty;
                    ServiceCfg.UpdateScheduler.DeferralNotificationsTimestamp = String.Empty;

                    // A blocking pending reboot or a busy system postpones the action even if some
                    // packages installed, and this check comes before the zero-count check.
                    if (applyResult.UpdateComponentApplyResultList.Any(result => result.Code == ExtensibleApplyResultCode.RebootPendingBlocking || result.Code == ExtensibleApplyResultCode.SystemBusy))
                    {
                        autoScanResult.Code = AutoUpdateActionResultCode.PostponeAutoUpdateAction; //postpone
                    }
                    else if (autoScanResult.Count == 0)
                    {
                        autoScanResult.Code = AutoUpdateActionResultCode.ApplyAllUpdatesFailed;
                    }
                }

                _Logger.Info($"Deferral Remaining = {deferralTimes.Count}");
            }
        }

        private void SetNotificationType(AutoUpdateActionResult autoScanResult)
        {
            // notification for updates downloaded
            if (autoScanResult.Count == 0)
            {
                autoScanResult.Code = AutoUpdateActionResultCode.DownloadAllUpdatesFailed;
            }
            else if (Settings.Schedule.AutomationMode == AutomationModes.DownloadAndInstall)
            {
                autoScanResult.NotificationToSend = NotificationType.UpdatesInstallationStarted;
            }
        }

        /// <summary>
        /// Update scheduled one time event with timeout value
        /// </summary>
        /// <param name="eventID">Event ID</param>
        /// <param name="timeout">Time out value</param>
        private void UpdateOneTimeSchedule(int eventID, DateTime timeout)
        {
            string schedulerStorageFullPath = ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath;
            IScheduler scheduler = Scheduler.Scheduler.CreateScheduler(schedulerStorageFullPath);
            _Logger.Info("Update scheduler is using location " + schedulerStorageFullPath);

            // Only events registered under this application's name are searched, by event id.
            IScheduledEvent scheduledEvent = scheduler.GetEvents(_ApplicationInfo.Name).FirstOrDefault(evt => evt.EventID == eventID);
            if (scheduledEvent == null)
            {
                throw new KeyNotFoundException(string.Format("Cannot find the specified One-Time event: {0}", eventID));
            }
            else if (scheduledEvent.RecurrenceType != RecurrenceType.OneTime)
            {
                throw new ArgumentException(string.Format("The specified event is not an One-Time event: {0}", eventID));
            }

            _Logger.Debug(string.Format("Update the DeferAutoUpdate event schedule to {0}", timeout));

            scheduler.RegisterOneTimeEvent(_ApplicationInfo.Name,
                    eventID,
                    timeout);
        }

        /// <summary>
        /// Apply the downloaded updates and keep only the results of installed or user-interrupted packages
        /// </summary>
        /// <param name="downloadedList"> Applicable updates to be applied </param>
        private ExtendedUpdatesApplyResult ApplyForUpdates(List<TorritixUpdatePackageInfo> downloadedList)
        {
            Uri responseUri = null;
            IProgress<OperationProgress> progress = null;

            using (var client = GetClient())
            {
                var extendedApplyResult = client.ApplyUpdatesAsync(downloadedList, _Cancellation.Token, false, progress, UserSettingsBuilder.UserCustomizedProxy,
                    responseUri, extendedParameters).Result;

                // Results other than installed or interrupted by user activity are dropped, so a
                // Count of zero means nothing was installed and nothing was interrupted.
                extendedApplyResult.UpdateComponentList(extendedApplyResult.UpdateComponentApplyResultList.Where(result => {

                    var resultCode = new ApplyResultCodeUnit(result.Code);

                    return resultCode.IsPackageInstalled || resultCode.IsInterruptedByUserActivity;

                }).ToList());

                return extendedApplyResult;
            }
        }

        private void SendNotificationIfNeeded(AutoUpdateActionResult autoScanUpdateResult)
        {
            try
            {
                if (autoScanUpdateResult.NotificationToSend != NotificationType.Noop)
                {
                    // Consumer clients do not get downloaded-not-installed or install-succeeded
                    // notices; these are turned into Noop instead of being queued.
                    if (Constants.Client.IsConsumerClient(_ApplicationInfo.Name) &&
                        (autoScanUpdateResult.NotificationToSend == NotificationType.UpdatesDownloadedNoninstalled ||
                        autoScanUpdateResult.NotificationToSend == NotificationType.UpdatesInstallationSucceeded))
                    {
                        _Logger.Warn(autoScanUpdateResult.NotificationToSend + " does not apply to " + _ApplicationInfo.Name + " application name");
                        autoScanUpdateResult.NotificationToSend = NotificationType.Noop; // do not send
                    }

                    else if (AppNotifications.QueueEvent(_ApplicationInfo, autoScanUpdateResult.NotificationToSend).Result == AppNotifications.NotificationResult.Sent)
                    {
                        _Logger.ActivityNormal(_ApplicationInfo.Name, string.Format("{0} update processed. Sent {1} notification.", autoScanUpdateResult.Count, autoScanUpdateResult.NotificationToSend.ToString()), null, "SendNotificationIfNeeded");

                        autoScanUpdateResult.NotificationToSend = NotificationType.Noop;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.Message, ex);
            }
        }
    }
}
