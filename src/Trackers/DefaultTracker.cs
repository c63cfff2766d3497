/*
 * Times one traced method call, collects the calls it makes as child trackers, and turns its
 * timing into metrics for the whole application and for the transaction it belongs to. The
 * constructor stamps the start time and sets up the parameter stores and a connection builder.
 * Finish stamps the end time and duration, which TrackMetric and TrackComponent later read.
 * ConstructComponent is meant to run before TrackComponent, since it replaces the placeholder
 * component info with one derived from the connection builder. Stack traces are kept per key in a
 * dictionary that GenerateStackTrace fills, GetTrace reads, and Release empties and drops.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.StackTraces;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.Metrics;
using DotNetAgent.Util.StackTraces;
using DotNetAgent.Trackers.ConnectionBuilders;
using System;
using System.Collections.Generic;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Trackers
{
    /// <summary>
    /// Metrics are written to the manager active at reporting time
    /// (MetricsController.ActiveMetricManager), not to the metric manager given to the constructor,
    /// which this class only hands to its base.
    /// </summary>
    public class DefaultTracker : BaseTracker
    {
        /// <summary>
        /// Holds captured frames under two keys: err_st for an exception's stack and stacktrace for
        /// a stack taken where the tracker ran. Both lists are created in the constructor, so
        /// GenerateStackTrace can clear and refill them without checking for a missing key.
        /// </summary>
        protected Dictionary<string, List<Object>> stTraces = new Dictionary<string, List<object>>();

		/// <summary>
        /// Creates an instance of DefaultTracker
        /// </summary>
        public DefaultTracker(ISequence sequence, IJointPointSignature signature, IMetricManager metricManager) : base(sequence, signature, metricManager)
        {
            // The start time is taken before the rest of setup, and Finish later subtracts it to
            // get the duration.
            StartTime = DateTime.UtcNow;
            stTraces["err_st"] = new List<object>();
            stTraces["stacktrace"] = new List<object>();
            // Reads the current configuration once, so the CPU-time setting stays fixed for the
            // life of this tracker.
            InitializeInfo();
			if(AgentLogger.Instance.Log.IsDebugEnabled) AgentLogger.Instance.Log.DebugFormat("Start tracker: {0}", signature.MethodName);
        }

		/// <summary>
		/// Copied from the application config at construction. When true, the tracker with no
		/// parent also reports its CPU time.
		/// </summary>
		protected bool enablePerformanceData = false;
		
        /// <summary>
        /// To initialize metric transaction information
        /// </summary>
        private void InitializeInfo()
        {
            // Starts with the signature's component name, marked as not external.
            // ConstructComponent may later replace it with details from the connection builder.
            ComponentInfo = new ComponentInfo(Signature.ComponentName, false, false);
            enablePerformanceData = DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CPUTimeCaptureEnabled;
            CustomParams = new Dictionary<string, string>();
            AppParams = new Dictionary<string, IAppParamData>();
            AdditionalDataList = new List<IAdditionalData>();
            // The builder only holds the signature at this point. Nothing is built until
            // ConstructComponent runs.
            ConnectionInfoBuilder = new ConnectionInfoBuilder(Signature);
        }

        /// <summary>
        /// Indicates whether this tracker has metric to report
        /// </summary>
        public override bool HasMetricToReport
        {
            get { return true; }
        }

        /// <summary>
        /// Unique ID to identify a tracker in containers
        /// </summary>
        public override object UniqueId
        {
            // Uses the base class's ThisObjectForTracker. The HTTP subclass overrides this and
            // returns its request URL instead.
            get { return ThisObjectForTracker; }
        }

        /// <summary>
        /// Adds the finished child to its parent
        /// Update the child duration
        /// </summary>
        public override void ChildTrackerFinished(ITracker childTracker, IAPMApplicationConfig agentConfig)
        {
            // Child time is summed before any duplicate check. A child that is merged as a loop
            // repeat or counted as recursion therefore still adds to this tracker's child
            // duration.
            ChildDuration += childTracker.Duration;
            if(AgentLogger.Instance.Log.IsDebugEnabled) AgentLogger.Instance.Log.DebugFormat("ChildTracker {0}, duration {1}", childTracker.GetType().ToString(), ChildDuration);

            if (Children == null)
            {
                // Children is created lazily, when the first child finishes.
                Children = new List<ITracker>();
            }

            // Recursion case: when this tracker matches the child, only the depth is carried up
            // (the child's count plus one), and the child is not stored.
            if(agentConfig.EnableRecursiveDetection && CompareTo(childTracker)) 
            {
                RecursiveCount = childTracker.RecursiveCount + 1;

            } 
            else if(agentConfig.EnableLoopDetection && FirstChild != null && FirstChild.CompareTo(childTracker)) 
            {
                // call occurred more than once
                FirstChild.LoopCount ++;
                // The repeat's time is folded into the stored child, so one merged entry stands
                // for all consecutive calls.
                FirstChild.AddDuration(childTracker);
            } 
            else 
            {
                // Otherwise the child is stored and becomes the comparison target for the next
                // child. FirstChild is reassigned on every add, so only back-to-back repeats
                // merge. For example, children A, A, B are stored as two entries, with A's
                // LoopCount raised by one, while A, B, A are stored as three entries.
                FirstChild = childTracker;
                Children.Add(childTracker);
            }
        }

        /// <summary>
        /// Finishes all the parent child operations 
        /// </summary>
        public override void Finish(ITraceThresholdData traceThresholdData)
        {
			if(ParentTracker == null && enablePerformanceData)
			{
			}
            // TrackMetric and TrackComponent read Duration, so Finish must run before them.
            EndTime = DateTime.UtcNow;
            Duration = EndTime - StartTime;
            if(AgentLogger.Instance.Log.IsDebugEnabled) AgentLogger.Instance.Log.DebugFormat("Finish tracker: {0}, duration {1}", Signature.MethodName, Duration.TotalMilliseconds);
        }

        public override void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
            // Any failure while recording is logged and not rethrown to the caller.
            try {
                if(AgentLogger.Instance.Log.IsDebugEnabled) AgentLogger.Instance.Log.DebugFormat("----------Track metric for global metric BEGIN ----------{0}", (long) Duration.TotalMilliseconds);
                IMetricManager metricManager = MetricsController.ActiveMetricManager;			
                IMetricData compositeMetricData = null;
                // Background and web transactions record into separate global composite metrics.
                if(rootTracker.IsBackgroundTransaction)
                    compositeMetricData = metricManager.GetMetric(GlobalMetrics.Instance.I_BG_COMPOSITE, config).MetricData;
                else
                    compositeMetricData = metricManager.GetMetric(GlobalMetrics.Instance.I_COMPOSITE, config).MetricData;

                // An errored transaction records one error instead of a duration, and only the
                // root tracker records it. Nested trackers add nothing to the global metric here.
                if (rootTracker.HasError)
                {
                    if (IsRootTracker)
                    {
                        (compositeMetricData as IErrorMetricData).RecordError();
                        if(AgentLogger.Instance.Log.IsDebugEnabled) AgentLogger.Instance.Log.DebugFormat("Error recorded...! {0}", compositeMetricData.ToString());
                    }
                }
                // The duration is recorded once as well, by the root tracker: nested trackers
                // only add their components.
                else if (IsRootTracker)
                {
                    compositeMetricData.RecordData((long)Duration.TotalMilliseconds);
                }

                // CPU time and app parameters are recorded only by the tracker that has no parent,
                // and only when the global metric data is composite.
                if (ParentTracker == null && this.enablePerformanceData && compositeMetricData is ICompositeMetricData)
                    (compositeMetricData as ICompositeMetricData).RecordPerformanceData(PerformanceTypeEnum.cputime, (long)CPUTime.TotalMilliseconds);

				if(ParentTracker == null && compositeMetricData is ICompositeMetricData && AppParams.Count > 0)
				{
					// Each app parameter gathered through AddAppParam is handed to the global
					// composite metric.
					foreach(IAppParamData appParamData in AppParams.Values) {
						(compositeMetricData as ICompositeMetricData).RecordAppParameter(appParamData);
					}
                }                
                AgentLogger.Instance.Log.DebugFormat("Global Data recorded... {0}", compositeMetricData.ToString());

                //record transaction
                IMetricData transCompMetricData = null, transDataType = null;
                // The last name segment selects the kind of transaction data. It is apdex for web
                // requests, scored against the configured ApdexT, and bckgrnd for background work.
                String metricLastSegment = "apdex";

                if (rootTracker.IsBackgroundTransaction) {

                    metricLastSegment = "bckgrnd";
                    transDataType = metricManager.MetricDataFactory.CreateBackgroundMetricData(metricLastSegment);

                } else {
                    transDataType = metricManager.MetricDataFactory.CreateApdexMetricData(metricLastSegment, config.ApdexT);
                }
                 // The composite wraps the per-kind data and is the template passed to GetMetric
                 // for the transaction named after the root tracker's sequence.
                 transCompMetricData = metricManager.MetricDataFactory.CreateCompositeMetricData(metricLastSegment, transDataType as IApdexMetricData);
       
                // The metric is keyed by the root's sequence name plus the segment. A null result
                // skips all transaction-level recording.
                IMetric transactionMetric = metricManager.GetMetric(rootTracker.SequenceName, metricLastSegment, transCompMetricData, config);
                if (transactionMetric != null)
                {
                    IMetricData transactionCompositeMetricData = transactionMetric.MetricData;
                    // This follows the same rule as the global metric: only the root records, and
                    // it records either an error or a duration, never both.
                    if (rootTracker.HasError)
                    {
                        if (IsRootTracker) (transactionCompositeMetricData as IErrorMetricData).RecordError();
                    }
                    else if (IsRootTracker) transactionCompositeMetricData.RecordData((long)Duration.TotalMilliseconds);
                    
         
                    if (ParentTracker == null && this.enablePerformanceData && transCompMetricData is ICompositeMetricData)
                        (transactionCompositeMetricData as ICompositeMetricData).RecordPerformanceData(PerformanceTypeEnum.cputime, (long)CPUTime.TotalMilliseconds);

                    AgentLogger.Instance.Log.DebugFormat("MetricData recorded... {0}", transactionCompositeMetricData.ToString());
                    metricManager.GetMetric(transactionMetric.MetricName, transactionMetric.MetricData, config);
                }
                AgentLogger.Instance.Log.Debug("CHECK END...");
				AgentLogger.Instance.Log.Debug("----------Track metric for SEQUNCE metric END ----------");
				AgentLogger.Instance.Log.DebugFormat("Track metric ended {0}",GetType());
            } catch(Exception e) {
                AgentLogger.Instance.Log.ErrorFormat("Exception at Default Tracker Track metric: {0}, {1} ",e.Message,e.StackTrace);
            }
        }

        public override void TrackComponent(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
            try {
                // Errored transactions report no component time at all. This matches TrackMetric,
                // which records only an error for them.
                if (rootTracker.HasError) return;
                
                IMetricManager metricManager = MetricsController.ActiveMetricManager;

                IMetricData compositeMetricData = null;
                if (!rootTracker.IsBackgroundTransaction)
                    compositeMetricData = metricManager.GetMetric(GlobalMetrics.Instance.I_COMPOSITE, config).MetricData;
                else
                    compositeMetricData = metricManager.GetMetric(GlobalMetrics.Instance.I_BG_COMPOSITE, config).MetricData;

                // Support for components enabled
                System.TimeSpan exclusiveDuration = GetExclusiveDuration();

                // The exclusive duration from the base class is recorded against this tracker's
                // component and connection info. It is recorded twice: once in the global
                // composite and once in the transaction composite looked up below.
                if (compositeMetricData != null)
                {
                    // Record metric for application level composite global metric instance
                    (compositeMetricData as ICompositeMetricData)?.RecordCompMetricData((long)exclusiveDuration.TotalMilliseconds, this.ComponentInfo, this.ConnectionInfo);
                }

                //record transaction
                IMetricData transCompMetricData = null, transDataType = null;
                String metricLastSegment = "apdex";

                // The transaction metric is looked up the same way as in TrackMetric, so component
                // data lands in the same sequence metric.
                if (rootTracker.IsBackgroundTransaction)
                {

                    metricLastSegment = "bckgrnd";
                    transDataType = metricManager.MetricDataFactory.CreateBackgroundMetricData(metricLastSegment);

                }
                else
                {
                    transDataType = metricManager.MetricDataFactory.CreateApdexMetricData(metricLastSegment, config.ApdexT);
                }
                transCompMetricData = metricManager.MetricDataFactory.CreateCompositeMetricData(metricLastSegment, transDataType as IApdexMetricData);

                IMetric transactionMetric = metricManager.GetMetric(rootTracker.SequenceName, metricLastSegment, transCompMetricData, config);
                if (transactionMetric != null)
                {
                    // Metric data that is not composite is skipped without logging.
                    var transactionCompositeMetricData = transactionMetric.MetricData as ICompositeMetricData;
                    if (transactionCompositeMetricData != null) transactionCompositeMetricData.RecordCompMetricData((long)exclusiveDuration.TotalMilliseconds, this.ComponentInfo, this.ConnectionInfo);
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception occured while executing default TrackComponent. {0}", e.Message);
            }
        }

        /// <summary>
        /// This class records nothing for errors here.
        /// </summary>
        public override void TrackError(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
        }

        /// <summary>
        /// To release the tracker
        /// </summary>
        public override void Release()
        {
            // After Release the dictionary is null, so GenerateStackTrace and GetTrace are not to
            // be called on a released tracker.
            if (stTraces != null) { stTraces.Clear(); stTraces = null; }
            base.Release();
        }

        /// <summary>
        /// Generate the stack trace and create json trace for agent db
        /// </summary>
        public override void GenerateStackTrace()
        {
            IStackTrace stackTrace;
            // With no exception, a fresh model of the current stack is taken, capped at
            // MAX_STACK_FRAME_COUNT frames. With an exception, that exception's own stack model is
            // used.
            if (Exception == null)
            {
                stackTrace = new StackTraceModel(BasicTypesConstants.MAX_STACK_FRAME_COUNT);
            }
            else
                stackTrace = Exception.StackTraceModel;

            // Only the two keys created in the constructor are passed, so the indexer in the
            // private overload finds a list.
            GenerateStackTrace(stackTrace, Exception != null ? "err_st" : "stacktrace");
        }

        /// <summary>
        /// To get the stack trace
        /// </summary>
        public override Object GetTrace(string key)
        {
            List<object> list = null;

            // For a known key, the result is a new list of at most MAX_STACK_FRAME_COUNT entries
            // taken from the start. A stored list shorter than the cap comes back in full.
            if (stTraces.TryGetValue(key, out list) )
            {
                int range = BasicTypesConstants.MAX_STACK_FRAME_COUNT;
                range = Math.Min(stTraces[key].Count, range);
                return list.GetRange(0, range);
            }
            else
            {
                AgentLogger.Instance.Log.DebugFormat("Trace for {0} is null", key);
            }
            // Reached only for an unknown key, where TryGetValue has left list null, so the caller
            // receives null.
            return list;
        }

        /// <summary>
        /// Assemble all the stack trace according to the key
        /// </summary>
        private void GenerateStackTrace(IStackTrace st, string traceKey)
        {
            // Each call replaces the earlier trace for that key rather than appending to it.
            stTraces[traceKey].Clear();
            stTraces[traceKey].AddRange(st.GetJsonMap());
        }


        /// <summary>
        /// To initialize connection and component information
        /// </summary>
        override public void ConstructComponent(IAPMApplicationConfig agentConfig)
        {
            try
            {
                AgentLogger.Instance.Log.DebugFormat("------------------Component construction starts------------------");
                // Connection information building is not based on the agent config and needs to be constructed
                // irrespective of the external agent config as it may also contain the database call details.
                if (this.ConnectionInfoBuilder != null && !this.isComponentBuilt)
                {
                    // The build order is URI, then server (only when external server calls are
                    // enabled), then component. ConnectionInfo, IsExternal and ComponentName are
                    // read only after all three steps have run.
                    this.ConnectionInfoBuilder.BuildUri();
                    // Build server only when external server calls are enabled
                    if (agentConfig.EnableExternalServerCall)
                    {
                        this.ConnectionInfoBuilder.BuildServer();
                    }
                    this.ConnectionInfoBuilder.BuildComponent();
                    this.ConnectionInfo = this.ConnectionInfoBuilder.ConnectionInfo;
                    bool isExternal = this.ConnectionInfoBuilder.IsExternal;
                    // From here on, the component name and the external flag come from the builder
                    // instead of the signature.
                    this.ComponentInfo = new ComponentInfo(this.ConnectionInfoBuilder.ComponentName, isExternal, false);
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at Construct in DefaultTracker.. {0}, st: {1}", e.Message, e.StackTrace);
            }
            finally
            {
                // This is set in finally, so a failed build is not retried on later calls, and
                // ComponentInfo keeps whatever value it had.
                this.isComponentBuilt = true;
                AgentLogger.Instance.Log.DebugFormat("------------------Component construction ends------------------");
            }

        }

        /// <summary>
        /// Get the stack trace type
        /// </summary>
        public override StackTraceTypes GetTraceType(IConfigurationManager configManager)
        {
            // This class never requests a stack trace type.
            return StackTraceTypes.None;
        }

        /// <summary>
        /// To add custom parameters from application
        /// </summary>
        /// <param name="parameterKey"></param>
        /// <param name="parameterValue"></param>
        public override void AddCustomParam(String parameterKey, String parameterValue)
        {
            // The limit is checked before adding and uses greater-than, so an add is still
            // accepted when the count equals the limit.
            if (CustomParams.Count > BasicTypesConstants.API_CUSTOM_PARAMETERS_LIMIT) return;
            
            // Null or empty keys and values are dropped, and an existing key keeps its first
            // value.
            if (!string.IsNullOrEmpty(parameterKey) && !string.IsNullOrEmpty(parameterValue))
                if (!CustomParams.ContainsKey(parameterKey)) CustomParams.Add(parameterKey, parameterValue);
        }

        /// <summary>
        /// To add app parameter from application
        /// </summary>
        /// <param name="paramType"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public override void AddAppParam(String paramType, String key, object value)
        {
			try {
                // Uses the same before-add, greater-than limit check as AddCustomParam.
                if (AppParams.Count > BasicTypesConstants.API_APP_PARAMETERS_LIMIT_PER_SEQUENCE) return;

                // Key and type together form the entry id. For example, key orders with type count
                // gives orders-count, so the same key under two types is kept as two entries.
                String id = string.Format("{0}-{1}", key, paramType);
				if (!string.IsNullOrEmpty(id)) {
					IAppParamData appParamData = null;
					// Repeated calls with the same id reuse one entry and add each value to it.
					if (!AppParams.ContainsKey(id)) {
						appParamData = new AppParamData(paramType, key);
						AppParams.Add(id, appParamData);
					} else {
						appParamData = AppParams[id];
					}
					
					AgentLogger.Instance.Log.ErrorFormat("Added app param..");
					// The value is converted to double. A value that cannot convert throws here,
					// after any new entry has already been stored, and the exception is logged by
					// the catch below.
					appParamData.AddValue(Convert.ToDouble(value));
				}
            }
			catch(Exception e) {
                AgentLogger.Instance.Log.ErrorFormat("ex: {0}", e.ToString());
			}
        }
    }
}
