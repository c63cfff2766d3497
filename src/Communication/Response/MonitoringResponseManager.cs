/*
 * Turns a monitoring server reply into one of the shared response codes. Connection and send
 * replies go through the same path, ProcessResponse. A null reply, or one that is not a Hashtable,
 * becomes NotConnected. Otherwise the numeric "response-code" entry is looked up in the base
 * class's static table, and the result falls back to Normal when the entry is missing, unknown or
 * unreadable.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Protocol;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections;

namespace DotNetAgent.Communication.Response
{
    public class MonitoringResponseManager : ResponseManager
    {
        /// <summary>
        /// Overrides the abstract event in ResponseManager; OnConfigUpdated is its protected
        /// raiser.
        /// </summary>
        public override event EventHandler<ConfigUpdateEventArgs>? ConfigUpdated;

        public MonitoringResponseManager(IMonitoringServiceCommunicationProtocol protocol) : base(protocol)
        {
        }

        protected virtual void OnConfigUpdated(ConfigUpdateEventArgs e)
        {
            ConfigUpdated?.Invoke(this, e);
        }

        /// <summary>
        /// Connection replies and send replies are handled the same way, so the two methods always
        /// agree.
        /// </summary>
        public override IResponseCode ConnectionResponse(object responseObj)
        {
            return ProcessResponse(responseObj);
        }

        public override IResponseCode SendResponse(object responseObj)
        {
            return ProcessResponse(responseObj);
        }

        public override Hashtable? UpdateConfiguration(string response)
        {
            return null;
        }

        /// <summary>
        /// Returns a non-null code for every input. Each failure path picks NotConnected or Normal
        /// instead of throwing.
        /// </summary>
        private IResponseCode ProcessResponse(object responseObj)
        {
            if (responseObj == null)
            {
                AgentLogger.Instance.Log.CriticalError("responseObj is null in Process response.");
                return GetResponseCode(ResponseCodeType.NotConnected);
            }

            var responseHashTable = responseObj as Hashtable;
            if (responseHashTable == null)
            {
                AgentLogger.Instance.Log.CriticalError("responseObj is not in the expected format.");
                return GetResponseCode(ResponseCodeType.NotConnected);
            }

            // This is the default, so a Hashtable that has no "response-code" key is treated as a
            // normal reply.
            var responseCode = GetResponseCode(ResponseCodeType.Normal);
            // Convert.ToInt32 throws on a value it cannot convert, such as the text "abc". The
            // exception is caught here, and the Normal default set above is returned. A null value
            // converts to 0 and is then looked up like any other code.
            try
            {
                if (responseHashTable.ContainsKey("response-code"))
                {
                    // The numeric code is matched against the shared table by its Code value, so a
                    // server code of 920 maps to ConfigUpdated; a code not in the table keeps Normal.
                    responseCode = GetResponseCode(Convert.ToInt32(responseHashTable["response-code"])) ?? responseCode;
                    AgentLogger.Instance.Log.DebugFormat("Response code type {0}, Response code {1}, Response Message {2}", responseCode.CodeType.ToString(), responseCode.Code.ToString(), responseCode.Message);
                }
            }
            catch (Exception e)
            {
                // Parse failures are logged only at debug level, and the caller still receives
                // Normal.
                AgentLogger.Instance.Log.DebugFormat("Exception while parsing response code : {0}", e.Message);
                AgentLogger.Instance.Log.DebugFormat("st : {0}", e.StackTrace.ToString());
            }

            return responseCode;
        }
    }
}
