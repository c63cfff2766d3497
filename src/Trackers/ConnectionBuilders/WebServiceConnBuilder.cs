/*
 * Identifies the endpoint of a web service call and classifies it as WCF, ASMX or POCO from the
 * endpoint path. ConstructUri calls a GetServiceChannel method on the intercepted instance through
 * reflection and caches the channel's Via address when it is a Uri. BuildServer, BuildUri and
 * BuildComponent each call ConstructUri first, so they agree on one address. Without an address,
 * BuildServer falls back to UnknownHost and DEFAULT_PORT, and BuildComponent falls back to POCO.
 */
using System;
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;
using System.Reflection;
using System.IO;

#pragma warning disable 0618

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class WebServiceConnBuilder : ConnectionInfoBuilder
    {
        /// <summary>
        /// Cached endpoint; the early return tests only for non-null, so a lookup that finds
        /// nothing is repeated by every later build step.
        /// </summary>
        private Uri uri;
        public WebServiceConnBuilder(IJointPointSignature signature) : base(signature)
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
                if (uri != null)
                {
                    host = this.uri.Host;
                    port = this.uri.Port;
                }
                this.SetConnectionInfo(host, port);
            }
            catch(Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at BuildServer in WebServiceConnBuilder : {0}", ex.Message);
            }
        }

        public override void BuildUri()
        {
            try
            {
                ConstructUri();
                this.SetExternalUrl(uri);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at BuildUri in WebClientConnBuilder : {0}", ex.Message);
            }
        }

        public override void BuildComponent()
        {
            // Stays POCO when no address was found, including when ConstructUri logged its own
            // exception.
            string componentName = "POCO";
            try
            {
                ConstructUri();
                if (uri != null)
                {
                    // The path alone is searched, so a segment after the service file (".svc/op")
                    // still counts and the query string does not.
                    string path = uri.AbsolutePath.ToLower() + "/";
                    if (path.Contains(".svc/"))
                        componentName = "WCF";
                    else if (path.Contains(".asmx/"))
                        componentName = "ASMX";
                }
                this.ComponentName = componentName;
            }
            catch (Exception ex)
            {
                // A relative Uri makes AbsolutePath throw; the catch then leaves ComponentName
                // untouched.
                AgentLogger.Instance.Log.ErrorFormat("ex : {0}, st : {1}", ex.Message, ex.StackTrace);
            }
        }

        private void ConstructUri()
        {
            if (uri != null) return;
            try
            {
                object via = null;
                
                // The lookup includes non-public methods. GetMethod throws if several overloads
                // share the name, and Invoke with null arguments throws for a method that takes
                // parameters; either exception is caught and logged below.
                MethodInfo miGetServiceChannel = this.Signature.ThisObject.GetType().GetMethod("GetServiceChannel", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (miGetServiceChannel != null)
                {
                    object rtObj = miGetServiceChannel.Invoke(this.Signature.ThisObject, null);
                    if (rtObj != null)
                    {
                        // Via is read as a property of whatever the call returned; a non-Uri value
                        // is ignored and uri stays null.
                        if (rtObj.GetType().GetProperty("Via", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) != null)
                            via = rtObj.GetType().GetProperty("Via", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(rtObj, null);
                        if (via != null)
                        {
                            if (via is Uri)
                            {
                                uri = via as Uri;
                            }
                        }
                    }
                }
                if (uri == null)
                {
                    object thisObj = this.Signature.ThisObject;
                    if (thisObj != null)
                    {
                        PropertyInfo piHttpContext = thisObj.GetType().GetProperty("Application");
                        if (piHttpContext != null)
                        {
                            object httpContext = piHttpContext.GetGetMethod().Invoke(thisObj, null);
                            if (httpContext != null)
                            {

                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at ConstructUri in WebServiceConnBuilder : {0}", ex.Message);
            }
        }
    }
}
