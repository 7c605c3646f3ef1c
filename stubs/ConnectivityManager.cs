// Stand-in for Windows' network cost behind ConnectivityManager: the connection is metered when
// the environment variable OBVIRIA_METERED is 1, unrestricted otherwise.
using System;

namespace Torritix.Obviria.FrameworkCore.Net
{
    public class ConnectivityManager
    {
        public ConnectivityStatus GetConnectivityStatus(Uri host = null)
        {
            bool metered = Environment.GetEnvironmentVariable("OBVIRIA_METERED") == "1";
            return new ConnectivityStatus { Cost = metered ? CostType.MeteredConnection : CostType.Unrestricted };
        }
    }

    public class ConnectivityStatus
    {
        public CostType Cost { get; set; }
    }

    public enum CostType
    {
        Unrestricted,
        MeteredConnection,
        Metered = MeteredConnection
    }
}
