using System.Net;

namespace Torritix.Obviria.ServiceShell.Proxy
{
    /// <summary>
    ///     A proxy that requests go through.
    /// </summary>
    public class ProxyInfo
    {
        public ProxyInfo(string server, ICredentials credentials)
        {
            Server = server;
            Credentials = credentials;
        }

        public string Server { get; }

        public ICredentials Credentials { get; }
    }
}
