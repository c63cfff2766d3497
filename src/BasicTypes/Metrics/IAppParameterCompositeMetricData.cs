/*
 * Metric data that holds an app parameter store and records app parameter data.
 */
using System.Collections.Concurrent;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface IAppParameterCompositeMetricData : IMetricData
    {
        IAppParameterStore AppParameterStore { get; }

        void RecordAppParameter(IAppParamData appParamData);
    }
}
