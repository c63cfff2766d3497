/*
 * Apdex data, adding satisfied, tolerating and frustrated counts and a score to response time and
 * error data.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface IApdexMetricData : IResponseTimeMetricData, IErrorMetricData
    {
        int Satisfied { get;}
        int Toleration { get;}

        int Frustrated { get;}

        float Apdex {get;}

        /// <summary>
        /// Argument order: satisfied, toleration, frustrated, apdex, then response time, min, max,
        /// count and error count.
        /// </summary>
        void UpdateMetricData(int s, int t, int f, float a, long responseTime, long min, long max, long count, long errorCount);

        void UpdateMetricData(IApdexMetricData metricData);
    }
}
