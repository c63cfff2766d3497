/*
 * Finds the target URI of a WebClient call among its method arguments and reports its host, port
 * and URL as an external connection. ConstructUri scans the arguments and caches the first Uri it
 * finds in a field. BuildServer and BuildUri therefore share the same result, whichever of them
 * runs first.
 */
using System;
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class WebClientConnBuilder : ConnectionInfoBuilder
    {
        /// <summary>
        /// Cache filled by ConstructUri; while it stays null, each call rescans the arguments.
        /// </summary>
        private Uri uri;
        public WebClientConnBuilder(IJointPointSignature signature) : base(signature)
        {
            this.IsExternal = true;
        }

        public override void BuildServer()
        {
            try
            {
                string host = "UnknownHost";
                int port = TrackerConstants.DEFAULT_PORT;
                ConstructUri();
                // With no Uri argument, the defaults UnknownHost and DEFAULT_PORT are still
                // recorded.
                if (this.uri != null)
                {
                    host = this.uri.Host;
                    port = this.uri.Port;
                }
                this.SetConnectionInfo(host, port);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at BuildServer in WebClientConnBuilder : {0}", ex.Message);
            }
        }

        public override void BuildUri()
        {
            try
            {
                this.ConstructUri();
                // When no argument was a Uri, null is passed on to SetExternalUrl.
                this.SetExternalUrl(uri);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at BuildUri in WebClientConnBuilder : {0}", ex.Message);
            }
        }

        private void ConstructUri()
        {
            try
            {
                if (uri != null) return;
                // Arguments whose target has been collected are skipped; a null MethodArgs throws
                // and is logged, which leaves uri null.
                for (int i = 0; i < this.Signature.MethodArgs.Count; i++)
                {
                    object obj = null;
                    if (this.Signature.MethodArgs[i].IsAlive)
                        obj = this.Signature.MethodArgs[i].Target;

                    if (obj != null)
                    {
                        if (obj is Uri)
                        {
                            uri = obj as Uri;
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at ConstructUri in WebClientConnBuilder : {0}", ex.Message);
            }
        }
    }
}
