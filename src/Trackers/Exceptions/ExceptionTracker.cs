/*
 * Tracks one captured exception as a tracker inside a sequence, building on the HTTP request
 * tracker. It records the error into two composite metrics: the global or background one, and the
 * per-transaction apdex or background one. It also marks the component as failed, bumps the
 * exception counters, and appends a log entry to the trace's "loginfo" list. ErrorInfo is built
 * once in the constructor and reused for every metric recording.
 */
using System;
using System.Collections.Generic;
using BT = DotNetAgent.BasicTypes;
using M = DotNetAgent.Metrics;

using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using DotNetAgent.BasicTypes.Trackers.Exceptions;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Metrics;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.Trackers.http;
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Metrics;

namespace DotNetAgent.Trackers.Exceptions
{    
    public class ExceptionTracker : HttpRequestTracker, IExceptionTracker
    {
        public IErrorInfo ErrorInfo { get; private set; }
        public ExceptionTracker(ISequence sequence, IJointPointSignature signature, IMetricManager metricManager, IException exception) 
            : base(sequence, signature, metricManager)
        {
            AgentLogger.Instance.Log.Debug("Exception Tracker Created.");
            Exception = exception;
            // The exception must not be null, because its type and level are read right away.
            ErrorInfo = new ErrorInfo(Exception.ExceptionType, Exception.ExceptionLevel);
        }

        public override void TrackError(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
            try
            {
                IMetricManager metricManager = MetricsController.ActiveMetricManager;
                BasicTypes.Metrics.IMetricData compositeMetricData = null;

                // Background transactions record into the background composite, so their errors
                // are counted apart from web transactions.
                if (!rootTracker.IsBackgroundTransaction)
                    compositeMetricData = metricManager.GetMetric(GlobalMetrics.Instance.I_COMPOSITE, config).MetricData;
                else
                    compositeMetricData = metricManager.GetMetric(GlobalMetrics.Instance.I_BG_COMPOSITE, config).MetricData;

                if (compositeMetricData != null)
                {
                    var composite = compositeMetricData as BT.Metrics.ICompositeMetricData;
                    // Metric data that is not composite is ignored.
                    if (composite != null)
                        composite.RecordErrorMetricData(ErrorInfo);
                }

                // Transaction Error Rate
                IMetricData compositeApdexMetric = null;
                IMetricData apdexMetricData = null;
                string metricLastSegment = "apdex";
                // The last segment sets both the metric key and the kind of data. It is "bckgrnd"
                // for background work; otherwise it is "apdex" using the config's ApdexT.
                if (rootTracker.IsBackgroundTransaction)
                {
                    metricLastSegment = "bckgrnd";
                    apdexMetricData = metricManager.MetricDataFactory.CreateBackgroundMetricData(metricLastSegment);
                }
                else
                    apdexMetricData = metricManager.MetricDataFactory.CreateApdexMetricData(metricLastSegment, config.ApdexT);
                // The apdex or background data is wrapped in a composite and passed to GetMetric
                // with the sequence name and segment, so the error lands under this transaction's
                // own metric.
                compositeApdexMetric = metricManager.MetricDataFactory.CreateCompositeMetricData(metricLastSegment, apdexMetricData as BasicTypes.Metrics.IApdexMetricData);

                var apdexMetric = metricManager.GetMetric(rootTracker.SequenceName, metricLastSegment, compositeApdexMetric, config);
                var compositeMetricDataApdex = apdexMetric.MetricData as BasicTypes.Metrics.ICompositeMetricData;
                if (compositeMetricDataApdex != null)
                {
                    compositeMetricDataApdex.RecordErrorMetricData(ErrorInfo); // Total error count
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception occured in TrackError. {0}", e.Message);
            }
        }
        
        public override void ConstructComponent(IAPMApplicationConfig agentConfig)
        {
            base.ConstructComponent(agentConfig);
            if(ComponentInfo != null)
            {
                // Failed is set after the base has built the component, so this tracker's
                // component is reported as failed.
                ComponentInfo.IsFailed = true;
            }
        }

        public override void IncrementTrackerCount(ITrackerCountData trackerCountData)
        {
            base.IncrementTrackerCount(trackerCountData);
            // This count is added on top of whatever the base increments.
            trackerCountData.TotalExceptionCount++;
        }

        /// <summary>
        /// Unlike other trackers this always returns a map; an error with no stack trace model,
        /// such as one sent through the API, leaves it empty.
        /// </summary>
        public override object CallerInfo()
        {
            Dictionary<string, object> jsonStoreObject = new Dictionary<string, object>();
            if (Exception.StackTraceModel != null)
                jsonStoreObject.Add("exception_st", Exception.StackTraceModel.GetJsonMap());
            return jsonStoreObject;
        }

        public override void Finish(ITraceThresholdData traceThresholdData)
        {
            // The count is added before base.Finish, so the threshold data already includes this
            // exception.
            traceThresholdData.ExceptionCount += 1;
            base.Finish(traceThresholdData);
        }

        public override void GetTraceJsonMap(IDictionary<string, object> traceDataMap)
        {
            try
            {
                base.GetTraceJsonMap(traceDataMap);
                // The list is created only when no earlier writer has added one; otherwise entries
                // are appended to the existing list.
                if (!traceDataMap.ContainsKey("loginfo"))
                    traceDataMap["loginfo"] = new List<object>();
                List<object> lerrorsList = traceDataMap["loginfo"] as List<object>;
                // If something other than List<object> is stored under the key, nothing is added.
                if (lerrorsList != null)
                {
                    // Once the list holds more than MAX_LOG_INFO_COUNT entries, further exceptions
                    // are left out of the trace. An exception with no message is also left out.
                    if (lerrorsList.Count > BasicTypesConstants.MAX_LOG_INFO_COUNT)
                        return;
                    if (string.IsNullOrEmpty(Exception.Message))
                        return;

                    Dictionary<string, object> logerDataMap = new Dictionary<string, object>();

                    // This is the start time in milliseconds since baseTime; a start 1.5 s after
                    // it gives 1500.
                    logerDataMap["time"] = (long)(this.StartTime - baseTime).TotalMilliseconds;
                    logerDataMap["level"] = Exception.ExceptionLevel.ToUpper();
                    logerDataMap["err_clz"] = Exception.ExceptionType;

                    // A stack trace model with no frames is left out rather than sent empty.
                    if (Exception.StackTraceModel != null && Exception.StackTraceModel.Frames.Count > 0)
                        logerDataMap["st"] = Exception.StackTraceModel.GetJsonMap();

                    logerDataMap["str"] = Exception.Message;

                    lerrorsList.Add(logerDataMap);

                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at ExceptionTracker GetJsonMap.. {0}, {1}", e.Message, e.StackTrace);
            }
        }
    }

}
