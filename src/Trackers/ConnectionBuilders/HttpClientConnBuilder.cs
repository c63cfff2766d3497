/*
 * Reads the host and port of an outgoing HttpClient call from the HttpRequestMessage passed as its
 * first argument, and marks the call as external. BuildUri records that request URI as the
 * external URL. BuildServer parses the ExternalUrl already on ConnectionInfo when there is one,
 * and otherwise reads the request again.
 */
using System;
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;
using System.Net.Http;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class HttpClientConnBuilder : ConnectionInfoBuilder
    {
        public HttpClientConnBuilder(IJointPointSignature signature) : base(signature)
        {
            this.IsExternal = true;
        }

        public override void BuildServer()
        {
            try
            {
                string host = "UnknownHost";
                int port = TrackerConstants.DEFAULT_PORT;
                // An unparsable ExternalUrl makes the Uri constructor throw, and a relative
                // RequestUri makes Host throw; both land in the catch, so SetConnectionInfo is
                // skipped.
                Uri uri = string.IsNullOrEmpty(this.ConnectionInfo.ExternalUrl) ? this.GetExternalUri() : new Uri(this.ConnectionInfo.ExternalUrl);
                if (uri != null)
                {
                    host = uri.Host;
                    port = uri.Port;
                }
                this.SetConnectionInfo(host, port);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at BuildServer in WebRequestConnBuilder : {0}", ex.Message);
            }
        }

        public override void BuildUri()
        {
            try
            {
                Uri uri = GetExternalUri();
                this.SetExternalUrl(uri);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at BuildUri in WebRequestConnBuilder : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Returns null when there are no arguments, when the first argument is no longer alive, or
        /// when it is not an HttpRequestMessage.
        /// </summary>
        private Uri GetExternalUri()
        {
            Uri uri = null;
            try
            {
                HttpRequestMessage reqMsg = null;
                if (this.Signature.MethodArgs != null && this.Signature.MethodArgs.Count > 0)
                {
                    if (this.Signature.MethodArgs[0].IsAlive)
                    {
                        reqMsg = this.Signature.MethodArgs[0].Target as HttpRequestMessage;
                        if (reqMsg != null)
                        {
                            uri = reqMsg.RequestUri;
                        }
                    }
                }
            }
            catch { }
            return uri;
        }
    }
}
