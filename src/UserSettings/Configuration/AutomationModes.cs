namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    ///     How far a scheduled update goes on its own; each mode does all that the one before does.
    /// </summary>
    public enum AutomationModes
    {
        NotifyAndScan,
        NotifyAndScanAndDownload,
        ScanAndDownloadAndApply,
        DownloadAndNotify = NotifyAndScanAndDownload,
        DownloadAndInstall = ScanAndDownloadAndApply
    }
}
