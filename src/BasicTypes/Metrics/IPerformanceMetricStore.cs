/*
 * Store of performance metric data looked up by PerformanceTypeEnum. It can reset, merge another
 * store, update from a Hashtable, copy into a caller dictionary, and add itself to a JSON map.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Metrics
{

    public interface IPerformanceMetricStore
    {
        void ResetData();

        void UpdateStore(IPerformanceMetricStore performanceStore);

        void CopyToMetricData(Dictionary<String, IPerformanceMetricData> perfMetricDest);

        void UpdatePerformanceData(Hashtable perfData);

        IPerformanceMetricData GetPerformanceData(PerformanceTypeEnum perfType);

        void AddJSONObject(IDictionary<String, Object> map);
    }


}
