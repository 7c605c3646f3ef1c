/*
 * Exposes the user's saved settings as static getters grouped in nested static classes. Each group
 * reads through a ConfigHandler that ConfigManager gives for that group's own type. Every getter
 * passes a default to the handler's Get and returns what it gives, so nothing here caches or
 * writes values. The tests store values through the same handlers, naming the nested type and the
 * property, as in Set(typeof(Settings.Schedule), "AutomationMode", AutomationModes.NotifyAndScan).
 */
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    ///     The user's saved settings, as the user interface stores them.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        ///     Name of the executable the settings belong to.
        /// </summary>
        public static string AppExeName
        {
            // Unlike the other members it returns a plain string, not a ConfigValue. It is read
            // through the outer handler for typeof(Settings), with an empty string as the default.
            get { return _ConfigHandler.Get(string.Empty); }
        }

        /// <summary>
        /// Static field initializers run before any static member of the class is first used, so
        /// declaring this field after the property that reads it is harmless. The handler is
        /// fetched once per type.
        /// </summary>
        private static readonly ConfigHandler _ConfigHandler
            = ConfigManager.GetHandler(typeof(Settings));

        /// <summary>
        /// General declares its own _ConfigHandler, which hides the outer one inside this class, so
        /// its getters read through the handler for typeof(General).
        /// </summary>
        public static class General
        {
            /// <summary>
            ///     Consent to send telemetry.
            /// </summary>
            public static ConfigValue<bool> UserConsent
            {
                get { return _ConfigHandler.Get(false); }
            }

            /// <summary>
            ///     Consent to have updates pushed and installed automatically.
            /// </summary>
            public static ConfigValue<bool> AutoUpdateUserConsent
            {
                // Stored apart from UserConsent. The tests turn it on together with
                // ServiceCfg.BestKnownCfg.BkcCompliant, while ScheduleMode is Off, to get updates
                // pushed.
                get { return _ConfigHandler.Get(false); }
            }

            private static readonly ConfigHandler _ConfigHandler
                = ConfigManager.GetHandler(typeof(General));

            /// <summary>
            /// Although it is nested in General, its getters use its own handler for
            /// typeof(CustomProxySettings), not General's.
            /// </summary>
            public static class CustomProxySettings
            {
                public static ConfigValue<bool> UseDefaultProxy
                {
                    get { return _ConfigHandler.Get(true); }
                }

                /// <summary>
                ///     Proxy server address, used when the default proxy is not.
                /// </summary>
                public static ConfigValue<string> Server
                {
                    get { return _ConfigHandler.Get(string.Empty); }
                }

                private static readonly ConfigHandler _ConfigHandler
                    = ConfigManager.GetHandler(typeof(CustomProxySettings));
            }
        }

        /// <summary>
        /// The deferral interval and count here are kept as strings. Helper.IsValidDeferrals
        /// accepts them only when each parses to a short above zero.
        /// </summary>
        public static class Schedule
        {
            public static ConfigValue<ScheduleModeOption> ScheduleMode
            {
                // In the tests, Off leaves the scheduled updates out while pushed ones still
                // install, and setting AllUpdates again brings them back.
                get { return _ConfigHandler.Get(ScheduleModeOption.AllUpdates); }
            }

            public static ConfigValue<AutomationModes> AutomationMode
            {
                // In the tests, lowering this to NotifyAndScan leaves components at their
                // installed versions and only writes an UpdateAvailable notification.
                get { return _ConfigHandler.Get(AutomationModes.NotifyAndScanAndDownload); }
            }

            public static ConfigValue<bool> InstallationDeferral
            {
                get { return _ConfigHandler.Get(false); }
            }

            public static ConfigValue<bool> DisableNotification
            {
                get { return _ConfigHandler.Get(false); }
            }

            /// <summary>
            ///     Hours between two deferrals of an install.
            /// </summary>
            public static ConfigValue<string> DeferralInstallInterval
            {
                // Because it is text, "4" passes Helper.IsValidDeferrals, while "", "0", "-2" or
                // anything above 32767 fails, since each must parse as a short greater than zero.
                get { return _ConfigHandler.Get(string.Empty); }
            }

            /// <summary>
            ///     How many times an install may be deferred.
            /// </summary>
            public static ConfigValue<string> DeferralInstallCount
            {
                // With an interval of 4 and a count of 3, Helper.CreateNotificationIntervals gives
                // now+4h, now+8h and now+12h. CalculateMaximumInstallDeferralTime stores the
                // latest of these.
                get { return _ConfigHandler.Get(string.Empty); }
            }

            private static readonly ConfigHandler _ConfigHandler
                = ConfigManager.GetHandler(typeof(Schedule));
        }

        /// <summary>
        ///     The options selected in each group of the update filter.
        /// </summary>
        public static class UpdateFilter
        {
            /// <summary>
            /// By default critical and recommended updates are selected and optional and security
            /// ones are not. In the tests, clearing both selected levels ends the run with
            /// ActionFailed.
            /// </summary>
            public static class RecommendedLevel
            {
                public static ConfigValue<bool> IsCriticalUpdatesSelected
                {
                    get { return _ConfigHandler.Get(true); }
                }

                public static ConfigValue<bool> IsRecommendedUpdatesSelected
                {
                    get { return _ConfigHandler.Get(true); }
                }

                public static ConfigValue<bool> IsOptionalUpdatesSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsSecurityUpdatesSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                private static readonly ConfigHandler _ConfigHandler
                    = ConfigManager.GetHandler(typeof(RecommendedLevel));
            }

            public static class UpdateType
            {
                public static ConfigValue<bool> IsApplicationSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsBiosSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsDriverSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsFirmwareSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsUtilitySelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsUpdateTypeOtherSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                private static readonly ConfigHandler _ConfigHandler
                    = ConfigManager.GetHandler(typeof(UpdateType));
            }

            /// <summary>
            /// As in UpdateType, every entry defaults to not selected, and the group reads through
            /// its own handler.
            /// </summary>
            public static class DeviceCategory
            {
                public static ConfigValue<bool> IsAudioSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsChipsetSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsInputSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsNetworkSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsStorageSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsVideoSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                public static ConfigValue<bool> IsDeviceCategoryOtherSelected
                {
                    get { return _ConfigHandler.Get(false); }
                }

                private static readonly ConfigHandler _ConfigHandler
                    = ConfigManager.GetHandler(typeof(DeviceCategory));
            }
        }
    }
}
