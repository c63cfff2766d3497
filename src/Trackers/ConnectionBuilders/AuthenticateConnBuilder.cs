using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Generic;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class AuthenticateConnBuilder : ConnectionInfoBuilder
    {
        #region Member Variables
        /// <summary>
        /// Five hosts map to four component names, so two hosts share one value. BuildComponent
        /// lower-cases the host before lookup, so every key must be lower case to be found.
        /// </summary>
        private Dictionary<string, string> dictComponents = new Dictionary<string, string>();
        #endregion Member Variables
        public AuthenticateConnBuilder(IJointPointSignature signature) : base(signature)
        {
            // Dictionary.Add throws on a repeated key, so a duplicate entry here would make the
            // constructor fail.
            this.InitializeComponents();
            // Set after the base constructor runs, which leaves IsExternal at its default of
            // false.
            this.IsExternal = true;
        }

        private void InitializeComponents()
        {
            dictComponents.Add("www.google.com", "GOOGLE_AUTHENTICATION");
            dictComponents.Add("www.facebook.com", "FACEBOOK_AUTHENTICATION");
            dictComponents.Add("www.twitter.com", "TWITTER_AUTHENTICATION");
            dictComponents.Add("www.microsoft.com", "LIVE_AUTHENTICATION");
            dictComponents.Add("www.live.com", "LIVE_AUTHENTICATION");
        }

        public override void BuildServer()
        {
            #region Try
            try
            {
                int port = TrackerConstants.DEFAULT_PORT;
                string hostName = this.GetHost();
                this.SetConnectionInfo(hostName, port);
            }
            #endregion Try

            #region Catch
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at BuildServer in {0} : {1}", "AuthenticateConnBuilder", ex.Message);
            }
            #endregion Catch
        }

        public override void BuildComponent()
        {
            string host = this.GetHost();
            string componentName;
            dictComponents.TryGetValue(host.ToLower(), out componentName);//returns matching component name, if Component not found it returns POCO
            this.ComponentName = !string.IsNullOrEmpty(componentName) ? componentName : "POCO";
        }

        private string GetHost()
        {
            string hostName = "UnknownHost";
            try
            {
                object argObj = null;
                // An argument entry is read only while IsAlive is true; otherwise it counts as
                // absent and the host stays 'UnknownHost'.
                if (this.Signature.MethodArgs.Count > 0)
                {
                    if (this.Signature.MethodArgs[0].IsAlive) argObj = this.Signature.MethodArgs[0].Target;
                }
                if (argObj != null)
                {
                    // Only a string array is used, and only its first element is taken; arguments
                    // of any other type are ignored.
                    if (argObj is string[])//For Google
                    {
                        string[] argArr = argObj as string[];
                        if (argArr.Length > 0) hostName = argArr[0];
                    }
                }
                // This check runs second, so a string target overwrites any host taken from the
                // arguments.
                if (this.Signature.ThisObject is string)//For Twitter and Facebook
                {
                    hostName = this.Signature.ThisObject.ToString();
                }
                // The placeholder is kept as it is, so no lookup is made for it.
                hostName = hostName.ToLower().StartsWith("www.") || hostName == "UnknownHost" ? hostName : "www." + hostName + ".com";
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at GetHost in {0} : {1}", "AuthenticateConnBuilder", ex.Message);
            }

            return hostName;
        }
    }
}
