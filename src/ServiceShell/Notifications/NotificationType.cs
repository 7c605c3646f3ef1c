namespace Torritix.Obviria.ServiceShell.Notifications
{
    /// <summary>
    ///     What a notification tells the user; Null (or Noop) sends none.
    /// </summary>
    public enum NotificationType
    {
        Null,
        UpdateSuspended,
        UpdateAvailable,
        InstallationPending,
        UpdateComplete,
        SupportAgentDeployment,
        UpdatesAvailableNoninstalled,
        UpdatesAvailableDownloadOnly,
        UpdatesInstallationStarted,
        UpdatesDownloadedNoninstalled,
        UpdatesInstallationSucceeded,
        Noop = Null
    }
}
