using Torritix.Obviria.Logger;

namespace Torritix.Obviria.ServiceShell.Logger
{
    public static class LoggerExtension
    {
        /// <summary>
        ///     Logs a step of an application's activity, with the method it comes from when given.
        /// </summary>
        public static void ActivityNormal(this ILog logger, string applicationName, string message, string details = null, string source = null)
        {
            string from = source == null ? string.Empty : $" {source}:";
            logger.Info($"[{applicationName}]{from} {message}{(details == null ? string.Empty : " " + details)}");
        }
    }
}
