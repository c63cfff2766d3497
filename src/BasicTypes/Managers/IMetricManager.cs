/*
 * A communicator that owns metrics. It keeps general and Apdex lists with their counts and a data
 * factory. GetMetric has three overloads: by namespace and name, by name holder, or by an existing
 * metric, and each takes the application config. UpdateMetric works by name holder, FindMetric
 * searches by sequence name, and GetMetricsToSend returns protocol writers.
 */
using System.Collections;
using System.Collections.Generic;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.BasicTypes.Managers
{
    public interface IMetricManager : IAgentCommunicator
    {
        IList<IMetric> Metrics { get; }
        IList<IMetric> MetricsForApdex { get; }
        IMetricDataFactory MetricDataFactory { get; }
        int MetricsCount { get; }
        int MetricsForApdexCount { get; }
        IMetric GetMetric(string nameSpace, string name, IMetricData metricData, IAPMApplicationConfig config);
        IMetric GetMetric(IMetricNameHolder metricName, IMetricData metricData, IAPMApplicationConfig config);
        IMetric GetMetric(IMetric metric, IAPMApplicationConfig config);
        IMetric UpdateMetric(IMetricNameHolder metricName, IMetricData metricData, IAPMApplicationConfig config);
        List<IProtocolWriter> GetMetricsToSend();
        IMetric FindMetric(string seqName);
    }
}
