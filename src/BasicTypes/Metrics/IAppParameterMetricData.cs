/*
 * Aggregate for one app parameter key: min, max and total as doubles, a sample count, the key and
 * the type. RecordData takes new data, and the aggregate is writable as JSON.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface IAppParameterMetricData : IJSONWriter
    {
        double MinValue { get; }

        double MaxValue { get; }

        long Count { get; }

        double TotalValue { get; }

        string Key { get; }

        string ParamType { get; }

        void RecordData(IAppParamData appParamData);

    }
}
