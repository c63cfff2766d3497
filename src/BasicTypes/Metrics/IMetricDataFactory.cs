/*
 * Creates metric data of four kinds, each from a display name, and returns every one as
 * IMetricData.
 */
using System;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface IMetricDataFactory
    {
      
        IMetricData CreateApdexMetricData(String displayName, float apdexT);
        IMetricData CreateBackgroundMetricData(String displayName);
        IMetricData CreateResponseTimeMetricData(String displayName);
        /// <summary>
        /// Takes an existing apdex data object rather than an apdexT value.
        /// </summary>
        IMetricData CreateCompositeMetricData(String displayName, IApdexMetricData apdexMetricData);

    }
}
