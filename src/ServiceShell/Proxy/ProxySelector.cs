using System.Net;

namespace Torritix.Obviria.ServiceShell.Proxy
{
    public static class ProxySelector
    {
        /// <summary>
        ///     A proxy for a server the user chose; credentials may be null.
        /// </summary>
        public static ProxyInfo CreateCustomProxy(string server, ICredentials credentials)
        {
            return new ProxyInfo(server, credentials);
        }
    }
}
