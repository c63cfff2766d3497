using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.Components;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Net;
using System.Net.Sockets;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class ConnectionInfoBuilder : IConnectionInfoBuilder
    {
        #region Properties
        public string ComponentName { get; protected set; }

        /// <summary>
        /// Created once in the constructor and never replaced, so every Set call writes into the
        /// same object.
        /// </summary>
        public IConnectionInfo ConnectionInfo { get; private set; }

        protected IJointPointSignature Signature { get; private set; }
        #endregion Properties

        #region Constructor
        public ConnectionInfoBuilder(IJointPointSignature signature)
        {
            this.Signature = signature;
            // Kept until BuildComponent runs, so callers that skip that call see 'POCO'.
            this.ComponentName = "POCO";
            this.ConnectionInfo = new ConnectionInfo();
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// False unless a derived class sets it.
        /// </summary>
        public bool IsExternal { get; protected set; }

        public virtual void BuildServer()
        {
            //We do not need for now
        }

        public virtual void BuildUri()
        {
            //We do not need for now
        }

        public virtual void BuildComponent()
        {
            this.ComponentName = Signature.ComponentName;
        }

        /// <summary>
        /// A null or empty name leaves ConnectionInfo untouched, including its port.
        /// </summary>
        protected void SetConnectionInfo(string hostNameOrIp, int port)
        {
            if (!string.IsNullOrEmpty(hostNameOrIp))
            {
                string domainName = this.GetHostName(hostNameOrIp);
                // Both lookups get the original input. An IP input therefore yields its short
                // reverse-lookup name as Host and the IP itself as IpAddress.
                string ipAddress = this.GetIpAddress(hostNameOrIp);
                if (this.ConnectionInfo != null)
                {
                    this.ConnectionInfo.Host = domainName;
                    this.ConnectionInfo.IpAddress = ipAddress;
                    this.ConnectionInfo.Port = port;
                }
            }
        }

        /// <summary>
        /// Set external URL, only path without querystring
        /// Ex: https://www.google.com/accounts/ServiceLogin(maskes the querystring)
        /// </summary>
        /// <param name="uri"></param>
        protected void SetExternalUrl(Uri uri)
        {
            try
            {
                if (this.ConnectionInfo != null && uri != null)
                    this.ConnectionInfo.ExternalUrl = uri.GetLeftPart(UriPartial.Path);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at SetExternalUrl in {0} : {1}", "ConnectionInfoBuilder", ex.Message);
            }
        }

        private string GetHostName(string hostNameOrIp)
        {
            try
            {
                IPAddress ipAddress1;
                // Only IP literals get a reverse lookup; a name is returned unchanged.
                if (IPAddress.TryParse(hostNameOrIp, out ipAddress1))
                {
                    // Waits on the async lookup and blocks the caller. Any failure is caught
                    // below, and the IP is returned as given.
                    var hostEntry = System.Net.Dns.GetHostEntryAsync(hostNameOrIp).Result;
                    hostNameOrIp = hostEntry.HostName.Split('.')[0];
                }
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at GetHostName in {0} : {1}", "ConnectionInfoBuilder", ex.Message);
            }

            return hostNameOrIp;
        }

        private string GetIpAddress(string hostNameOrIp)
        {
            string ipAdress = string.Empty;
            // The 'UnknownHost' value skips DNS entirely. The input must be non-null;
            // SetConnectionInfo checks this before calling.
            if (hostNameOrIp.Equals("UnknownHost"))
                return "0.0.0.0";

            if (!string.IsNullOrEmpty(hostNameOrIp))
            {
                try
                {
                    IPAddress ipAddress;
                    if (!IPAddress.TryParse(hostNameOrIp, out ipAddress))
                    {
                        IPAddress[] arrIpAddress = System.Net.Dns.GetHostAddresses(hostNameOrIp);
                        foreach (var address in arrIpAddress)
                        {
                            if (address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ipAdress = address.ToString();
                                break;
                            }
                        }
                    }
                    else
                    {
                        // An IP literal, IPv4 or IPv6, is returned as given with no lookup.
                        ipAdress = hostNameOrIp;
                    }
                }
                catch (Exception ex)
                {
                    AgentLogger.Instance.Log.ErrorFormat("Exception at GetIpAddress in {0} : {1}", "ConnectionInfoBuilder", ex.Message);
                }
            }
            // Covers both lookup failures and results with no IPv4 address.
            return string.IsNullOrEmpty(ipAdress) ? "0.0.0.0" : ipAdress;
        }
        #endregion Methods
    }
}
