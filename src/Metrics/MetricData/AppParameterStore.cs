using System;
using System.Collections.Generic;
using DotNetAgent.BasicTypes.Metrics;
using WelreRel.DotNetAgent.Logging;
using System.Collections;

/// <summary>
/// Stores all app parameters during an agent cycle
/// </summary>
namespace DotNetAgent.Metrics.MetricData
{
    /// <summary>
    /// Parameters are keyed by "key-type", so the same key with different types is kept separately,
    /// e.g. "hits-avg" and "hits-sum".
    /// </summary>
    public class AppParameterStore : IAppParameterStore
    {
        private readonly Dictionary<string, IAppParameterMetricData> currAppParamMetricDataDict = new Dictionary<string, IAppParameterMetricData>();

        /// <summary>
        /// Returns the metric corresp to key if present else create one and return
        /// for AppParamTransTracker
        /// </summary>
        /// <param name="appParamData"></param>
        /// <returns></returns>
        public IAppParameterMetricData GetAppParamMetricData(global::DotNetAgent.BasicTypes.Trackers.IAppParamData appParamData)
        {
            IAppParameterMetricData appParamMetricData = null;
            try
            {
                // A null or empty key returns null, and no entry is created for it.
                if (!string.IsNullOrEmpty(appParamData.Key))
                {
                    string keyAndType = string.Format("{0}-{1}", appParamData.Key, appParamData.ParamType);
                    currAppParamMetricDataDict.TryGetValue(keyAndType, out appParamMetricData);
                    if (appParamMetricData == null)
                    {
                        appParamMetricData = new AppParameterMetricData(appParamData.ParamType, appParamData.Key);
                        currAppParamMetricDataDict.Add(keyAndType, appParamMetricData);
                    }
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception :{0}", e.ToString());
            }
            return appParamMetricData;
        }

        public void UpdateStore(IAppParameterStore appParameterStore)
        {
            // Values flow from the given store into this one, adding to the entry of the same
            // key and type.
            AppParameterStore store = appParameterStore as AppParameterStore;
            if (store != null)
            {
                foreach (KeyValuePair<string, IAppParameterMetricData> pair in store.currAppParamMetricDataDict)
                {
                    IAppParameterMetricData appParamMetricData = null;
                    if (!currAppParamMetricDataDict.TryGetValue(pair.Key, out appParamMetricData))
                        currAppParamMetricDataDict[pair.Key] = appParamMetricData = new AppParameterMetricData(pair.Value.ParamType, pair.Value.Key);
                    (appParamMetricData as AppParameterMetricData).UpdateData(pair.Value);
                }
            }
        }

        public void AddJSONObject(IList<object> jsonList)
        {
            Hashtable customParam = new Hashtable();
            Hashtable avgParam = new Hashtable();
            if (currAppParamMetricDataDict.Count > 0)
            {
                foreach (string key in currAppParamMetricDataDict.Keys)
                {                    
                    IAppParameterMetricData appParamValue = currAppParamMetricDataDict[key];
                    if (appParamValue.ParamType == "avg")
                    {
                        List<object> avgList = new List<object>();
                        appParamValue.AddJSONObject(avgList);
                        // One "avg" entry per Key, so this Add finds no duplicate.
                        avgParam.Add(appParamValue.Key, avgList);
                    }
                    else
                    {
                        // The same Key under two non-"avg" types is written once, with both
                        // totals added.
                        customParam[appParamValue.Key] = appParamValue.TotalValue + Convert.ToDouble(customParam[appParamValue.Key]);
                    }                    
                }

                List<object> appParamList = new List<object>();
                // Each group that has parameters is emitted: the "avg" ones first, then the others.
                if (avgParam.Count > 0)
                {
                    appParamList.Add(avgParam);
                }
                if (customParam.Count > 0)
                {
                    appParamList.Add(customParam);
                }

                // The output shape is [[ {avg params}, {other params} ]], each map only when it
                // has entries. Nothing is added when the store is empty.
                List<object> list = new List<object>();
                list.Add(appParamList);
                jsonList.Add(list);
            }
        }

        public bool HasData
        {
            get { return currAppParamMetricDataDict.Count > 0; }
        }

        public void ResetData()
        {
            currAppParamMetricDataDict.Clear();
        }
    }
}
