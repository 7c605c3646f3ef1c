using System;

namespace Torritix.Obviria.Update
{
    /// <summary>
    ///     The update service is busy with another request.
    /// </summary>
    public class ServiceBusyException : Exception
    {
    }

    /// <summary>
    ///     An earlier update waits for a restart.
    /// </summary>
    public class RebootPendingException : Exception
    {
    }

    /// <summary>
    ///     The update service is blocked from installing a pending package.
    /// </summary>
    public class ServiceBlockedException : Exception
    {
    }

    /// <summary>
    ///     The user's update filter selects nothing.
    /// </summary>
    public class InvalidFilterException : Exception
    {
        public InvalidFilterException() : base("Select at least one filter for updates.")
        {
        }
    }

    /// <summary>
    ///     Update data could not be fetched from its source.
    /// </summary>
    public class RemoteDownloadException : Exception
    {
        public RemoteDownloadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public static bool IsRemoteDownloadException(Exception exception, out string message)
        {
            message = (exception as RemoteDownloadException)?.Message;
            return message != null;
        }
    }
}
