/*
 * Carries distributed-tracing data across HTTP calls in both directions using two custom headers.
 * On an outgoing HttpRequestMessage, SetRequestHeader stamps the ID header with this agent's
 * cropped license key. On the receiving ASP.NET Core side, SetDTDataInResponse writes a JSON data
 * header about the current sequence, but only when the incoming ID header equals its own cropped
 * key. Back on the caller, GetAdditionaldata parses that JSON into a DistributedTraceData. Each
 * method catches and logs its own exceptions instead of passing them on, and the only shared state
 * is the lazily cached instance ID.
 */
using DotNetAgent.BasicTypes.Trackers;
using System;
using System.Collections.Generic;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.Util;
using DotNetAgent.BasicTypes.Config;
using JSONAdaptor;

namespace DotNetAgent.Trackers.DistributedTracing
{
    public class DTHeaderHandler
    {
        /// <summary>
        /// This epoch is used to turn the sequence start time into milliseconds for s_time.
        /// </summary>
        private static readonly DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0);
        private const string X_EVSAVO_ID = "X-EVSAVO-ID";
        private const string X_EVSAVO_DT_DATA = "X-EVSAVO-DT-DATA";
        /// <summary>
        /// GetInstanceId fills this cache and every caller shares it; it stays null or empty until
        /// a lookup returns a value.
        /// </summary>
        private static string instanceId;

        public static void SetRequestHeader(object httpWebRequestMessage)
        {
            try
            {
                if (httpWebRequestMessage != null)
                {
                    // Only HttpRequestMessage is handled; any other request object passes through
                    // without a header.
                    if (httpWebRequestMessage is System.Net.Http.HttpRequestMessage)
                    {
                        System.Net.Http.HttpRequestMessage requestMessage = httpWebRequestMessage as System.Net.Http.HttpRequestMessage;
                        requestMessage.Headers.Add(X_EVSAVO_ID, DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAgentConfig>().CollectorInfo.CroppedLicenseKey);
                        AgentLogger.Instance.Log.Debug("DT Data added in request header.");
                    }
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
            }
        }

        public static IAdditionalData GetAdditionaldata(System.Net.Http.HttpResponseMessage reponseMessage)
        {
            IAdditionalData additionalData = null;
            try
            {
                if (reponseMessage != null)
                {
                    if (reponseMessage.Headers.Contains(X_EVSAVO_DT_DATA))
                    {
                        var valuesExist = reponseMessage.Headers.TryGetValues(X_EVSAVO_DT_DATA, out var values);
                        // Only the first value of the data header is parsed.
                        string dt_data = valuesExist ? System.Linq.Enumerable.FirstOrDefault(values) : null;
                        if (!string.IsNullOrEmpty(dt_data))
                        {
                            AgentLogger.Instance.Log.DebugFormat("DT data received : {0}", dt_data);
                            // The JSON must decode to a Hashtable; anything else leaves the result
                            // null.
                            var table = (JSONFormatter.Instance.ToObject(dt_data)) as System.Collections.Hashtable;
                            if (table != null)
                            {
                                // A missing s_time converts to 0. A missing t_name or instance_id
                                // makes ToString throw, which the catch logs, and the method then
                                // returns null.
                                long startTimeInmilliSec = Convert.ToInt64(table["s_time"]);
                                string transName = table["t_name"].ToString();
                                string instanceId = table["instance_id"].ToString();

                                additionalData = new DistributedTraceData(instanceId, transName, startTimeInmilliSec);
                            }
                        }
                    }
                    else
                    {
                        AgentLogger.Instance.Log.DebugFormat("DT data not received..");
                    }
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
            }
            return additionalData;
        }

        public static void SetDTDataInResponse(object context)
        {
            try
            {
                var currContext = context as Microsoft.AspNetCore.Http.HttpContext;
                if (currContext != null)
                {
                    if (currContext.Request != null)
                    {
                        // The response header is written only when the caller sent an ID header
                        // equal to this agent's own cropped license key.
                        if (CheckForTrustedAccount(currContext.Request))
                        {
                            AgentLogger.Instance.Log.Debug("Setting DT Data for trusted acccount.");
                            // Set only current sequence data in the response. Not for all sequences
                            if (Sequences.Sequence.CurrentSequence != null)
                            {
                                // The data comes from the current sequence's root tracker name and
                                // start time; with no current sequence, nothing is written.
                                SetResponseHeader(currContext.Response, Sequences.Sequence.CurrentSequence.RootTracker.SequenceName, Sequences.Sequence.CurrentSequence.RootTracker.StartTime);
                            }
                        }
                        else
                            AgentLogger.Instance.Log.Debug("No DT Data in Request header.");
                    }
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
            }
        }

        private static void SetResponseHeader(Microsoft.AspNetCore.Http.HttpResponse httpResponse, string requestUrl, DateTime startTime)
        {
            try
            {
                if (httpResponse != null)
                {
                    Dictionary<string, object> dataMap = new Dictionary<string, object>();
                    // This is milliseconds since baseTime; a start time one second after baseTime
                    // gives 1000.
                    dataMap.Add("s_time", (long)(startTime - baseTime).TotalMilliseconds);
                    dataMap.Add("t_name", requestUrl);
                    dataMap.Add("instance_id", GetInstanceId());

                    var jsonStr = JSONFormatter.Instance.ToJSON(dataMap);

                    // If the header is already present, Add throws and the catch only logs it.
                    httpResponse.Headers.Add(X_EVSAVO_DT_DATA, jsonStr);
                    AgentLogger.Instance.Log.Debug("DT Data added in response.");
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
            }
        }

        private static bool CheckForTrustedAccount(Microsoft.AspNetCore.Http.HttpRequest httpRequest)
        {
            bool trusted = false;
            try
            {
                if (httpRequest != null)
                {
                    if (httpRequest.Headers != null)
                    {
                        var values = httpRequest.Headers[X_EVSAVO_ID];
                        // An absent or empty ID header fails the check without reading config.
                        if (Microsoft.Extensions.Primitives.StringValues.IsNullOrEmpty(values))
                            return false;

                        // StringValues converts to a string here. Repeated header values are
                        // joined with commas, so they do not equal a single key.
                        trusted = IsTrustedEvsavoId(values, DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAgentConfig>().CollectorInfo.CroppedLicenseKey);
                    }
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
            }
            return trusted;
        }

        private static string GetInstanceId()
        {
            try
            {
                // The ID is looked up from the application's info file. An empty result is looked
                // up again on the next call.
                if (string.IsNullOrEmpty(instanceId))
                {
                    string path = AgentUtility.GetInfoFilePath(DotNetAgent.Instance.ApplicationName);
                    instanceId = AgentUtility.GetInstanceId(path);
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
            }
            return instanceId;
        }

        private static bool IsTrustedEvsavoId(string parentId, string childId)
        {
            bool trusted = false;
            try
            {
                if (string.IsNullOrEmpty(parentId))
                    return false;

                // This is plain string equality. An empty parentId never passes, even against an
                // empty key.
                trusted = (parentId == childId);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
            }
            return trusted;
        }
    }
}
