/*
 * Store of component metrics. It declares reset, merging from another store, and copying into a
 * string-keyed concurrent dictionary. It also declares updating from an ArrayList, lookup by
 * component info, and writing into a JSON map.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Trackers;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface IComponentStore
    {
        void ResetData();

        void UpdateStore(IComponentStore componentStore);

        void CopyToMetricData(ConcurrentDictionary<string, IComponentMetricData> compMetricDest);

        void UpdateComponents(ArrayList components);

        IComponentMetricData GetComponentData(IComponentInfo componentInfo);

        void AddJSONObject(IDictionary<string, object> map);
    }
}
