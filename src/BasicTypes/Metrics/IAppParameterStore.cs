/*
 * Store of app parameter metrics: a has-data flag, reset, merging from another store, lookup of
 * the metric for a given parameter, and JSON output into a list.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface IAppParameterStore
    {
        bool HasData { get; }

        void ResetData();

        /// <summary>
        /// Adds the given store's parameters into this one.
        /// </summary>
        void UpdateStore(IAppParameterStore appParameterStore);

        IAppParameterMetricData GetAppParamMetricData(IAppParamData appParamData);

        void AddJSONObject(IList<object> jsonList);
    }
}
