/*
 * Per-package outcomes of a download; Success is the default value.
 */
namespace Torritix.Obviria.Update
{
    public enum DownloadResultCode
    {
        Success,
        Failed,
        DownloadedByAnotherClient,
        RestrictedDownloadFrequency,
        NoNetwork,
        ServiceBusy
    }
}
