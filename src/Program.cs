/*
 * Reads the operation and the application name from the command line, makes sure the application's
 * deferred-install event exists in the scheduler file, and then runs the matching action once.
 * Ctrl+C asks the action to stop instead of ending the process, so the result line is still
 * printed.
 */
using System;
using System.Linq;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UpdateScheduler.Actions;

namespace Torritix.Obviria.UpdateScheduler
{
    /// <summary>
    /// Runs one scheduled operation for an application: OPERATION APPLICATION_NAME, where the
    /// operation is named as in InterruptedOperationsTypes.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The one-time event that the actions reschedule for a deferred install.
        /// </summary>
        internal const int DEFER_AUTO_UPDATE_EVENT = 8;

        internal static void Main(string[] args)
        {
            // The name must match an enum member exactly, with case; a wrong name throws, and
            // fewer than two arguments throw too.
            var operation = Enum.Parse<InterruptedOperationsTypes>(args[0]);
            var applicationInfo = new ApplicationInfo(args[1]);

            var scheduler = Scheduler.Scheduler.CreateScheduler(ServiceCfg.UpdateScheduler.ServiceSchedulerStorageFullPath);
            // The event is added only when it is missing, so an existing event keeps its scheduled
            // time.
            if (!scheduler.GetEvents(applicationInfo.Name).Any(evt => evt.EventID == DEFER_AUTO_UPDATE_EVENT))
            {
                scheduler.RegisterOneTimeEvent(applicationInfo.Name, DEFER_AUTO_UPDATE_EVENT, DateTime.Now);
            }

            using (IScheduledAction action = operation switch
            {
                InterruptedOperationsTypes.AutoUpdate => new AutoUpdateAction(applicationInfo),
                InterruptedOperationsTypes.DeferAutoUpdate => new DeferAutoUpdateAction(applicationInfo),
                _ => throw new ArgumentException($"{operation} is not a scheduled update operation.")
            })
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Cancelling the default ending keeps the process alive until Start returns
                    // and the action is disposed.
                    e.Cancel = true;
                    action.Stop();
                };
                // Start must return an AutoUpdateActionResult, or the cast throws.
                var result = (AutoUpdateActionResult)action.Start();
                Console.WriteLine($"Code: {result.Code}, Result: {result.Result}, Count: {result.Count}");
            }
        }
    }
}
