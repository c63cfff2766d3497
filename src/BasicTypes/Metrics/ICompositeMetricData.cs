/*
 * Metric data that combines Apdex, component, exception, performance and response stores with
 * error data. It can absorb another composite, or an Apdex result plus a Hashtable of component
 * data. It records component timings with connection info, errors, performance values, HTTP status
 * codes and app parameters.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Trackers.Exceptions;
using DotNetAgent.BasicTypes.Trackers;
using System.Collections;

namespace DotNetAgent.BasicTypes.Metrics
{
    public interface ICompositeMetricData : IErrorMetricData
    {
        IApdexMetricData ApdexMetricData { get; }

        IComponentStore ComponentStore { get; }

        IExceptionStore ExceptionStore { get; }

        IPerformanceMetricStore PerformanceStore { get; }
        IResponseMetricStore ResponseStore { get; }

        void UpdateMetricData(ICompositeMetricData compositeMetricData);

        void UpdateMetricData(IApdexMetricData  apdexMetricData, Hashtable componentMetricDataList);

        void RecordCompMetricData(long value, IComponentInfo componentInfo, IConnectionInfo connectionInfo);

        void RecordErrorMetricData(IErrorInfo errorInfo);

        /// <summary>
        /// PerformanceTypeEnum declares only cputime, so that is the one named type a caller can
        /// pass.
        /// </summary>
        void RecordPerformanceData(PerformanceTypeEnum performanceType, long value);

        void RecordHttpResponseData(int statusCode);

        void RecordAppParameter(IAppParamData appParamData);
    }
}
