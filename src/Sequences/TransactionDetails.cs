/*
 * Captures one finished transaction as a flat JSON map for sending with trace data.
 * SetTransactionDetails reads the capture switches and the masked-key list from config. It then
 * pulls data from the root tracker into private state: timing, error stack, HTTP method and
 * response code, request and custom parameters, external-component counts, CPU and thread data,
 * and the trace entries of the root and every descendant. GetJsonMap assembles that state, and
 * both Write and AddJSONObject build on it. Clear empties the collected maps but keeps the scalar
 * values.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.http;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DotNetAgent.Sequences
{
    public class TransactionDetails : ITransactionDetails
    {
        /// <summary>
        /// Both flags and the key list are refreshed only when SetTransactionDetails gets a
        /// non-null configManager; otherwise they keep earlier values, or false and null on a new
        /// instance.
        /// </summary>
        private bool bCaptureHttpParams;
        private bool bCaptureHttpResCodes;
        /// <summary>
        /// The raw comma-separated setting; IsIgnoreKey requires it to be non-empty before it
        /// consults ignoreKeyList.
        /// </summary>
        private string ignoreKeys;
        private List<string> ignoreKeyList = null;

        public TransactionDetails(string tName)
        {
            // Only the name is set here. An instance never passed to SetTransactionDetails
            // serializes with zero times, a null method name, thread id 0 and no maps.
            TransactionName = tName;
        }

        #region Variables

        private const string DEF_PARAM_SEPERATOR = "&";

        private const string DEF_KEY_VALUE_SEPERATOR = "=";

        #endregion

        #region Properties

        public string TransactionName { get; private set; }

        /// <summary>
        /// Milliseconds since baseTime, cut to a whole number.
        /// </summary>
        private long StartTime { get; set; }

        private long TraceDuration { get; set; }

        private string MethodName { get; set; }

        private string QueryString { get; set; }

        private IDictionary<string, object> HTTPRequestParams
        {
            get { return httpParameters; }
        }

        private object ErrorStrackTrace { get; set; }

        private long CPUTime { get; set; }

        private long ThreadID { get; set; }

        private string ThreadName { get; set; }

        private long TraceReason { get; set; }

        private int HttpResponseCode { get; set; }

        #endregion

        #region Public Methods

        public void SetTransactionDetails(IRootTracker rootTracker, IConfigurationManager configManager)
        {
            try
            {
                if (configManager != null)
                {
                    // Each line fetches the config again. If GetCurrentConfig returns null this
                    // throws, and the catch logs it and skips all of the rootTracker steps as
                    // well.
                    bCaptureHttpParams = configManager.GetCurrentConfig<IAPMApplicationConfig>().RecordHttpParams;
                    bCaptureHttpResCodes = configManager.GetCurrentConfig<IAPMApplicationConfig>().EnableHttpCodeTracking;
                    // Must run before SetHttpParams, which masks parameters using the list built
                    // here.
                    SetIgnoreKeys(configManager.GetCurrentConfig<IAPMApplicationConfig>().IgnoreKeys);
                }

                if (rootTracker != null)
                {
                    // DateTime subtraction ignores Kind, so no time-zone conversion happens
                    // between StartTime and baseTime.
                    StartTime = (long)(rootTracker.StartTime - baseTime).TotalMilliseconds;

                    // baseTime is midnight, so its TimeOfDay is zero and this is Duration in
                    // milliseconds cut to a whole number; for example, 1234.7 ms becomes 1234.
                    TraceDuration = (long)(rootTracker.Duration - baseTime.TimeOfDay).TotalMilliseconds;

                    // The steps run in this order, and an exception in any of them stops the rest
                    // and is only logged.
                    SetErrorInfo(rootTracker);

                    SetHttpParams(rootTracker);

                    // A null TrackerCountStore throws here and ends the capture through the catch
                    // below.
                    SetExternalCompMap(rootTracker.TrackerCountStore.ExternalCompCountMap);

                    SetMIMetrics(rootTracker, configManager);

                    SetTraceData(rootTracker);
                }
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception while parsing transaction info:\r\n {0}", ex.Message);
            }
        }

        private void SetTraceData(ITracker rootTracker)
        {
            if (traceDataMap == null)
                traceDataMap = new Dictionary<string, object>();

            // The root adds its entries first, then SetTraceDataChild walks the descendants depth
            // first, each parent before its children, into the same map.
            rootTracker.GetTraceJsonMap(traceDataMap);
            SetTraceDataChild(rootTracker);
        }

        private void SetTraceDataChild(ITracker tracker)
        {
            // A null Children ends that branch; the recursion goes as deep as the tracker tree.
            if (tracker.Children != null)
            {
                foreach (ITracker childTracker in tracker.Children)
                {
                    childTracker.GetTraceJsonMap(traceDataMap);
                    SetTraceDataChild(childTracker);
                }
            }
        }

        public void Clear()
        {
            // Scalar values such as StartTime, CPUTime and ErrorStrackTrace survive Clear.
            if (httpParameters != null)
                httpParameters.Clear();

            if (traceDataMap != null)
                traceDataMap.Clear();

            if (externalComponentMap != null)
                externalComponentMap.Clear();
        }

        #endregion

        #region IJsonWriter Members

        public void AddJSONObject(IList<object> jsonList)
        {
            // A null map means building it failed and was logged, so nothing is added.
            object tdJsonMap = GetJsonMap();
            if (tdJsonMap != null)
            {
                jsonList.Add(tdJsonMap);
            }
        }


        /// <summary>
        /// Writes JSON Map of trnsaction trace content.
        /// </summary>
        /// <param name="writer">The stream instance to which content needs to be written into.</param>
        public void Write(TextWriter writer)
        {
            // An empty string means building the map or formatting it failed, and nothing is
            // written.
            string data = GetJsonString();
            if (!string.IsNullOrEmpty(data))
                writer.Write(data);
        }

        #endregion

        #region External and Error Components

        private void SetExternalCompMap(IDictionary<string, int> externalComponentMap)
        {
            //Copying since what ever we get from the tracker will be reutilized. So copying it
            if (externalComponentMap != null)
                this.externalComponentMap = new Dictionary<string, int>(externalComponentMap);
        }

        private void SetErrorMap(IDictionary<string, int> errorMap)
        {
            if (errorMap != null)
                this.errorMap = new Dictionary<string, int>(errorMap);
        }

        #endregion

        #region Private methods

        private object GetJsonMap()
        {
            try
            {
                Dictionary<string, object> transactionJsonMap = new Dictionary<string, object>();
                // Trace entries are copied in after ext_components and before r_time. A trace
                // entry keyed r_time, http_method_name or thread_id is therefore overwritten by
                // the fixed value set later.
                transactionJsonMap["t_name"] = TransactionName;
                transactionJsonMap["s_time"] = StartTime;
                if (externalComponentMap != null && externalComponentMap.Count > 0)
                    transactionJsonMap["ext_components"] = ConvertMapForJson(externalComponentMap);

                //Adding to Json the Request Methods being executed
                if (traceDataMap != null && traceDataMap.Count > 0)
                {
                    foreach (string requestName in traceDataMap.Keys)
                    {
                        transactionJsonMap[requestName] = traceDataMap[requestName];
                    }
                }

                transactionJsonMap["r_time"] = TraceDuration;
                transactionJsonMap["http_method_name"] = MethodName;
                // The query string and parameters appear only together, and only when at least one
                // request or custom parameter was collected.
                if (httpParameters != null && httpParameters.Count > 0)
                {
                    transactionJsonMap["http_query_str"] = QueryString;
                    transactionJsonMap["http_input_params"] = httpParameters;
                }

                // A zero CPU time, for example when capture is off, leaves the key out.
                if (CPUTime > 0)
                    transactionJsonMap["cputime"] = CPUTime;

                transactionJsonMap["thread_id"] = ThreadID;

                if (!string.IsNullOrEmpty(ThreadName))
                    transactionJsonMap["thread_name"] = ThreadName;

                // A zero trace reason leaves the key out.
                if (TraceReason > 0)
                {
                    transactionJsonMap["trace_reason"] = TraceReason;
                }

                if (ErrorStrackTrace != null)
                    transactionJsonMap["err_st"] = ErrorStrackTrace;

                // httpcode follows the config switch alone, so it is written as 0 when no HTTP
                // request was seen.
                if (bCaptureHttpResCodes)
                {
                    transactionJsonMap["httpcode"] = HttpResponseCode;
                }
                return transactionJsonMap;
            }
            catch(Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in creating json object in TransactionDetails: {0}", ex.Message);
            }

            return null;
        }

        private Dictionary<string, object> ConvertMapForJson(Dictionary<string, int> intMap)
        {
            // Boxes each count into an object-valued map nested under "success"; a null input
            // gives {"success": {}}.
            Dictionary<string, object> returnMap = new Dictionary<string, object>();
            Dictionary<string, object> insideMap = new Dictionary<string, object>();
            if (intMap != null)
            {
                foreach (string key in intMap.Keys)
                {
                    insideMap.Add(key, intMap[key]);
                }
            }
            returnMap["success"] = insideMap;
            return returnMap;
        }

        private string GetJsonString(bool bExceptionMessage = false)
        {
            string jsonStr = string.Empty;

            object tdJsonMap = GetJsonMap();
            if (tdJsonMap != null)
            {
                try
                {
                    jsonStr = JSONAdaptor.JSONFormatter.Instance.ToJSON(tdJsonMap);
                }
                catch (Exception ex)
                {
                    AgentLogger.Instance.Log.ErrorFormat("Exception in creating json object in TransactionDetails: {0}", ex.Message);
                }
            }

            return jsonStr;
        }

        private void SetErrorInfo(IRootTracker rootTracker)
        {
            // The "err_st" trace is fetched only when HasError is true; otherwise any earlier
            // stack is set back to null.
            ErrorStrackTrace = rootTracker.HasError ? rootTracker.GetTrace("err_st") : null;
        }

        private void SetHttpParams(IRootTracker rootTracker)
        {
            // A root tracker that isn't an IHttpTracker skips straight to custom parameters.
            IHttpTracker httpTracker = rootTracker as IHttpTracker;
            Dictionary<string, object> paramsMap = new Dictionary<string, object>();
            if (httpTracker != null && httpTracker.HttpRequest != null)
            {
                IHttpRequest httpRequest = httpTracker.HttpRequest;
                // The method name and response code are taken even when parameter capture is off.
                MethodName = httpRequest.MethodType;
                HttpResponseCode = httpRequest.HttpResponseCode;

                if (bCaptureHttpParams && !string.IsNullOrEmpty(httpRequest.QueryString))
                {
                    // The masked form is what gets reported, while the split below works on the
                    // raw string.
                    QueryString = GetObfuscatedQueryString(httpRequest.QueryString);
                    // Only pieces with exactly one '=' go to AddParam, so "a=1&b&c=x=y" adds only
                    // a=1; a failure on one piece skips just that piece.
                    string[] queryParams = httpRequest.QueryString.Split(DEF_PARAM_SEPERATOR.ToCharArray());
                    foreach (string queryParam in queryParams)
                    {
                        try
                        {
                            string[] paramKeyValue = queryParam.Split(DEF_KEY_VALUE_SEPERATOR.ToCharArray());

                            if (paramKeyValue.Length == 2)
                            {
                                httpTracker.HttpRequest.AddParam(paramKeyValue[0], paramKeyValue[1]);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                if (bCaptureHttpParams && httpRequest.Params != null)
                {
                    foreach (string key in httpRequest.Params)
                    {
                        // A masked key keeps its entry but gets the single value "****" instead of
                        // its real values.
                        IList<object> valueList = httpRequest.GetParamValue(key);

                        if (IsIgnoreKey(key))
                        {
                            valueList = new List<object> { "****" };
                        }

                        paramsMap.Add(key, valueList);
                    }
                }
            }
            //CustomParams
            if (rootTracker.CustomParams != null && rootTracker.CustomParams.Count > 0)
            {
                foreach(string key in rootTracker.CustomParams.Keys)
                {
                    string paramValue = rootTracker.CustomParams[key];
                    IList<object> valueList = new List<object>();
                    
                    if (IsIgnoreKey(key))
                        valueList = new List<object> { "****" };
                    else
                        valueList.Add(paramValue);

                    // A custom key equal to a request parameter key, case included, makes Add
                    // throw; SetTransactionDetails then logs the error and skips its later steps.
                    paramsMap.Add(key, valueList);
                }
            }
            // Replaced on every call, so parameters from an earlier call are dropped.
            httpParameters = paramsMap;
        }

        private void SetIgnoreKeys(string ignoreKeys)
        {
            this.ignoreKeys = ignoreKeys;

            // An empty setting leaves ignoreKeyList as it was, but IsIgnoreKey then skips the list
            // because ignoreKeys is empty.
            if (!string.IsNullOrEmpty(ignoreKeys))
            {
                if (ignoreKeyList == null)
                    ignoreKeyList = new List<string>();
                
                ignoreKeyList.Clear();

                string[] keys = ignoreKeys.Split(',');
                foreach (string key in keys)
                {
                    // Keys are trimmed and lowercased, so "Password, Token" becomes "password" and
                    // "token".
                    ignoreKeyList.Add(key.Trim().ToLower());
                }
            }
        }

        private bool IsIgnoreKey(string key)
        {
            if (bCaptureHttpParams && !string.IsNullOrEmpty(ignoreKeys))
            {
                // Trimmed and lowercased, then compared ordinally, so "TOKEN " matches "token".
                string _key = key.Trim().ToLower();
                if (ignoreKeyList != null && ignoreKeyList.Count > 0)
                {                    
                    return ignoreKeyList.Exists(p => string.CompareOrdinal(p, _key) == 0);
                }
            }
            return false;
        }

        private string GetObfuscatedQueryString(string actualQueryString)
        {
            if (string.IsNullOrEmpty(actualQueryString))
                return actualQueryString;

            StringBuilder obfuscatedQueryString = new StringBuilder(actualQueryString.Length);
            string compareQueryString = actualQueryString.ToLower();

            // Quick check: the lowercased whole string must contain some listed key anywhere (for
            // example, "user=tokenholder" passes for "token") before the exact per-key check runs.
            if (ignoreKeyList != null && ignoreKeyList.Count > 0 && ignoreKeyList.Exists(p => compareQueryString.Contains(p)))
            {
                try
                {
                    string[] queryParams = actualQueryString.Split(DEF_PARAM_SEPERATOR.ToCharArray());

                    string appendSeparator = "";
                    for (int i = 0; i < queryParams.Length; i++)
                    {
                        string queryParam = queryParams[i];
                        // Empty pieces from "&&" or a trailing "&" are skipped, so the rebuilt
                        // string has no empty pairs.
                        if (string.IsNullOrEmpty(queryParam))
                            continue;

                        string[] paramKeyValue = queryParam.Trim().Split(DEF_KEY_VALUE_SEPERATOR.ToCharArray());

                        // Split yields at least one element, so every non-empty piece is rebuilt
                        // as key=value. For example, "flag" becomes "flag=" and "a=b=c" becomes
                        // "a=b".
                        if (paramKeyValue.Length >= 1)
                        {
                            string strKey = paramKeyValue[0];
                            string strValue = paramKeyValue.Length < 2 ? string.Empty : paramKeyValue[1];

                            // Keys are compared without regard to case, so "Token" matches
                            // "token", and the value becomes "**".
                            if (ignoreKeyList.Exists(p => string.Compare(p, paramKeyValue[0], true) == 0))
                            {
                                strValue = "**";
                            }
                            // The separator is empty before the first pair and "&" after it, so
                            // the result has no leading "&".
                            obfuscatedQueryString.AppendFormat("{2}{0}={1}", strKey, strValue, appendSeparator);
                            appendSeparator = DEF_PARAM_SEPERATOR;
                        }
                    }

                    return obfuscatedQueryString.ToString();
                }
                catch (Exception ex)
                {
                    AgentLogger.Instance.Log.ErrorFormat("Exception occured while obfuscating : {0}", ex.Message);
                }
            }

            // The string comes back unchanged when no listed key appears in it or when masking
            // threw.
            return actualQueryString;
        }

        private void SetMIMetrics(IRootTracker rootTracker, IConfigurationManager configManager)
        {
            // SetTransactionDetails runs this even when configManager is null; CPU time is then
            // left out.
            IAPMApplicationConfig config = configManager != null ? configManager.GetCurrentConfig<IAPMApplicationConfig>() : null;

            // When the config doesn't enable capture, CPUTime keeps its previous value, which is
            // zero on a new instance.
            if (config != null && config.CPUTimeCaptureEnabled)
                CPUTime = (long)rootTracker.CPUTime.TotalMilliseconds;

            ThreadID = rootTracker.ThreadID;
            ThreadName = rootTracker.ThreadName;

            // The enum is cast to int and then stored in a long property.
            TraceReason = (int)rootTracker.GetTraceType(configManager);
        }
        #endregion

        #region Memebers

        /// <summary>
        /// httpParameters, externalComponentMap and traceDataMap stay null until
        /// SetTransactionDetails fills them; GetJsonMap checks each one for null and emptiness.
        /// </summary>
        private Dictionary<string, object> httpParameters = null;
        private Dictionary<string, int> externalComponentMap = null;
        private Dictionary<string, int> errorMap = null;
        /// <summary>
        /// Midnight with unspecified Kind, used as the origin for both timing conversions in
        /// SetTransactionDetails.
        /// </summary>
        private readonly DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0);
        private IDictionary<string, object> traceDataMap = null;

        #endregion
    }
}
