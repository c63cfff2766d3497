/*
 * Handles replies from the local service as JSON strings. Connection and send replies both go
 * through ParseResponseCode, which reads result and response-code at the top level rather than
 * under a data map. It returns a new ResponseCode carrying the result flag and raises
 * ConfigUpdated when custom_config_info is present. UpdateConfiguration parses a JSON string and
 * returns its custom_config_info table, or null.
 */
using System;
using System.Collections;

using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Protocol;

using JSONAdaptor;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Communication.Response
{
    public class IPCResponseManager : ResponseManager
    {
        IIPCProtocol ipcProtocol;
        public IPCResponseManager (ICommunicationProtocol protocol) : base (protocol)
        {           
            ipcProtocol = protocol as IIPCProtocol;
        }
        public override event EventHandler<ConfigUpdateEventArgs> ConfigUpdated;

        public override IResponseCode ConnectionResponse(Object response)
        {
            return ParseResponseCode(response);
        }

        public override IResponseCode SendResponse(Object response)
        {
            return ParseResponseCode(response);
        }

        public override Hashtable UpdateConfiguration(string response)
        {
            try
            {
                object res = JSONFormatter.Instance.ToObject(response);
                Hashtable resToCheck = res as Hashtable;
                if (resToCheck != null)
                {
                    Hashtable updateConfig = null;
                    if (resToCheck.ContainsKey("custom_config_info"))
                    {
                        AgentLogger.Instance.Log.Debug("Configuration has been modified.");
                        updateConfig = resToCheck["custom_config_info"] as Hashtable;
                    }
                    // Returns null when the key is missing or its value is not a table; a parse
                    // failure is logged and also returns null.
                    return updateConfig;
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception while updating configuration in response manager {0}, st: {1}", e.Message, e.StackTrace);

            }
            return null;
        }


        private IResponseCode ParseResponseCode(object response)
        {
            if (response == null)
            {
                AgentLogger.Instance.Log.CriticalError("responseObj is null.");
                return GetResponseCode(ResponseCodeType.NotConnected);
            }

            IResponseCode responseFinal = GetResponseCode(ResponseCodeType.Normal);
            // The cast sits outside the try, so a non-string response throws to the caller instead
            // of falling back to Normal.
            object parsedResponse = JSONFormatter.Instance.ToObject ((string)response);

            AgentLogger.Instance.Log.InfoFormat("response in parse {0}", response.ToString());

            // JSON that is not an object leaves resDict null; the first lookup then throws inside
            // the try, and Normal is returned.
            Hashtable resDict = parsedResponse as Hashtable;
            try
            {
                // A missing key reads as null, which converts to false here and to 0 for the code
                // below.
                bool result = Convert.ToBoolean(resDict[HttpResponseConstants.Result]);
                

                IResponseCode code = GetResponseCode(Convert.ToInt32(resDict[HttpResponseConstants.ResponseCode]));
                if (code != null)
                {
                    // A new instance is built so that Result can carry the reply's flag; for
                    // {"result":true,"response-code":911} it holds the code, message and type that
                    // GetResponseCode gives for 911, with Result true.
                    responseFinal = new ResponseCode(code.Code, code.Message, code.CodeType, result);
                    AgentLogger.Instance.Log.DebugFormat("resCode: {0}, {1}", responseFinal.Result.ToString(), responseFinal.CodeType.ToString());
                }

                if (resDict.ContainsKey("custom_config_info"))
                {
                    if (ConfigUpdated is object)
                    {
                        ConfigUpdated.Invoke(this, new ConfigUpdateEventArgs(resDict["custom_config_info"] as Hashtable));
                    }
                }
                return responseFinal;
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception while parse response from service. {0}", e.Message);
                AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace.ToString());
            }

            return responseFinal;

        }

    }
}
