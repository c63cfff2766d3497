/*
 * Root decorator for web requests: it builds the transaction name from the wrapped tracker's
 * request URL and reports HTTP status codes alongside the inherited metrics. SetSequenceName picks
 * the namespace, takes the URL, optionally normalizes it and prefixes the virtual path, and falls
 * back to the method name when no URL is available. The SequenceName getter then prefers a custom
 * name and can prepend the HTTP method. TrackMetric records non-200 status codes into the global
 * composite and the per-transaction metric, then the base forwards the decorator to the wrapped
 * tracker. GetTraceType adds duration checks on top of the base flags.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using DotNetAgent.BasicTypes.Trackers.Exceptions;
using DotNetAgent.BasicTypes.Trackers.http;
using DotNetAgent.Metrics;
using WelreRel.DotNetAgent.Logging;
using System;

namespace DotNetAgent.Trackers.Decorators
{
    public class HttpRootTrackerDecorator : RootTrackerDecorator, IHttpTracker, ITracker
    {
        /// <summary>
        /// Status treated as normal, which is never reported as a response code.
        /// </summary>
        private const int RESP_200 = 200;

        public HttpRootTrackerDecorator(IHttpTracker rootTracker, bool isBackgroundTransaction) : base(rootTracker, isBackgroundTransaction)
        {
        }

        public override string SequenceName
        {
            get
            {
                // For example, namespace "transaction/http/", name "orders/list", method
                // prepending allowed and MethodType "get" give "transaction/http/GET -
                // orders/list".
                string name = sequenceName.ToLower();

                // A custom name replaces the URL-based one but, unlike in the base class, is not
                // lowercased here.
                if (!string.IsNullOrEmpty(customSequenceName))
                {
                    name = customSequenceName;
                }

                if (HttpRequest != null)
                {
                    if (HttpRequest.CanPrependMethodType)
                    {
                        name = string.Format("{0} - {1}", HttpRequest.MethodType.ToUpper(), name);
                    }
                }

                return sequenceNameSpace.ToLower() + name;
            }
        }

        public IHttpRequest HttpRequest
        {
            get
            {
                // The constructor requires an IHttpTracker, so the cast succeeds for the tracker
                // passed in.
                return (base.rootTracker as IHttpTracker).HttpRequest;
            }
        }

        public object HttpResponse
        {
            get
            {
                return (rootTracker as IHttpTracker).HttpResponse;
            }
        }

        public void CreateHttpRequest()
        {
        }

        public override void SetSequenceName(IConfigurationManager configManager)
        {
            // The namespace rule matches the base class: /bckgrnd/ or /non-http/ for background
            // trackers depending on the config, and /http/ otherwise.
            bool backgroundTransaction = configManager.GetCurrentConfig<IBackgroundTransactionConfig>().BackgroundTransaction;
            string seqNS = "/http/";
            
            if (!backgroundTransaction && isBackgroundTransaction)
            {
                seqNS = "/non-http/";
            }
            
            if (backgroundTransaction && isBackgroundTransaction)
            {
                seqNS = "/bckgrnd/";
            }
            
            sequenceNameSpace = "transaction" + seqNS;
            try
            {
                IHttpTracker httpTracker = rootTracker as IHttpTracker;
                
                if (httpTracker != null && httpTracker.HttpRequest != null)
                {
                    sequenceName = httpTracker.HttpRequest.RequestUrl;
                    // Normalization runs on the raw URL before the virtual path is prepended, so
                    // the prefix itself is never normalized.
                    if (configManager.GetCurrentConfig<IAPMApplicationConfig>().NormalizeSeqInAppThread)
                    {
                        Normalize(configManager);
                    }

                    if (configManager.GetCurrentConfig<IAPMApplicationConfig>().UseRequestUrlEnabled)
                    {
                        // For example, virtual path "/shop" and URL "/cart" give "/shop/cart",
                        // which is trimmed to "shop/cart" at the end.
                        sequenceName = string.Format("{0}{1}", HttpRequest.VirtualPath, sequenceName);
                    }
                }

                if (AgentLogger.Instance.Log.IsDebugEnabled)
                {
                    AgentLogger.Instance.Log.DebugFormat("The uri is {0}", new object[] { sequenceName });
                }
            }
            catch (Exception exception)
            {
                // Any exception inside the block yields this fixed name. Because it is not empty,
                // the method-name fallback below does not replace it.
                sequenceName = "error-transaction";
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception while creating sequence name. {0}, st : {1}", new object[] { exception.Message, exception.StackTrace });
            }
            
            // Reached when there was no request or its URL was empty, in which case the wrapped
            // tracker's method name is used instead.
            if (string.IsNullOrEmpty(sequenceName))
            {
                sequenceName = rootTracker.Signature.MethodName;
            }
            
            // Leading slashes are removed and the name is lowercased, so "/Shop/Cart" becomes
            // "shop/cart".
            sequenceName = sequenceName.TrimStart(new char[] { '/' }).ToLower();
        }

        public override void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
            try
            {
                TrackResponseStatus(rootTracker, config);
                // Exceptions from the base call are logged, not rethrown. TrackResponseStatus
                // catches its own.
                base.TrackMetric(this, config);
            }
            catch (Exception exception)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in TrackMetric HttpDecorator. {0}, st: {1}",
                    new object[] { exception.Message, exception.StackTrace });
            }
        }

        private void TrackResponseStatus(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
            try
            {
                int responseCode = RESP_200;
                IHttpTracker httpTracker = rootTracker as IHttpTracker;

                // Nothing is reported when the tracker has no HTTP side or when status tracking is
                // off in the config.
                if (httpTracker == null || !config.EnableHttpCodeTracking)
                {
                    return;
                }

                if (httpTracker.HttpRequest != null)
                {
                    // Without a request the code stays 200, which leads to the early return below.
                    responseCode = httpTracker.HttpRequest.HttpResponseCode;
                }

                if (responseCode == RESP_200)
                {
                    return;
                }
                IMetricManager activeMetricManager = MetricsController.ActiveMetricManager;
                IMetricData compositeMetricData = null;

                // Background and foreground transactions record into separate global composites.
                if (rootTracker.IsBackgroundTransaction)
                {
                    compositeMetricData = activeMetricManager.GetMetric(GlobalMetrics.Instance.I_BG_COMPOSITE, config).MetricData;
                }
                else
                {
                    compositeMetricData = activeMetricManager.GetMetric(GlobalMetrics.Instance.I_COMPOSITE, config).MetricData;
                }
                IMetricData metricData = null;
                // The segment and data type follow the transaction kind: background data under
                // "bckgrnd", or apdex data built with the configured ApdexT under "apdex". Either
                // is wrapped as composite data for GetMetric.
                string metricLastSegment = "apdex";
                if (rootTracker.IsBackgroundTransaction)
                {
                    metricLastSegment = "bckgrnd";
                    metricData = activeMetricManager.MetricDataFactory.CreateBackgroundMetricData(metricLastSegment);
                }
                else
                {
                    metricData = activeMetricManager.MetricDataFactory.CreateApdexMetricData(metricLastSegment, config.ApdexT);
                }
                metricData = activeMetricManager.MetricDataFactory.CreateCompositeMetricData(metricLastSegment, metricData as IApdexMetricData);
                IMetric metric = activeMetricManager.GetMetric(rootTracker.SequenceName, metricLastSegment, metricData, config);
                IMetricData transactionMetricData = (metric != null ? metric.MetricData : null);

                // Only a tracker with no parent records the code: once into the global composite,
                // and once into the transaction metric when one was found.
                if (ParentTracker == null)
                {
                    if (AgentLogger.Instance.Log.IsInfoEnabled)
                    {
                        AgentLogger.Instance.Log.InfoFormat("Http response code : {0}", new object[] { responseCode });
                    }
                    (compositeMetricData as ICompositeMetricData).RecordHttpResponseData(responseCode);

                    if (transactionMetricData != null)
                    {
                        (transactionMetricData as ICompositeMetricData).RecordHttpResponseData(responseCode);
                    }
                }
            }
            catch (Exception exception)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in TrackResponseStatus. {0}", new object[] { exception.Message });
                AgentLogger.Instance.Log.ErrorFormat("st: {0}", new object[] { exception.StackTrace.ToString() });
            }
        }

        public override string GetFormattedMethodName()
        {
            return base.GetFormattedMethodName();
        }

        public override void Exit(IException e, ITraceThresholdData traceThresholdData)
        {
            if (e != null)
            {
                if (AgentLogger.Instance.Log.IsDebugEnabled)
                {
                    AgentLogger.Instance.Log.DebugFormat("Root tracker exited due to exception. {0}", new object[] { e.ExceptionType });
                }

                // The stack trace is generated from the wrapped tracker before the base exit runs.
                rootTracker.GenerateStackTrace();
            }

            base.Exit(e, traceThresholdData);
        }

        public override StackTraceTypes GetTraceType(IConfigurationManager configManager)
        {
            StackTraceTypes traceType = base.GetTraceType(configManager);

            if (rootTracker == null || configManager == null)
            {
                return traceType;
            }

            IAPMApplicationConfig currentConfig = configManager.GetCurrentConfig<IAPMApplicationConfig>();
            
            IBackgroundTransactionConfig backgroundTransactionConfig = configManager.GetCurrentConfig<IBackgroundTransactionConfig>();
            
            // Both configs must be present; otherwise only the base flags are returned.
            if (currentConfig != null && backgroundTransactionConfig != null)
            {
                // RTThreshold is set when a background transaction exceeds TraceThreshold, or when
                // any transaction exceeds STT. For example, with STT 2000 and TraceThreshold 500,
                // a 700 ms background request is flagged but a 700 ms foreground one is not.
                if ((isBackgroundTransaction && Duration.TotalMilliseconds > backgroundTransactionConfig.TraceThreshold) || Duration.TotalMilliseconds > currentConfig.STT)
                {
                    traceType |= StackTraceTypes.RTThreshold;
                }
            }

            return traceType;
        }

        public void SetResponseStatus(int statusCode)
        {
            // Forwarded only when the wrapped tracker is an IHttpTracker; otherwise the status is
            // silently dropped.
            IHttpTracker httpTracker = rootTracker as IHttpTracker;

            if (httpTracker != null)
            {
                httpTracker.SetResponseStatus(statusCode);
            }
        }
    }
}
