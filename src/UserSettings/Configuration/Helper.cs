using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    ///     Works out the times at which an install is deferred.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        ///     The interval (hours) and the count must both be whole numbers above zero.
        /// </summary>
        public static bool IsValidDeferrals(string interval, string count, bool isInstallDeferral)
        {
            return short.TryParse(interval, out short hours) && hours > 0 && short.TryParse(count, out short times) && times > 0;
        }

        /// <summary>
        ///     Count times, interval hours apart, the first one interval hours from now.
        /// </summary>
        public static List<DateTime> CreateNotificationIntervals(short interval, short count, bool isInstallDeferral)
        {
            DateTime now = DateTime.Now;
            return Enumerable.Range(1, count).Select(i => now.AddHours(interval * i)).ToList();
        }

        /// <summary>
        ///     Stores the last deferral time as the time by which the install happens.
        /// </summary>
        public static void CalculateMaximumInstallDeferralTime(List<DateTime> deferralTimes)
        {
            ServiceCfg.UpdateScheduler.MaximumDeferralInstallTime = deferralTimes.Count == 0
                ? ConfigValue<string>.Default
                : (ConfigValue<string>)deferralTimes.Max().ToString("o");
        }

        /// <summary>
        ///     Drops the times that have passed.
        /// </summary>
        public static void CleanStaleEntries(List<DateTime> deferralTimes)
        {
            deferralTimes?.RemoveAll(time => time <= DateTime.Now);
        }
    }
}
