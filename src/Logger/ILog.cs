/*
 * The logging levels that the program's classes write to; only Debug and Error can take an
 * exception.
 */
using System;

namespace Torritix.Obviria.Logger
{
    public interface ILog
    {
        void Debug(object message);

        void Debug(object message, Exception exception);

        void Info(object message);

        void Warn(object message);

        void Error(object message, Exception exception);
    }
}
