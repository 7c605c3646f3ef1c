/*
 * Reads Windows setup state to tell whether the machine is in audit mode, still in OOBE, or within
 * an hour of finishing OOBE. The first two read registry values and throw ArgumentException when
 * the value is missing, while the third checks the OOBE completion timestamp from service
 * configuration against the clock.
 */
using Torritix.Obviria.FrameworkCore;
using System;

namespace Torritix.Obviria.UpdateScheduler
{
    public static class SystemStartMode
    {
        const string IMAGE_STATE = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Setup\\State\\ImageState";
        const string OOBE_REGISTRY = "HKEY_LOCAL_MACHINE\\SYSTEM\\Setup\\OOBEInProgress";
        const int POST_OOBE_QUIET_PERIOD_SECS = 3600;


        public static bool AuditMode
        {
            get
            {
                var imageState = (string)Storage.Registry.GetValue(IMAGE_STATE, null);
                if (imageState == null)
                {
                    throw new ArgumentException("Cannot get AuditMode state.");
                }

                // Any image state other than IMAGE_STATE_COMPLETE, compared case-insensitively,
                // counts as audit mode.
                return !imageState.Equals
                               ("IMAGE_STATE_COMPLETE", StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public static bool OOBEInProgress
        {
            get
            {
                int OOBE_state = (int)Storage.Registry.GetValue(OOBE_REGISTRY, -1);
                if (OOBE_state == -1)
                {
                    throw new ArgumentException("Cannot get OOBE state.");
                }
                // Only the value 1 means OOBE is in progress, so 0 or any other readable value
                // yields false.
                return OOBE_state == 1;
            }
        }

        /// <summary>
        /// Verifies if the system is in OOBE completion minus one hour state, used for the Initial scan decision making.
        /// </summary>
        public static bool QuietPeriodPostOOBE
        {
            get
            {
                var OOBETimestamp = (DateTime)ServiceShell.Configuration.ServiceCfg.UpdateScheduler.OOBECompleteTimestamp;
                // The comparison uses local time, so a completion 1800 seconds ago gives 1800 <
                // 3600 and returns true.
                return (DateTime.Now - OOBETimestamp).TotalSeconds < POST_OOBE_QUIET_PERIOD_SECS;
            }
        }

    }
}
