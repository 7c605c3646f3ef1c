/*
 * Outcome codes Start records; Unknown is the initial value and becomes Complete when no step sets
 * another.
 */
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.UpdateScheduler
{
    public enum AutoUpdateActionResultCode
    {
        Unknown,
        Complete,
        ServiceBusy,
        ResumePendingNotification,
        DownloadAllUpdatesFailed,
        ApplyAllUpdatesFailed,
        ActionCancelled,
        ActionFailed,
        ActionInProgress,
        PostponeAutoUpdateAction
    }
}
