/*
 * Appends each notification as one JSON line to a queue file and reports success at once; nothing
 * here reads the queue.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Serialization;

namespace Torritix.Obviria.ServiceShell.Notifications
{
    /// <summary>
    ///     Queues notifications for the user interface: one JSON line each in notifications.jsonl in
    ///     the data folder.
    /// </summary>
    public static class AppNotifications
    {
        public enum NotificationResult
        {
            Success,
            /// <summary>
            /// Sent is the same value as Success.
            /// </summary>
            Sent = Success
        }

        /// <summary>
        /// Keeps lines from two threads of this process from mixing.
        /// </summary>
        private static readonly object _QueueLock = new object();

        public static Task<NotificationResult> QueueEvent(ApplicationInfo applicationInfo, NotificationType notification)
        {
            // The notification is stored by its enum name, so Noop is written as "Null".
            string line = Json.Serialize(new { Time = DateTime.Now, Application = applicationInfo.Name, Notification = notification.ToString() });
            lock (_QueueLock)
            {
                Directory.CreateDirectory(Storage.DataFolder);
                File.AppendAllText(Path.Combine(Storage.DataFolder, "notifications.jsonl"), line + Environment.NewLine);
            }
            // The task has already finished, and file errors throw from the call itself instead of
            // failing the task.
            return Task.FromResult(NotificationResult.Success);
        }
    }
}
