// Stand-in for Windows' user-busy state behind UserActivity: the user is busy when the
// environment variable OBVIRIA_USER_BUSY is 1.
using System;

namespace Torritix.Obviria.UserActivityMonitor
{
    public class UserActivity
    {
        public bool IsUserActivityInProgress()
        {
            return Environment.GetEnvironmentVariable("OBVIRIA_USER_BUSY") == "1";
        }
    }
}
