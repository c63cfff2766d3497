/*
 * Interprets parsed JSON replies (Hashtables) from the HTTP collector and returns response codes.
 * ConnectionResponse reads the data map only when the top-level result is true, while SendResponse
 * always reads it; both pass the map to ProcessResponseCode. ProcessResponseCode updates the
 * instance info shared through the protocol (managed flag, monitor status), persists it, merges
 * config maps and raises ConfigUpdated, UpdateAvailable or UpdateCancelled. The Check methods turn
 * exceptions thrown by HttpSendData.SendData into response codes.
 */
using System;
using System.Collections;

using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.Config;

using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Communication.Response
{
    public class HttpResponseManager : ResponseManager, IExceptionResponseManager
    {
        /// <summary>
        /// Set with an as cast, so it is null when the protocol does not implement
        /// IHttpCommunicationProtocol; each use sits inside a try that logs the resulting
        /// exception.
        /// </summary>
        IHttpCommunicationProtocol httpProtocol;
        public HttpResponseManager(ICommunicationProtocol protocol) : base(protocol)
        {
            httpProtocol = protocol as IHttpCommunicationProtocol;
        }
        public override event EventHandler UpdateCancelled;
        public override event EventHandler<UpdateEventArgs> UpdateAvailable;
        public override event EventHandler<ConfigUpdateEventArgs> ConfigUpdated;
        /// <summary>
        /// A null reply gives NotConnected. A non-Hashtable reply or an empty table gives Normal.
        /// Otherwise the code from data, when present, overrides Normal.
        /// </summary>
        public override IResponseCode ConnectionResponse(Object responseObj)
        {
            if (responseObj == null)
            {
                AgentLogger.Instance.Log.CriticalError("responseObj is null.");
                return GetResponseCode(ResponseCodeType.NotConnected);
            }
             
            bool result = false;
            IResponseCode resCode = GetResponseCode(ResponseCodeType.Normal);

            if (responseObj is Hashtable responseToCheck)
            {
                // An empty table yields Normal here, whereas SendResponse returns Empty for the
                // same input.
                if (responseToCheck.Count <= 0)
                {
                    return resCode;
                }

                try
                {
                    if (responseToCheck.ContainsKey(HttpResponseConstants.Result))
                    {
                        // A value Convert.ToBoolean cannot handle throws; resCode becomes
                        // Exception and result stays false, so the data map is skipped.
                        result = Convert.ToBoolean(responseToCheck[HttpResponseConstants.Result]);
                    }
                }
                catch (Exception e)
                {
                    AgentLogger.Instance.Log.ErrorFormat("Exception while parsing result : {0} ", e.Message);
                    AgentLogger.Instance.Log.ErrorFormat("st : {0} ", e.StackTrace.ToString());
                    resCode = GetResponseCode(ResponseCodeType.Exception);
                }

                if (result)
                {
                    // A missing or non-table data entry becomes an empty table, so the steps below
                    // find no keys and change nothing.
                    var data = responseToCheck[HttpResponseConstants.Data] as Hashtable ?? new Hashtable();

                    IResponseCode code = ProcessResponseCode(data);
                    // When the data carries no response code, ProcessResponseCode returns null and
                    // Normal (or Exception) is kept.
                    if (code != null)
                        resCode = code;

                    result = ProcessInstanceInfo(data);

                    result = ProcessCollectorInfo(data);
                }
            }
            else
            {
                AgentLogger.Instance.Log.WarnFormat("No data in response {0}", responseObj.ToString());
            }
            return resCode;
        }

        /// <summary>
        /// Reads instance-info, stores its instance id, marks the instance managed and saves. It
        /// returns true only when all of this succeeds; a missing section returns false and changes
        /// nothing.
        /// </summary>
        private bool ProcessInstanceInfo(Hashtable dataDict)
        {
            bool result = false;
            var instanceInfo = dataDict[HttpResponseConstants.InstanceInfo] as Hashtable;
            if (instanceInfo != null)
            {
                try
                {
                    // The cast throws if the id is not a string; the catch then reports false.
                    httpProtocol.AgentInstanceInfo.InstanceId = (string)instanceInfo[HttpResponseConstants.InstanceId];
                    httpProtocol.AgentInstanceInfo.IsInstanceManaged = true;
                    httpProtocol.AgentInstanceInfo.SaveAgentInfo();
                    result = true;
                    AgentLogger.Instance.Log.Info("Instance info successfully created.");
                }
                catch (Exception e)
                {
                    result = false;
                    AgentLogger.Instance.Log.ErrorFormat("Exception when reading instance info. {0}", e.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Clones the configured collector info and stores the clone on the protocol, so the config
        /// object itself keeps its old host and port.
        /// </summary>
        private bool ProcessCollectorInfo(Hashtable dataDict)
        {
            bool result = false;
            var receivedCollectorInfo = dataDict[HttpResponseConstants.CollectorInfo] as Hashtable;
            if (receivedCollectorInfo != null)
            {
                try
                {
                    var collectorInfo = httpProtocol.ConfigManager.GetCurrentConfig<IAgentConfig>().CollectorInfo;
                    //Creating copy to not change in config
                    var receivedInfo = collectorInfo.Clone() as CollectorInfo;
                    // Convert.ToString(null) gives "" and Convert.ToInt32(null) gives 0, so a
                    // section without host or port still succeeds with ApmHost "" and ApmPort 0.
                    receivedInfo.ApmHost = Convert.ToString(receivedCollectorInfo[HttpResponseConstants.Host]);
                    receivedInfo.ApmPort = Convert.ToInt32(receivedCollectorInfo[HttpResponseConstants.Port]);
                    httpProtocol.CollectorInfo = receivedInfo;
                    AgentLogger.Instance.Log.Info("CollectorInfo created.");
                    result = true;
                }
                catch (Exception e)
                {
                    result = false;
                    AgentLogger.Instance.Log.ErrorFormat("Exception while processing collector info {0}", e.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Null gives NotConnected and an empty table gives Empty. A reply whose data map is
        /// missing or has no response-code gives Empty, yet is still passed on so that config and
        /// update keys are acted on. A non-Hashtable reply gives Normal.
        /// </summary>
        public override IResponseCode SendResponse(object responseObj)
        {
            if (responseObj == null)
            {
                AgentLogger.Instance.Log.CriticalError("responseObj is null in SendResponse.");
                return GetResponseCode(ResponseCodeType.NotConnected);
            }

            IResponseCode resCode = GetResponseCode(ResponseCodeType.Normal);


            if (responseObj is Hashtable resToCheck)
            {
                if (resToCheck.Count == 0)
                {
                    return GetResponseCode(ResponseCodeType.Empty);
                }
            }


            try
            {
                if (responseObj is Hashtable responseToCheck)
                {
                    object dataDict = null;
                    if (responseToCheck.ContainsKey(HttpResponseConstants.Data))
                    {
                        dataDict = responseToCheck[HttpResponseConstants.Data];
                    }

                    Hashtable dataObject = dataDict as Hashtable;
                    // For example, {"data":{}} yields Empty, because ProcessResponseCode finds no
                    // code and returns null.
                    if (dataObject == null || !dataObject.ContainsKey(HttpResponseConstants.ResponseCode))
                    {
                        resCode = GetResponseCode(ResponseCodeType.Empty);
                    }

                    IResponseCode code = ProcessResponseCode(dataObject);
                    if (code != null)
                        resCode = code;
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception while parsing response, {0}", e.Message);
                AgentLogger.Instance.Log.ErrorFormat("ST:, {0}", e.StackTrace.ToString());
            }
            return resCode;
        }

        /// <summary>
        /// Returns null when there is no response-code key. If anything throws, the exception is
        /// logged and the steps after it, including the events, are skipped.
        /// </summary>
        private IResponseCode ProcessResponseCode(Hashtable dataDict)
        {
            IResponseCode responseCode = null;
            try
            {
                AgentLogger.Instance.Log.DebugFormat("data dict : {0}", dataDict != null ? dataDict.Count : -1);
                if (dataDict == null)
                    dataDict = new Hashtable();

                if (dataDict.ContainsKey(HttpResponseConstants.ResponseCode))
                {
                    // A value that Convert.ToInt32 cannot convert throws here, which skips all the
                    // config and update handling below.
                    responseCode = GetResponseCode(Convert.ToInt32(dataDict[HttpResponseConstants.ResponseCode]));
                    if (responseCode != null)
                    {
                        // Unmanage, delete and invalid codes take effect only when the instance is
                        // currently managed. Each records the code, clears the flag and saves
                        // once.
                        if (responseCode.CodeType == ResponseCodeType.UnManageAgent)
                        {
                            if (httpProtocol.AgentInstanceInfo.IsInstanceManaged)
                            {
                                httpProtocol.AgentInstanceInfo.MonitorStatus = responseCode.Code;
                                httpProtocol.AgentInstanceInfo.IsInstanceManaged = false;
                                httpProtocol.AgentInstanceInfo.SaveAgentInfo();
                            }
                        }
                        else if (responseCode.CodeType == ResponseCodeType.AgentDelete || responseCode.CodeType == ResponseCodeType.AgentInvalid)
                        {
                            if (httpProtocol.AgentInstanceInfo.IsInstanceManaged)
                            {
                                httpProtocol.AgentInstanceInfo.MonitorStatus = responseCode.Code;
                                httpProtocol.AgentInstanceInfo.IsInstanceManaged = false;
                                httpProtocol.AgentInstanceInfo.SaveAgentInfo();
                            }
                        }
                        else if (responseCode.CodeType == ResponseCodeType.ManageAgent)
                        {
                            // Manage acts only on an unmanaged instance, so repeated manage
                            // replies do not rewrite the saved info.
                            if (!httpProtocol.AgentInstanceInfo.IsInstanceManaged)
                            {
                                httpProtocol.AgentInstanceInfo.MonitorStatus = responseCode.Code;
                                httpProtocol.AgentInstanceInfo.IsInstanceManaged = true;
                                httpProtocol.AgentInstanceInfo.SaveAgentInfo();
                            }
                        }
                        else if (httpProtocol.AgentInstanceInfo.MonitorStatus != responseCode.Code)
                        {
                            httpProtocol.AgentInstanceInfo.MonitorStatus = responseCode.Code;
                            httpProtocol.AgentInstanceInfo.SaveAgentInfo();
                        }
                    }
                    AgentLogger.Instance.Log.DebugFormat("Response code type {0}, Response code {1}, Response Message {2}", responseCode?.CodeType.ToString(), responseCode?.Code.ToString(), responseCode?.Message);
                }

                // Parse for "custom_config_info"
                Hashtable updateConfig = null;
                long modifiedTime = 0;
                // The custom_config_info table is used itself, not a copy, so the keys merged
                // below also end up in that table.
                if (dataDict.ContainsKey("custom_config_info"))
                {
                    // If the value is not a table, updateConfig stays null and agent_specific_info
                    // alone builds the map.
                    updateConfig = dataDict["custom_config_info"] as Hashtable;
                    if (updateConfig != null)
                        modifiedTime = updateConfig["last.modified.time"] != null ? Convert.ToInt64(updateConfig["last.modified.time"]) : 0;

                    AgentLogger.Instance.Log.DebugFormat("Collecting configuration from custom_config_info map.");
                }

                // Parse for "agent_specific_info"
                if (dataDict.ContainsKey("agent_specific_info"))
                {
                    var agentInfo = dataDict["agent_specific_info"] as Hashtable;
                    updateConfig = updateConfig ?? new Hashtable();
                    // A non-table agent_specific_info throws at Keys; the outer catch logs it, and
                    // no events are raised.
                    foreach (var key in agentInfo.Keys)
                    {
                        // Agent-specific keys override custom ones: {"a":1,"b":2} merged with
                        // {"b":3} gives {"a":1,"b":3}.
                        updateConfig[key] = agentInfo[key];

                    }
                    AgentLogger.Instance.Log.DebugFormat("Collecting configuration from agent_specific_info map.");
                }

                // Trigger Event ConfigUpdated with "custom_config_info" data map
                if (updateConfig != null)
                {
                    // Raised only when there are subscribers; otherwise the merged map is
                    // discarded.
                    if (ConfigUpdated is object)
                    {
                        AgentLogger.Instance.Log.DebugFormat("Updating configuration from agent_specific_info map.");

                        ConfigUpdated.Invoke(this, new ConfigUpdateEventArgs(updateConfig));
                    }
                }

                // Agent Update Check
                if (dataDict.ContainsKey("agent_update_available") || dataDict.ContainsKey("enable_iis_agent"))
                {
                    AgentLogger.Instance.Log.Info(".NET Agent Update is available ");
                    AgentLogger.Instance.Log.Info(JSONAdaptor.JSONFormatter.Instance.ToJSON(dataDict));
                    if (UpdateAvailable is object)
                    {
                        UpdateAvailable.Invoke(this, new UpdateEventArgs(dataDict));
                    }
                }
                else if (dataDict.ContainsKey("agent_update_cancelled"))
                {
                    AgentLogger.Instance.Log.Warn(".NET Agent Update cancelled");
                    if (UpdateCancelled is object)
                    {
                        UpdateCancelled.Invoke(this, new EventArgs());
                    }
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.DebugFormat("Exception while parsing response code : {0}", e.Message);
                AgentLogger.Instance.Log.DebugFormat("st : {0}", e.StackTrace.ToString());
            }
            return responseCode;
        }

        public override Hashtable UpdateConfiguration(string response)
        {
            // Always returns null; on this path configuration reaches subscribers through the
            // ConfigUpdated event instead.
            return null;
        }

        /// <summary>
        /// Parses the body carried by the exception. If its data map has an exception entry, the
        /// result is Exception with that entry as JSON in Message; otherwise it is NotConnected. It
        /// can return null when parsing throws before a code is chosen.
        /// </summary>
        public IResponseCode CheckWebExceptionResponse(AgentWebException ex)
        {
            IResponseCode responseCode = null;
            try
            {
                
                Hashtable webExceptionResponse = JSONAdaptor.JSONFormatter.Instance.ToObject(ex.Response) as Hashtable;

                bool result= webExceptionResponse != null && webExceptionResponse.ContainsKey(HttpResponseConstants.Result) ? Convert.ToBoolean(webExceptionResponse[HttpResponseConstants.Result]) : false;

                Hashtable data = webExceptionResponse != null && webExceptionResponse.ContainsKey(HttpResponseConstants.Data) ? webExceptionResponse[HttpResponseConstants.Data] as Hashtable: null;

                responseCode = data != null && data.ContainsKey(HttpResponseConstants.Exception) ? GetResponseCode(ResponseCodeType.Exception) : null;
                if (responseCode != null)
                {
                    responseCode.Message = JSONAdaptor.JSONFormatter.Instance.ToJSON(data[HttpResponseConstants.Exception]);
                }
                else
                {
                    responseCode = GetResponseCode (ResponseCodeType.NotConnected);
                    AgentLogger.Instance.Log.InfoFormat("Response object not found while parsing WebException. Setting status as NotConnected");
                }

            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception while parsing server exception. {0}-{1}", e.Message, ex.Response);
            }
            return responseCode;
        }

        public IResponseCode CheckStatusCodeException(StatusCodeException ex)
        {
            System.Net.HttpStatusCode statusCode = ex.HttpStatusCode;
            // Every status other than 504 maps to AgentShutdown; for example, 500 yields
            // AgentShutdown, while 504 yields NotConnected.
            IResponseCode responseCode = GetResponseCode(ResponseCodeType.AgentShutdown);
            if (statusCode == System.Net.HttpStatusCode.GatewayTimeout)
                responseCode = GetResponseCode(ResponseCodeType.NotConnected);
            responseCode.Message = ex.Message;

            return responseCode;
        }

        public IResponseCode CheckNoConnection(NoConnectionException ex)
        {
            // Always NotConnected, carrying the exception message; the proxy flag is not read
            // here.
            IResponseCode responseCode = GetResponseCode(ResponseCodeType.NotConnected);
            responseCode.Message = ex.Message;

            return responseCode;
        }
    }
}
