/*
 * Per-package install outcomes. ApplyResultCodeUnit counts only the first two as installed.
 */
namespace Torritix.Obviria.Update
{
    public enum ExtensibleApplyResultCode
    {
        Installed,
        InstalledPendingReboot,
        InterruptedByUserActivity,
        ApplyPendingReboot,
        RestrictedApplyFrequency,
        RebootPendingBlocking,
        SystemBusy
    }
}
