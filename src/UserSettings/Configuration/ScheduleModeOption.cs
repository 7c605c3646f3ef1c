namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    ///     Which updates the scheduled scans look for; Off turns them off.
    /// </summary>
    public enum ScheduleModeOption
    {
        Off,
        AllUpdates,
        DottedAndCriticalUpdates
    }
}
