using Torritix.Obviria.Configuration;
using System;
namespace Torritix.Obviria.UpdateScheduler
{
    public static class UpdateSchedulerCfg
    {
        /// <summary>
        ///     Auto-Update Interval Days.
        /// </summary>
        public static ConfigValue<int> AutoUpdateIntervalDays
        {
            // This has no setter, so code can only read it; the same is true of the other get-only
            // values here.
            get { return _ConfigHandler.Get(3); }
        }
        /// <summary>
        /// SILENT and PROMPT time interval between consecutive occurence
        /// </summary>
        public enum RemindMeLaterInterval
        {
            /// <summary>
            /// Each member's value is the interval in hours, so a cast to int gives the hours
            /// directly; ThreeDays is 72 because 3 × 24 = 72.
            /// </summary>
            OneHour = 1,
            FourHours = 4,
            SixteenHours = 16,
            ThreeDays = 72
        };


        /// <summary>
        ///     Remind-Me-Later Interval Hours.
        /// </summary>
        public static ConfigValue<RemindMeLaterInterval> RemindMeLaterIntervalHours
        {
            // The default is OneHour, which equals 1 hour.
            get { return _ConfigHandler.Get(RemindMeLaterInterval.OneHour); }
            set { _ConfigHandler.Set(value); }
        }

        /// <summary>
        ///     Record current action between Prompt silent and Prompt user.
        /// </summary>
        public static ConfigValue<int> CurrentActionEvent
        {
            get { return _ConfigHandler.Get(0); }
            set { _ConfigHandler.Set(value); }
        }
        /// <summary>
        ///     DUP Expiration Interval Hours.
        /// </summary>
        public static ConfigValue<int> DUPExpirationInterval
        {
            get { return _ConfigHandler.Get(1); }
        }

        /// <summary>
        ///     DUP Expiration Days.
        /// </summary>
        public static ConfigValue<int> DUPExpirationDays
        {
            get { return _ConfigHandler.Get(60); }
        }
        /// <summary>
        /// Application heartbeat interval (in days)
        /// </summary>
        public static ConfigValue<int> AppHeartbeatInterval
        {
            get { return _ConfigHandler.Get(14); }
        }
        public static ConfigValue<bool> IsFirstScanAfterOOBEPending
        {
            get { return _ConfigHandler.Get(false); }
            set { _ConfigHandler.Set(value); }
        }
        
        /// <summary>
        ///     Delay time in minutes.
        /// </summary>
        public static ConfigValue<double> FirstScanDelayMinutes
        {
            // This is a double, so a delay can be a fraction of a minute.
            get { return _ConfigHandler.Get(5.0); }
        }

        /// <summary>
        /// Properties reach this field only when they are read at run time, so declaring it after
        /// them does not matter.
        /// </summary>
        private static readonly ConfigHandler _ConfigHandler
            = ConfigManager.GetHandler(typeof(UpdateSchedulerCfg));

        public static class Boot
        {
            /// <summary>
            ///     Last Time This Service Is Booted
            /// </summary>
            public static ConfigValue<string> LastRebootTimestamp
            {
                // The default string comes from DateTime.MinValue formatted with the current
                // culture, so it should be read back under the same culture.
                get { return _ConfigHandler.Get(DateTime.MinValue.ToString()); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            ///     How Many Consecutive Reboots Done So Far
            /// </summary>
            public static ConfigValue<int> BootCounter
            {
                get { return _ConfigHandler.Get(0); }
                set { _ConfigHandler.Set(value); }
            }
            
            /// <summary>
            ///     How Many Consecutive Reboots Should Be Done Before Auto Recovery From WMI Cache
            ///     In Case Of DUPS
            /// </summary>
            public static ConfigValue<int> DUBootThreshold
            {
                // DUPs need 1 reboot before recovery from the WMI cache, while DCU needs 3.
                get { return _ConfigHandler.Get(1); }
            }
            /// <summary>
            ///     How Many Consecutive Reboots Should Be Done Before Auto Recovery From WMI Cache
            ///     In Case Of DCU
            /// </summary>
            public static ConfigValue<int> DCUBootThreshold
            {
                get { return _ConfigHandler.Get(3); }
            }

            /// <summary>
            /// This handler is built for the nested Boot type and hides the outer one, so the boot
            /// values are kept apart from the outer settings.
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler
                = ConfigManager.GetHandler(typeof(Boot));
        }
    }
}
