using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.UpdateClient;
using System;
using System.IO;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    public static class ServiceCfg
    {
        public static class UpdateScheduler
        {
            /// <summary>
            ///     Serialized list of the operations to resume; empty when there are none.
            /// </summary>
            public static ConfigValue<string> InterruptedOperations
            {
                get { return _ConfigHandler.Get(string.Empty); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            ///     When first-run setup (OOBE) completed.
            /// </summary>
            public static ConfigValue<DateTime> OOBECompleteTimestamp
            {
                get { return _ConfigHandler.Get(DateTime.MinValue); }
            }

            /// <summary>
            ///     The update service's state.
            /// </summary>
            public static ConfigValue<ServiceStateMonitor.ServiceStates> CurrentUpdateState
            {
                get { return _ConfigHandler.Get(ServiceStateMonitor.ServiceStates.Idle); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            ///     Minimum hours between two deferred installs; empty when no deferral is set up.
            /// </summary>
            public static ConfigValue<string> DeferralInstallInterval
            {
                get { return _ConfigHandler.Get(string.Empty); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            ///     Serialized list of the deferral times still to come.
            /// </summary>
            public static ConfigValue<string> DeferralNotificationsTimestamp
            {
                get { return _ConfigHandler.Get(string.Empty); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            ///     Serialized time by which deferred updates are installed at the latest.
            /// </summary>
            public static ConfigValue<string> MaximumDeferralInstallTime
            {
                get { return _ConfigHandler.Get(string.Empty); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            ///     File that keeps the scheduled events.
            /// </summary>
            public static ConfigValue<string> ServiceSchedulerStorageFullPath
            {
                get { return _ConfigHandler.Get(Path.Combine(Storage.DataFolder, "scheduler.json")); }
            }

            private static readonly ConfigHandler _ConfigHandler
                = ConfigManager.GetHandler(typeof(UpdateScheduler));

            /// <summary>
            ///     The application registered with the configuration service.
            /// </summary>
            public static class ApplicationInfo
            {
                public static ConfigValue<string> Name
                {
                    get { return _ConfigHandler.Get(string.Empty); }
                }

                public static ConfigValue<bool> AutoUpdateUserConsent
                {
                    get { return _ConfigHandler.Get(false); }
                }

                private static readonly ConfigHandler _ConfigHandler
                    = ConfigManager.GetHandler(typeof(ApplicationInfo));
            }
        }

        public static class BestKnownCfg
        {
            /// <summary>
            ///     True when the machine matches its best-known configuration.
            /// </summary>
            public static ConfigValue<bool> BkcCompliant
            {
                get { return _ConfigHandler.Get(false); }
            }

            private static readonly ConfigHandler _ConfigHandler
                = ConfigManager.GetHandler(typeof(BestKnownCfg));
        }
    }
}
