/*
 * Aggregates the values of one application parameter, identified by key and type, as a running
 * count and total, and for the "avg" type also tracks minimum and maximum. RecordData folds in
 * tracker samples and UpdateData merges another aggregate, both by the same rules.
 */
using DotNetAgent.BasicTypes.Metrics;
using System;
using System.Collections.Generic;
using System.IO;

namespace DotNetAgent.Metrics.MetricData
{
    public class AppParameterMetricData : IAppParameterMetricData
    {
        public double MinValue { get; private set; }

        public double MaxValue { get; private set; }

        public long Count { get; private set; }

        public double TotalValue { get; private set; }

        public string Key { get; private set; }

        public string ParamType { get; private set; }

        public AppParameterMetricData(string paramType, string key)
        {
            Key = key;
            MaxValue = TotalValue = MinValue = 0;
            Count = 0;
            ParamType = paramType;
        }
        public void RecordData(global::DotNetAgent.BasicTypes.Trackers.IAppParamData appParamData)
        {
            if (ParamType == "avg")
            {
                // Before anything is counted MinValue is still 0, so the first incoming minimum is
                // taken as is rather than compared against that 0.
                MinValue = (Count > 0) ? Math.Min(MinValue, appParamData.MinValue) : appParamData.MinValue;       
                MaxValue = Math.Max(MaxValue, appParamData.MaxValue);
            }          
            // Count and total are summed for every type, while other types keep MinValue and
            // MaxValue at 0.
            Count += appParamData.Count;
            TotalValue += appParamData.TotalValue;
        }

        /// <summary>
        /// Merges the totals of another entry for the same key and type.
        /// </summary>
        public void UpdateData(IAppParameterMetricData appParamMetricData)
        {
            if (ParamType == "avg")
            {
                MinValue = (Count > 0) ? Math.Min(MinValue, appParamMetricData.MinValue) : appParamMetricData.MinValue;
                MaxValue = Math.Max(MaxValue, appParamMetricData.MaxValue);
            }
            Count += appParamMetricData.Count;
            TotalValue += appParamMetricData.TotalValue;
        }

        public void AddJSONObject(IList<object> jsonList)
        {
            //add all metric items to jsonList
            jsonList.Add(TotalValue);
            jsonList.Add(MinValue);
            jsonList.Add(MaxValue);
            jsonList.Add(Count);
            // Output order is total, min, max, count, then a constant 0 in the fifth place.
            jsonList.Add(0);

        }

        public void Write(TextWriter writer)
        {
        }
    }
}
