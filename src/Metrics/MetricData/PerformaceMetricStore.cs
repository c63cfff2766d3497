/*
 * Keeps named performance counters in a dictionary keyed by name and creates an entry on first
 * use. Raw readings arrive in a hashtable and replace stored values. Stores are merged by adding
 * one store's values into another's. Entries with a positive value are written into a JSON-style
 * map. ResetData zeroes and then removes every entry, so the next use starts from an empty set.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes;

namespace DotNetAgent.Metrics.MetricData
{
    public class PerformaceMetricStore : IPerformanceMetricStore
    {
        /// <summary>
        /// Keyed by counter name; PerformanceTypeEnum values are stored under their ToString name.
        /// </summary>
        private Dictionary<string, IPerformanceMetricData> perfDataDict = new Dictionary<string, IPerformanceMetricData>();

        public PerformaceMetricStore()
        {
        }

        public void ResetData()
        {
            foreach (KeyValuePair<string, IPerformanceMetricData> pair in perfDataDict)
                pair.Value.ResetData();

            // Values are zeroed before the clear, so data objects already handed out elsewhere
            // also read 0.
            perfDataDict.Clear();
        }

        /// <summary>
        /// The copy runs from the given store into this one: the other store walks its own
        /// dictionary and adds into this one's entries. A null store leaves both untouched.
        /// </summary>
        public  void UpdateStore(IPerformanceMetricStore performanceStore)
        {
            
            if (performanceStore != null)
                performanceStore.CopyToMetricData(perfDataDict);
        }

        public  void CopyToMetricData(Dictionary<string, IPerformanceMetricData> perfMetricDest)
        {
            if (perfMetricDest == null)
                return;
            // Entries missing from the destination are created first, so merging never drops a
            // name. Values add up: 5 merged into 3 gives 8.
            foreach (KeyValuePair<string, IPerformanceMetricData> pair in perfDataDict)
            {
                IPerformanceMetricData perfData = null;
                if (!perfMetricDest.TryGetValue(pair.Key, out perfData))
                    perfMetricDest[pair.Key] = perfData = new PerformanceMetricData(pair.Key);
                perfData.RecordData(pair.Value.Value); 
            }
        }

        public void UpdatePerformanceData(System.Collections.Hashtable perfData)
        {
            // Keys are cast to string as they are enumerated, so a non-string key throws
            // InvalidCastException.
            foreach (string key in perfData.Keys)
            {
                object obj = perfData[key];
                // Only boxed doubles are taken, so an int or float value is skipped.
                // Convert.ToInt64 rounds to the nearest whole number with ties to even: 2.5
                // becomes 2 and 3.7 becomes 4.
                if (obj is double)
                {
                    IPerformanceMetricData perfMetric = GetPerformanceData(key);
                    // Replaces the stored value rather than adding to it.
                    perfMetric.UpdatePerformanceMetricData(Convert.ToInt64(obj));
                }
            }
        }

        public IPerformanceMetricData GetPerformanceData(PerformanceTypeEnum perfType)
        {
            return GetPerformanceData(perfType.ToString());
        }

        public void AddJSONObject(IDictionary<string, object> map)
        {
            // Existing keys in map are overwritten; entries with a value of 0 or below are left
            // out.
            if (map != null && perfDataDict.Count > 0)
            {
                foreach (IPerformanceMetricData perfData in perfDataDict.Values)
                {
                    if (perfData.HasData)
                        map[perfData.Name] = perfData.Value;
                }
            }
        }

        /// <summary>
        /// Creates a zero entry on a miss, so callers never get null.
        /// </summary>
        private IPerformanceMetricData GetPerformanceData(string perfType)
        {
            IPerformanceMetricData perfData= null;
            if (!perfDataDict.TryGetValue(perfType, out perfData))
            {
                perfDataDict[perfType] = perfData = new PerformanceMetricData(perfType);
            }
            return perfData;

            
        }

       
    }
}
