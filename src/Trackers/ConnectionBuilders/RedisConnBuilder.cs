/*
 * Reports the host and port of a Redis client call and labels it REDIS or AZURE_REDIS. BuildServer
 * inspects the intercepted instance by its type name and reads public Host and Port properties
 * through reflection. It falls back to UnknownHost and DEFAULT_PORT when those values are absent.
 * BuildComponent reads the host back from ConnectionInfo, so it can choose the Azure label only
 * once a host has been recorded.
 */
using System;
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;
using System.Reflection;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class RedisConnBuilder : ConnectionInfoBuilder
    {
        public RedisConnBuilder(IJointPointSignature signature) : base(signature)
        {
            this.IsExternal = true;
        }

        public override void BuildServer()
        {
            try
            {
                object host = null;
                object port = null;
                string hostName = "UnknownHost";
                int portNo = TrackerConstants.DEFAULT_PORT;
                object thisObj = this.Signature.ThisObject;
                // The full type name is lowercased and searched as a substring; a null ThisObject
                // throws here and is only logged, so no connection info is set.
                if (thisObj.GetType().FullName.ToLower().Contains("servicestack.redis.redisclient"))
                {
                    PropertyInfo piHost = thisObj.GetType().GetProperty("Host", BindingFlags.Instance|BindingFlags.Public);
                    if (piHost != null)
                        host = piHost.GetValue(thisObj, null);
                    PropertyInfo piPort = thisObj.GetType().GetProperty("Port", BindingFlags.Instance|BindingFlags.Public);
                    if (piPort != null)
                        port = piPort.GetValue(thisObj, null);
                }
                else if (thisObj.GetType().FullName.ToLower().Contains("stackexchange.redis.connectionmultiplexer"))
                {
                    FieldInfo fi = thisObj.GetType().GetField("servers", BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public);
                    if (fi != null)
                    {
                        object obj = fi.GetValue(thisObj);
                    }
                }
                if (host != null)
                    hostName = host.ToString();
                // Convert.ToInt32 accepts any convertible port value, such as an int or the string
                // "6379"; anything else throws into the catch.
                if (port != null)
                    portNo = Convert.ToInt32(port);
                SetConnectionInfo(hostName, portNo);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at BuildServer in RedisConnBuilder : {0}", ex.Message);
            }
        }
        public override void BuildComponent()
        {
            if (this.ConnectionInfo != null && !string.IsNullOrEmpty(this.ConnectionInfo.Host) && this.ConnectionInfo.Host.EndsWith(".redis.cache.windows.net"))
            {
                this.ComponentName = "AZURE_REDIS";
            }
            else
                this.ComponentName = "REDIS";
        }
    }
}
