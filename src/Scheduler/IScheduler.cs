using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    ///     Keeps the events scheduled for each application.
    /// </summary>
    public interface IScheduler
    {
        IEnumerable<IScheduledEvent> GetEvents(string applicationName);

        /// <summary>
        ///     Schedules the event once at the given time, replacing the application's event with
        ///     the same ID.
        /// </summary>
        void RegisterOneTimeEvent(string applicationName, int eventId, DateTime time);
    }

    public interface IScheduledEvent
    {
        int EventID { get; }

        RecurrenceType RecurrenceType { get; }
    }

    public enum RecurrenceType
    {
        OneTime
    }
}
