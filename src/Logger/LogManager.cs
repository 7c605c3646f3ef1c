/*
 * Creates a logger per type. Each message becomes one line with local time, level, source and the
 * exception's type and message, and there is no level filter.
 */
using System;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    ///     Hands out loggers that write each message, with its time, level and source type, to the
    ///     standard error stream.
    /// </summary>
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            // The source is the short type name, without its namespace.
            return new ConsoleLog(type.Name);
        }

        private sealed class ConsoleLog : ILog
        {
            private readonly string _Source;

            public ConsoleLog(string source)
            {
                _Source = source;
            }

            public void Debug(object message) => Write("DEBUG", message, null);

            public void Debug(object message, Exception exception) => Write("DEBUG", message, exception);

            public void Info(object message) => Write("INFO", message, null);

            public void Warn(object message) => Write("WARN", message, null);

            public void Error(object message, Exception exception) => Write("ERROR", message, exception);

            private void Write(string level, object message, Exception exception)
            {
                // Only the exception's type name and message are written, with no stack trace and
                // no inner exceptions.
                string error = exception == null ? string.Empty : $" ({exception.GetType().Name}: {exception.Message})";
                // "O" gives the round-trip format, which includes the local offset.
                Console.Error.WriteLine($"{DateTime.Now:O} {level} {_Source}: {message}{error}");
            }
        }
    }
}
