/*
 * Names the known client applications and tests an application name against them.
 */
using System;

namespace Torritix.Obviria.UserSettings.Configuration.Constants
{
    public static class Constants
    {
        /// <summary>
        ///     The client applications the service knows: one consumer and one commercial.
        /// </summary>
        public static class Client
        {
            private const string CONSUMER_CLIENT = "TorritixTpad";
            private const string COMMERCIAL_CLIENT = "TorritixCommandUpdate";

            public static string GetCommercialClientInfoName()
            {
                return COMMERCIAL_CLIENT;
            }

            public static bool IsConsumerClient(string applicationName)
            {
                // The match ignores case, and a null name matches nothing.
                return string.Equals(applicationName, CONSUMER_CLIENT, StringComparison.OrdinalIgnoreCase);
            }

            public static bool IsCommercialClient(string applicationName)
            {
                return string.Equals(applicationName, COMMERCIAL_CLIENT, StringComparison.OrdinalIgnoreCase);
            }

            public static bool IsOneOfOurs(string applicationName)
            {
                // True for either known client.
                return IsConsumerClient(applicationName) || IsCommercialClient(applicationName);
            }

            /// <summary>
            ///     The consumer client keeps its settings in the configuration service.
            /// </summary>
            public static bool IsSupportAssistClient(string applicationName)
            {
                // The same test as IsConsumerClient.
                return IsConsumerClient(applicationName);
            }
        }
    }
}
