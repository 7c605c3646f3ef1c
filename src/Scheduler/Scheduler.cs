/*
 * Stores one-time events for all applications as a JSON list in one file. Each call reads the file
 * again, and each registration rewrites the whole list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Obviria.FrameworkCore.Serialization;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    ///     A scheduler whose events are kept as a JSON list in one file.
    /// </summary>
    public class Scheduler : IScheduler
    {
        private readonly string _StoragePath;

        private Scheduler(string storagePath)
        {
            // A relative path is resolved against the current directory when the scheduler is
            // created.
            _StoragePath = Path.GetFullPath(storagePath);
        }

        public static IScheduler CreateScheduler(string storagePath)
        {
            return new Scheduler(storagePath);
        }

        public IEnumerable<IScheduledEvent> GetEvents(string applicationName)
        {
            // The file is read now, but the filtering runs only when the result is enumerated.
            return Load().Where(evt => evt.ApplicationName == applicationName);
        }

        public void RegisterOneTimeEvent(string applicationName, int eventId, DateTime time)
        {
            List<ScheduledEvent> events = Load();
            // Removing by application and ID before adding keeps at most one event per pair, so
            // registering again only moves its time.
            events.RemoveAll(evt => evt.ApplicationName == applicationName && evt.EventID == eventId);
            events.Add(new ScheduledEvent { ApplicationName = applicationName, EventID = eventId, RecurrenceType = RecurrenceType.OneTime, Time = time });
            // The event file's folder may not exist on the first registration.
            Directory.CreateDirectory(Path.GetDirectoryName(_StoragePath));
            File.WriteAllText(_StoragePath, Json.Serialize(events));
        }

        private List<ScheduledEvent> Load()
        {
            // A missing file counts as no events.
            return File.Exists(_StoragePath) ? Json.Deserialize<List<ScheduledEvent>>(File.ReadAllText(_StoragePath)) : new List<ScheduledEvent>();
        }
    }

    /// <summary>
    /// The form each event takes in the JSON file.
    /// </summary>
    public class ScheduledEvent : IScheduledEvent
    {
        public string ApplicationName { get; set; }

        public int EventID { get; set; }

        public RecurrenceType RecurrenceType { get; set; }

        public DateTime Time { get; set; }
    }
}
