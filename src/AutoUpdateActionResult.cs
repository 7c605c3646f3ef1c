using Torritix.Obviria.ServiceShell.Notifications;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.UpdateScheduler
{
    /// <summary>
    /// What an auto update run did, and what each of its steps hands to the next.
    /// </summary>
    internal sealed class AutoUpdateActionResult : IScheduledActionResult
    {
        public AutoUpdateActionResult(bool result, int count, NotificationType notificationToSend, AutoUpdateActionResultCode code)
        {
            Result = result;
            Count = count;
            NotificationToSend = notificationToSend;
            Code = code;
        }

        public bool Result { get; set; }

        /// <summary>
        /// How many updates the last step handled.
        /// </summary>
        public int Count { get; set; }

        public NotificationType NotificationToSend { get; set; }

        public AutoUpdateActionResultCode Code { get; set; }

        public OperationResult OperationResult { get; set; }

        /// <summary>
        /// True when the last step left updates for the next one.
        /// </summary>
        public bool UpdatesToBeProcessed => Count > 0;
    }
}
