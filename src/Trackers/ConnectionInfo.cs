/*
 * Holds the host, port, IP address and external URL of a connection. Every field has a default and
 * can be set later.
 */
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.Trackers
{
    public class ConnectionInfo : IConnectionInfo
    {

        public ConnectionInfo()
        {
            Host = string.Empty;
            // The parameterless form starts with port -1 and empty strings rather than nulls.
            Port = -1;
            IpAddress = string.Empty;
            ExternalUrl = string.Empty;
        }

        public ConnectionInfo(string host, int port, string ipAddress)
        {
            Host = host;
            Port = port;
            IpAddress = ipAddress;
            // ExternalUrl is not a constructor argument, so it starts empty here and is set
            // through its property.
            ExternalUrl = string.Empty;
        }
        public string Host
        {
            get;
            set;
        }

        public int Port
        {
            get;
            set;
        }

        public string IpAddress
        {
            get;
            set;
        }

        public string ExternalUrl
        {
            get;
            set;
        }
    }
}
