/*
 * Contract for scheduled actions that can be started, stopped and disposed, reporting a boolean
 * result.
 */
using System;

namespace Torritix.Obviria.UpdateScheduler
{
    internal interface IScheduledAction: IDisposable
    {
        IScheduledActionResult Start();

        void Stop();
    }

    internal interface IScheduledActionResult
    {
        bool Result { get; }
    }
}
