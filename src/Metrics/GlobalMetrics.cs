/*
 * Builds and caches one shared set of metrics: apdex, background, response time, and two
 * composites that wrap the apdex or background data. Each getter fills its field once with
 * Interlocked.CompareExchange against null, so an object built by a racing thread is dropped and
 * every caller gets the first one stored. The composites read their source metric through
 * Instance, so asking for a composite first also builds the metric it wraps.
 */
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.Metrics.MetricData;
using System.Threading;

namespace DotNetAgent.Metrics
{
    /// <summary>
    /// Lazy singleton holding the shared apdex, background and response-time metrics. Two threads
    /// may each create an instance, but only the first one stored is kept and returned.
    /// </summary>
    public class GlobalMetrics
    {
        private static GlobalMetrics globalMetric = null;

        private GlobalMetrics()
        {
        }

        public static GlobalMetrics Instance
        {
            get
            {
                if (globalMetric == null)
                    Interlocked.CompareExchange(ref globalMetric, new GlobalMetrics(), null);

                return globalMetric;
            }
        }

        /// <summary>
        /// Each metric field stays null until its getter first runs and is never reset afterwards.
        /// </summary>
        IMetric i_apdexMetric = null;
        IMetric i_bg_apdexMetric = null;

        IMetric i_response_time = null;
        IMetric i_compositeMetric = null;


        IMetric i_bg_compositeMetric = null;

        public IMetric I_APDEX
        {
            get
            {
                if (i_apdexMetric == null)
                    Interlocked.CompareExchange(ref i_apdexMetric, new Metric(new MetricNameHolder(MetricConstants.I_METRIC_NAMESPACE, MetricConstants.APDEX), new ApdexMetricData(500)), null);
                
                return i_apdexMetric;
            }
        }

        public IMetric I_BG_APDEX
        {
            get
            {
                if (i_bg_apdexMetric == null)
                    Interlocked.CompareExchange(ref i_bg_apdexMetric, new Metric(new MetricNameHolder(MetricConstants.I_METRIC_NAMESPACE, MetricConstants.BACKGROUND), new BackgroundMetricData()), null);

                return i_bg_apdexMetric;
            }
        }

        public IMetric I_RESPONSE_TIME
        {
            get
            {
                if (i_response_time == null)
                    Interlocked.CompareExchange(ref i_response_time, new Metric(new MetricNameHolder(MetricConstants.I_METRIC_NAMESPACE, MetricConstants.RESPONSETIME), new ResponseTimeMetricData()), null);
                
                return i_response_time;
            }
        }

        public IMetric I_COMPOSITE
        {
            get
            {
                if (i_compositeMetric == null)
                {
                    // Reads through the stored singleton rather than this object, so even an
                    // instance that lost the race wraps the stored apdex data.
                    IMetric apdexMetric = Instance.I_APDEX;
                    // The as cast yields null when the metric's data doesn't implement
                    // IApdexMetricData, and the composite is then built around null.
                    IApdexMetricData actualApdexData = apdexMetric.MetricData as IApdexMetricData;
                    // Uses the same namespace and name as I_APDEX, so the composite and the plain
                    // apdex metric carry identical names.
                    Interlocked.CompareExchange(ref i_compositeMetric, new Metric(new MetricNameHolder(MetricConstants.I_METRIC_NAMESPACE, MetricConstants.APDEX), new CompositeMetricData(actualApdexData)), null);
                }
                return i_compositeMetric;
            }
        }

        public IMetric I_BG_COMPOSITE
        {
            get
            {
                if (i_bg_compositeMetric == null)
                {
                    IMetric bgApdexMetric = Instance.I_BG_APDEX;
                    IApdexMetricData actualApdexData = bgApdexMetric.MetricData as IApdexMetricData;
                    // Same steps for background data; the name matches I_BG_APDEX's name.
                    Interlocked.CompareExchange(ref i_bg_compositeMetric, new Metric(new MetricNameHolder(MetricConstants.I_METRIC_NAMESPACE, MetricConstants.BACKGROUND), new CompositeMetricData(actualApdexData)), null);
                }
                return i_bg_compositeMetric;
            }
        }
    }
}
