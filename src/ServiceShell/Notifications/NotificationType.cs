namespace Torritix.Obviria.ServiceShell.Notifications
{
    /// <summary>
    ///     What a notification tells the user; Null sends none.
    /// </summary>
    public enum NotificationType
    {
        Null,
        UpdateSuspended,
        UpdateAvailable,
        InstallationPending,
        UpdateComplete,
        SupportAgentDeployment
    }
}
