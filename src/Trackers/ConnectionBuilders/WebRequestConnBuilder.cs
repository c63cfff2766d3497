/*
 * Treats the intercepted instance as the request URI and reports its host, port and URL as an
 * external connection. Both steps act only when ThisObject is a Uri. Otherwise BuildServer records
 * UnknownHost with DEFAULT_PORT and BuildUri sets nothing.
 */
using System;
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class WebRequestConnBuilder : ConnectionInfoBuilder
    {
        public WebRequestConnBuilder(IJointPointSignature signature) : base(signature)
        {
            this.IsExternal = true;
        }

        public override void BuildServer()
        {
            try
            {
                string host = "UnknownHost";
                int port = TrackerConstants.DEFAULT_PORT;
                if (this.Signature.ThisObject is Uri)
                {
                    Uri uri = this.Signature.ThisObject as Uri;
                    // A relative Uri makes Host throw; the catch logs it and no connection info is
                    // recorded.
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
                // The type test also rules out a null ThisObject, since "is" yields false for
                // null.
                if (this.Signature.ThisObject is Uri)
                {
                    Uri uri = this.Signature.ThisObject as Uri;
                    this.SetExternalUrl(uri);
                }
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at BuildUri in WebRequestConnBuilder : {0}", ex.Message);
            }
        }
    }
}
