/*
 * Holds the agent's runtime configuration and serves it through several narrower interfaces.
 * Values arrive by three routes. Initialize reads a property file, applies defaults and then calls
 * UpdateFromFile. UpdateConfiguration(Hashtable) overlays keys sent as a map, and
 * UpdateConfiguration(IConfig) copies another configuration object. Several thresholds are stored
 * raw and scaled by 1000 in their getters, and the tracking interval is multiplied by a sampling
 * factor set through UpdateMultiplier, so copying and reporting code must undo or keep those
 * conversions. The file reader kept in agentConfigProp is read again by SetDebugModeConfig at the
 * end of each successful update, and three dictionary properties export snapshots of the current
 * values.
 */
using System;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using WelreRel.DotNetAgent.BasicTypes.Logging;
using System.Collections;
using System.Collections.Specialized;
using DotNetAgent.Util;
using WelreRel.DotNetAgent.Logging;
using System.IO;
using System.Collections.Generic;

namespace DotNetAgent.Config
{
    /// <summary>
    /// One object backs every configuration interface listed here, so callers holding any of those
    /// interfaces see the same values, and an update through one route is visible through all of
    /// them.
    /// </summary>
    public class APMApplicationConfig : IAPMApplicationConfig, ISequenceTrackConfig, ISqlConfig, IAgentLogConfig, IAgentPreformanceConfig, IHttpConfig, IAgentSettingsConfig, IConfig
    {
        public const string CLOUD_LOG_DIR = "EvsavoAPMInsight";
        public const string HOME = "HOME";
        public const string LOGFILES = "LogFiles";

        /// <summary>
        /// True only when Initialize found the file at the path it was given. An instance built by
        /// copying stays false, and neither UpdateConfiguration overload sets it.
        /// </summary>
        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Filled from the file with an empty default, replaced by the application.name key of a
        /// server map, or copied from another configuration.
        /// </summary>
        public string ApplicationName { get; private set; }
		public bool Secure { get; private set; }
        public string ApmInsightPkg { get { return string.Empty; } }

        /// <summary>
        /// Reader for the most recently read property file. It stays null in an instance built by
        /// copying until a file is read, and while it is null SetDebugModeConfig and
        /// SetDefaultConfig return without changing anything.
        /// </summary>
        private PropertyFileReader agentConfigProp = null;
        /// <summary>
        /// apdexT, stt, sqlTraceT and trackMetricInterval hold values exactly as the file or server
        /// map gives them; their public getters multiply by 1000, and the copy path divides by 1000
        /// to get back to this raw form.
        /// </summary>
        private float apdexT;
        private float stt;
        private float sqlTraceT;
        private float trackMetricInterval;
        /// <summary>
        /// Base interval before the sampling multiplier is applied;
        /// TransactionTrackingRequestInterval returns this times samplingFactorMultiplier.
        /// </summary>
        private int transactionTrackingRequestInterval;
        private readonly object syncObj = new object();
        /// <summary>
        /// Set only by Initialize; HiddenConfigMap uses it to read the file again, while
        /// UpdateConfiguration(string) reads its own argument and does not change this path.
        /// </summary>
        private string confFile = string.Empty;
        /// <summary>
        /// Starts at 1 so the tracking interval equals its base value until UpdateMultiplier is
        /// given a different factor.
        /// </summary>
        private int samplingFactorMultiplier = 1;

        /// <summary>
        /// Builds the configuration from a property file, falling back to built-in defaults for any
        /// key the file lacks or for every key when the file does not exist.
        /// </summary>
        public APMApplicationConfig(string confFile)
        {
            Initialize(confFile);
        }

        /// <summary>
        /// Builds the configuration by copying another object. No file reader exists on this path,
        /// so the SetDebugModeConfig call inside the copy returns at once and the multiplier stays
        /// at 1.
        /// </summary>
        public APMApplicationConfig(IAPMApplicationConfig agentConfig)
        {
            UpdateConfiguration(agentConfig);
        }

        /// <summary>
        /// Scales the stored value by 1000; a file value of 0.5 for apdex.threshold reads back here
        /// as 500.
        /// </summary>
        public float ApdexT
        {
            get { return apdexT * 1000; }
            private set { apdexT = value; }
        }

        public bool IsSTEnabled { get; private set; }

        /// <summary>
        /// The setter stores its argument raw while the getter scales it, so assigning 2 makes STT
        /// read 2000, and writing back a value just read would multiply it by 1000 again.
        /// </summary>
        public float STT
        {
            get { return stt * 1000; }
            set { stt = value; }
        }
        /// <summary>
        /// Not scaled: it is raw apdexT times the ratio constant, so its result is in the same unit
        /// as the stored stt, which is why Initialize can pass it straight in as the default for
        /// transaction.trace.threshold.
        /// </summary>
        public float ApdexSTT { get { return (apdexT * BasicTypesConstants.TRACE_APDEX_RATIO); } }
        public bool CanCaptureSql { get; private set; }

        /// <summary>
        /// Only the copy path sets this; neither the file nor a server map supplies it here.
        /// </summary>
        public bool CanRemoveQueryLiterals { get; private set; }
        /// <summary>
        /// Same scaling as STT: the setter stores raw, the getter returns the stored value times
        /// 1000.
        /// </summary>
        public float SqlTraceT
        {
            get { return sqlTraceT * 1000; }
            set { sqlTraceT = value; }
        }
        public bool ShowAbnormalQueries { get; private set; }
        /// <summary>
        /// Not read from the file or a server map; only the copy path or an outside caller sets it.
        /// </summary>
        public int AgentInstanceId { get; set; }
        public int AgentServerPort { get; private set; }
        public string[] TracingIncludedPackages { get; private set; }
        public bool BackgroundTransaction { get; set; }
        public string LogLevel { get; private set; }

        /// <summary>
        /// Comes from apminsight.log.dir in the file or from a copied configuration; a server map
        /// does not change it.
        /// </summary>
        public string LogDir { get; private set; }

        /// <summary>
        /// Returns the stored polling interval times 1000; a file value of 60 reads here as 60000.
        /// </summary>
        public float TrackMetricInterval
        {
            get { return trackMetricInterval * 1000; }
            private set { trackMetricInterval = value; }
        }

        //Whether user has enabled/disabled agent side GC collection
        public bool EnableGCCollect { get; private set; }

        //	Whether user has enabled/disabled logs
        public bool EnableLogs { get; private set; }

        public bool EnableErrorTracking { get; private set; }

        public int GCCollectInterval { get; private set; }

        /// <summary>
        /// Example: a base of 10 with a multiplier of 3 reads as 30; the copy path divides by the
        /// source's multiplier to store 10 again.
        /// </summary>
        public int TransactionTrackingRequestInterval
        {
            get { return samplingFactorMultiplier * transactionTrackingRequestInterval; }
        }

        public int MetricCollectionThreshold { get; private set; }
        public int MetricCollectionRestInterval { get; private set; }

        public int TraceCollectionThreshold { get; private set; }
        public int TraceCollectionRestInterval { get; private set; }

        public bool EnableMetricTraceCollectionOptimisation { get; private set; }

        public int MetricStoreBucketSize { get; private set; }
        public int TransactionStoreBucketSize { get; private set; }

        public int BgMetricStoreBucketSize { get; private set; }

        public int DbMetricStoreBucketSize { get; private set; }

        public bool DisableFinishSequence { get; private set; }

        public string TransactionSkipListening { get; private set; }

        public string ExceptionsIgnoreList { get; private set; }

        public bool TransactionTraceSqlParameterize { get; private set; }

        public bool IgnoreExceptionTransactions { get; private set; }

        /// <summary>
        /// Read from the file and from a server map, but the copy path does not carry it over.
        /// </summary>
        public bool DirectCommunication { get; private set; }

        public bool RecordHttpParams { get; private set; }

        public string IgnoreKeys { get; private set; }

        public int MaxMonitors { get; private set; }

        public bool TidyUrlPattern { get; private set; }

        public bool NormalizeSeqInAppThread { get; private set; }

        public bool UseRequestUrlEnabled { get; private set; }

        public bool DebugModeEnabled { get; private set; }

        /// <summary>
        /// debug polling interval in seconds
        /// </summary>
        public long DebugModeInterval { get; private set; }

        public int CallStackSize { get; private set; }
        public bool StartUpDebugEnabled { get; private set; }

        /// <summary>
        /// Read from the file and from a server map, but the copy path does not carry it over.
        /// </summary>
        public bool InstrumentNativeApps { get; private set; }

        public bool EnableExternalServerCall { get; private set; }
        public bool EnablePrependMethodType { get; private set; }

        public long ComponentTraceThreshold { get; private set; }

        public bool EnableHttpCodeTracking { get; private set; }

        /// <summary>
        /// Has a public setter, yet SetDebugModeConfig overwrites it from the file's
        /// protected.debug.enabled key, default false, whenever a reader exists.
        /// </summary>
        public bool ProtectedDebugMode { get; set; }

        /// <summary>
        /// Set only by UpdateFromFile; neither a server map nor the copy path changes it.
        /// </summary>
        public bool WebTransactionRedirectionTrackingEnabled { get; set; }

        /// <summary>
        /// Always set by SetDebugModeConfig or SetDefaultConfig from the file reader, so a value
        /// given through a server map lasts only until SetDebugModeConfig runs with a reader.
        /// </summary>
        public bool EnableTraceDropping { get; private set; }
        public long CPUTimeThreshold { get; private set; }

        public bool CPUTimeCaptureEnabled { get; private set; }

        public bool TransactionTraceDuplicate { get; private set; }

        public int TraceCollectionThresholdMin { get; private set; }

        public bool ThreadProfilingEnabled { get; private set; }
        public int ThreadProfilingDurationInSec { get; private set; }
        public int ThreadSamplingIntervalInSec { get; private set; }

        public int ProfilingStackTraceDepth { get; private set; }
        public int ProfilingTopMethodCount { get; private set; }

        public bool EnableRecursiveDetection { get; private set; }
        public bool EnableLoopDetection { get; private set; }

        public int MinimumTrackerDuration { get; private set; }

        public bool DistributedTracingEnabled { get; set; }
        public bool EnableAgent { get; private set; }

        /// <summary>
        /// A new dictionary is built on each read, so it is a snapshot; changing it does not change
        /// this configuration. CPUTimeThreshold and ComponentTraceThreshold are reported as stored,
        /// without the times-1000 scaling used elsewhere.
        /// </summary>
        public Dictionary<string, object> ServerConfigMap
        {
            get
            {
                return new Dictionary<string, object>()
                {
                    {"webtransaction.trace.input.params.record", RecordHttpParams},
                    {"webtransaction.trace.input.params.ignore", IgnoreKeys},
                    {"apminsight.log.level", LogLevel},
                    {"cputime.threshold", CPUTimeThreshold},
                    {"cputime.capture.enabled", CPUTimeCaptureEnabled},
                    {"component.trace.threshold", ComponentTraceThreshold}
                };
            }
        }

        /// <summary>
        /// Built fresh on each read. apdex, trace and SQL stack trace thresholds are reported raw,
        /// in the form the file uses, while the tracking interval is reported after the sampling
        /// multiplier, so a base of 10 with multiplier 3 appears as 30.
        /// </summary>
        public Dictionary<string, object> AgentConfigMap
        {
            get
            {
                return new Dictionary<string, object>()
                {
                    {"apdex.threshold", apdexT},
                    {"sql.capture.enabled", CanCaptureSql},
                    {"transaction.trace.enabled", IsSTEnabled},
                    {"transaction.trace.threshold", stt},
                    {"transaction.trace.sql.parametrize",TransactionTraceSqlParameterize},
                    {"transaction.trace.sql.stacktrace.threshold", sqlTraceT},
                    {"transaction.tracking.request.interval", TransactionTrackingRequestInterval },
                    {"enable.logs", this.EnableLogs },
                    {"apminsight.log.dir", this.LogDir },
                    {"metric.collection.threshold", MetricCollectionThreshold },
                    {"metric.collection.rest.interval", MetricCollectionRestInterval },
                    {"disable.finish.sequence", DisableFinishSequence},
                    {"ignore.exception.transactions", IgnoreExceptionTransactions},
                    {"show.abnormal.queries", ShowAbnormalQueries},
                    {"instrument.native.apps", InstrumentNativeApps },
                    { "debug.mode.enabled", DebugModeEnabled },
                    { "debug.mode.interval", DebugModeInterval },
                    { "transaction.trackerstore.size", CallStackSize },
                    { "thread.profiling.enabled", ThreadProfilingEnabled },
                    { "thread.profile.duration", ThreadProfilingDurationInSec },
                    { "thread.sampling.interval", ThreadSamplingIntervalInSec },
                    { "profiling.stacktrace.depth", ProfilingStackTraceDepth },
                    { "profiling.top.method.count", ProfilingTopMethodCount },
                    { "enable.loop.detection", EnableLoopDetection },
                    { "enable.recursive.detection", EnableRecursiveDetection },
                    { "minimum.tracker.duration", MinimumTrackerDuration },
                    { "startup.debug.enabled", StartUpDebugEnabled }
                };
            }
        }

        /// <summary>
        /// Reports only the keys the file currently contains, each paired with the value held in
        /// memory now rather than the text in the file, so a key later overridden by a server map
        /// shows the server's value.
        /// </summary>
        public Dictionary<string, object> HiddenConfigMap
        {
            get
            {
                // Reading the file again replaces the stored reader, so later SetDebugModeConfig
                // calls see the new file contents, although no property value is refreshed here.
                if (File.Exists(confFile))
                    agentConfigProp = PropertyFileReader.ReadFromFile(confFile);

                // A copied instance has no reader, so no key of the file is reported.
                if (agentConfigProp == null)
                    return new Dictionary<string, object>();

                Dictionary<string, object> hiddenMap = new Dictionary<string, object>();
                // agent.polling.interval is reported as the raw stored interval, not the
                // times-1000 value the TrackMetricInterval property returns.
                if (agentConfigProp.Properties.ContainsKey("agent.polling.interval"))
                    hiddenMap["agent.polling.interval"] = trackMetricInterval;
                if (agentConfigProp.Properties.ContainsKey("enable.metric.trace.collection.optimisation"))
                    hiddenMap["enable.metric.trace.collection.optimisation"] = EnableMetricTraceCollectionOptimisation;
                if (agentConfigProp.Properties.ContainsKey("trace.collection.threshold"))
                    hiddenMap["trace.collection.threshold"] = TraceCollectionThreshold;
                if (agentConfigProp.Properties.ContainsKey("trace.collection.rest.interval"))
                    hiddenMap["trace.collection.rest.interval"] = TraceCollectionRestInterval;
                if (agentConfigProp.Properties.ContainsKey("metricstore.metric.bucket.size"))
                    hiddenMap["metricstore.metric.bucket.size"] = MetricStoreBucketSize;
                if (agentConfigProp.Properties.ContainsKey("transaction.skip.listening"))
                    hiddenMap["transaction.skip.listening"] = TransactionSkipListening;
                if (agentConfigProp.Properties.ContainsKey("transaction.tracestore.size"))
                    hiddenMap["transaction.tracestore.size"] = TransactionStoreBucketSize;
                if (agentConfigProp.Properties.ContainsKey("tidy.url.pattern"))
                    hiddenMap["tidy.url.pattern"] = TidyUrlPattern;
                if (agentConfigProp.Properties.ContainsKey("normalize.seq.in.app.thread"))
                    hiddenMap["normalize.seq.in.app.thread"] = NormalizeSeqInAppThread;
                if (agentConfigProp.Properties.ContainsKey("max.monitors.threshold"))
                    hiddenMap["max.monitors.threshold"] = MaxMonitors;
                if (agentConfigProp.Properties.ContainsKey("external.servercall.enabled"))
                    hiddenMap["external.servercall.enabled"] = EnableExternalServerCall;
                if (agentConfigProp.Properties.ContainsKey("enable.error.tracking"))
                    hiddenMap["enable.error.tracking"] = EnableErrorTracking;
                if (agentConfigProp.Properties.ContainsKey("transaction.trace.duplicate"))
                    hiddenMap["transaction.trace.duplicate"] = TransactionTraceDuplicate;
                if (agentConfigProp.Properties.ContainsKey("trace.collection.threshold.min"))
                    hiddenMap["trace.collection.threshold.min"] = TraceCollectionThresholdMin;
                if (agentConfigProp.Properties.ContainsKey("enable.httpcode.tracking"))
                    hiddenMap["enable.httpcode.tracking"] = EnableHttpCodeTracking;
                if (agentConfigProp.Properties.ContainsKey("enable.trace.dropping"))
                    hiddenMap["enable.trace.dropping"] = EnableTraceDropping;
                if (agentConfigProp.Properties.ContainsKey("methodtype.prepend.enabled"))
                    hiddenMap["methodtype.prepend.enabled"] = EnablePrependMethodType;
                if (agentConfigProp.Properties.ContainsKey("exceptions.ignore"))
                    hiddenMap["exceptions.ignore"] = ExceptionsIgnoreList;
                return hiddenMap;
            }
        }

        /// <summary>
        /// A null map resets the multiplier to 1. A map without the tracking interval key leaves
        /// the multiplier unchanged, and a value that cannot be converted to an integer throws out
        /// of this method, because nothing here catches it.
        /// </summary>
        public void UpdateMultiplier(Hashtable multiplierMap)
        {
            if (multiplierMap == null)
            {
                // The reset message is logged only when the multiplier actually changes, so
                // repeated null calls stay silent.
                if (samplingFactorMultiplier != 1)
                    if (AgentLogger.Instance.Log.IsDebugEnabled)
                        AgentLogger.Instance.Log.DebugFormat("SamplingFactor multiplier reset to 1.");
                samplingFactorMultiplier = 1;
            }
            else if (multiplierMap.ContainsKey("transaction.tracking.request.interval"))
            {
                // Example: a value of 4 under this key makes a base interval of 10 read back as 40
                // through TransactionTrackingRequestInterval.
                int multiplier = Convert.ToInt32(multiplierMap["transaction.tracking.request.interval"]);
                if (multiplier != samplingFactorMultiplier)
                {
                    samplingFactorMultiplier = multiplier;
                    if (AgentLogger.Instance.Log.IsDebugEnabled)
                        AgentLogger.Instance.Log.DebugFormat("SamplingFactor multiplier set to " + samplingFactorMultiplier);
                }
            }
        }

        /// <summary>
        /// Overlays only the keys present in the map, so absent keys keep their current values. The
        /// exceptions are external.servercall.enabled, enable.httpcode.tracking and
        /// enable.trace.dropping, which are reset to true when absent. Afterwards
        /// SetDebugModeConfig runs, which can replace the trace dropping flag and CallStackSize
        /// from the file.
        /// </summary>
        public void UpdateConfiguration(Hashtable configMap)
        {
            // A null map changes nothing and also skips the SetDebugModeConfig step at the end.
            if (configMap == null)
            {
                return;
            }
            try
            {
                AgentLogger.Instance.Log.DebugFormat("Updating Configuration for agent config...!");

                if (configMap.ContainsKey("agent.server.port"))
                    AgentServerPort = Convert.ToInt32(configMap["agent.server.port"]);
                if (configMap.ContainsKey("transaction.trace.enabled"))
                    IsSTEnabled = Convert.ToBoolean(configMap["transaction.trace.enabled"]);
                // Stored raw like the file value, with no division by 1000, so STT still reads
                // this value times 1000.
                if (configMap.ContainsKey("transaction.trace.threshold"))
                    stt = Convert.ToSingle(configMap["transaction.trace.threshold"]);
                if (configMap.ContainsKey("application.name"))
                    ApplicationName = Convert.ToString(configMap["application.name"]);
                if (configMap.ContainsKey("apdex.threshold"))
                    apdexT = Convert.ToSingle(configMap["apdex.threshold"]);
                if (configMap.ContainsKey("sql.capture.enabled"))
                    CanCaptureSql = Convert.ToBoolean(configMap["sql.capture.enabled"]);
                if (configMap.ContainsKey("transaction.trace.sql.stacktrace.threshold"))
                    sqlTraceT = Convert.ToSingle(configMap["transaction.trace.sql.stacktrace.threshold"]);
                if (configMap.ContainsKey("apminsight.log.level"))
                    LogLevel = Convert.ToString(configMap["apminsight.log.level"]);
                // Written to the raw field, so a value of 60 makes TrackMetricInterval read 60000.
                if (configMap.ContainsKey("agent.polling.interval"))
                    trackMetricInterval = Convert.ToSingle(configMap["agent.polling.interval"]);
                if (configMap.ContainsKey("enable.gc.collect"))
                    EnableGCCollect = Convert.ToBoolean(configMap["enable.gc.collect"]);
                if (configMap.ContainsKey("gc.collect.interval"))
                    GCCollectInterval = Convert.ToInt32(configMap["gc.collect.interval"]);
                if (configMap.ContainsKey("enable.logs"))
                    this.EnableLogs = Convert.ToBoolean(configMap["enable.logs"]);
                // This sets the base only; the sampling multiplier still applies when
                // TransactionTrackingRequestInterval is read.
                if (configMap.ContainsKey("transaction.tracking.request.interval"))
                    this.transactionTrackingRequestInterval = Convert.ToInt32(configMap["transaction.tracking.request.interval"]);
                if (configMap.ContainsKey("metric.collection.threshold"))
                    MetricCollectionThreshold = Convert.ToInt32(configMap["metric.collection.threshold"]);
                if (configMap.ContainsKey("metric.collection.rest.interval"))
                    MetricCollectionRestInterval = Convert.ToInt32(configMap["metric.collection.rest.interval"]);
                if (configMap.ContainsKey("trace.collection.threshold"))
                    TraceCollectionThreshold = Convert.ToInt32(configMap["trace.collection.threshold"]);
                if (configMap.ContainsKey("trace.collection.rest.interval"))
                    TraceCollectionRestInterval = Convert.ToInt32(configMap["trace.collection.rest.interval"]);
                if (configMap.ContainsKey("enable.metric.trace.collection.optimisation"))
                    EnableMetricTraceCollectionOptimisation = Convert.ToBoolean(configMap["enable.metric.trace.collection.optimisation"]);
                if (configMap.ContainsKey("metricstore.metric.bucket.size"))
                    MetricStoreBucketSize = Convert.ToInt32(configMap["metricstore.metric.bucket.size"]);
                if (configMap.ContainsKey("metricstore.bgmetric.bucket.size"))
                    BgMetricStoreBucketSize = Convert.ToInt32(configMap["metricstore.bgmetric.bucket.size"]);
                if (configMap.ContainsKey("metricstore.dbmetric.bucket.size"))
                    DbMetricStoreBucketSize = Convert.ToInt32(configMap["metricstore.dbmetric.bucket.size"]);
                if (configMap.ContainsKey("transaction.tracestore.size"))
                    TransactionStoreBucketSize = Convert.ToInt32(configMap["transaction.tracestore.size"]);
                if (configMap.ContainsKey("disable.finish.sequence"))
                    DisableFinishSequence = Convert.ToBoolean(configMap["disable.finish.sequence"]);
                if (configMap.ContainsKey("transaction.skip.listening"))
                    TransactionSkipListening = Convert.ToString(configMap["transaction.skip.listening"]);
                if (configMap.ContainsKey("transaction.trace.sql.parametrize"))
                    TransactionTraceSqlParameterize = Convert.ToBoolean(configMap["transaction.trace.sql.parametrize"]);
                if (configMap.ContainsKey("show.abnormal.queries"))
                    ShowAbnormalQueries = Convert.ToBoolean(configMap["show.abnormal.queries"]);
                if (configMap.ContainsKey("ignore.exception.transactions"))
                    IgnoreExceptionTransactions = Convert.ToBoolean(configMap["ignore.exception.transactions"]);
                if (configMap.ContainsKey("direct.communication"))
                    DirectCommunication = Convert.ToBoolean(configMap["direct.communication"]);
                if (configMap.ContainsKey("webtransaction.trace.input.params.ignore"))
                    IgnoreKeys = Convert.ToString(configMap["webtransaction.trace.input.params.ignore"]);
                if (configMap.ContainsKey("webtransaction.trace.input.params.record"))
                    RecordHttpParams = Convert.ToBoolean(configMap["webtransaction.trace.input.params.record"]);
                if (configMap.ContainsKey("tidy.url.pattern"))
                    this.TidyUrlPattern = Convert.ToBoolean(configMap["tidy.url.pattern"]);
                if (configMap.ContainsKey("normalize.seq.in.app.thread"))
                    this.NormalizeSeqInAppThread = Convert.ToBoolean(configMap["normalize.seq.in.app.thread"]);
                if (configMap.ContainsKey("max.monitors.threshold"))
                    MaxMonitors = Convert.ToInt32(configMap["max.monitors.threshold"]);
                if (configMap.ContainsKey("enable.error.tracking"))
                    this.EnableErrorTracking = Convert.ToBoolean(configMap["enable.error.tracking"]);
                // Unlike most keys, a map without this key resets the flag to true instead of
                // leaving the earlier value.
                if (configMap.ContainsKey("external.servercall.enabled"))
                    EnableExternalServerCall = Convert.ToBoolean(configMap["external.servercall.enabled"]);
                else
                    EnableExternalServerCall = true;
                if (configMap.ContainsKey("methodtype.prepend.enabled"))
                    EnablePrependMethodType = Convert.ToBoolean(configMap["methodtype.prepend.enabled"]);
                if (configMap.ContainsKey("instrument.native.apps"))
                    InstrumentNativeApps = Convert.ToBoolean(configMap["instrument.native.apps"]);
                if (configMap.ContainsKey("component.trace.threshold"))
                    ComponentTraceThreshold = Convert.ToInt64(configMap["component.trace.threshold"]);
                if (configMap.ContainsKey("cputime.threshold"))
                    CPUTimeThreshold = Convert.ToInt64(configMap["cputime.threshold"]);
                if (configMap.ContainsKey("cputime.capture.enabled"))
                    CPUTimeCaptureEnabled = Convert.ToBoolean(configMap["cputime.capture.enabled"]);
                if (configMap.ContainsKey("transaction.trace.duplicate"))
                    this.TransactionTraceDuplicate = Convert.ToBoolean(configMap["transaction.trace.duplicate"]);
                if (configMap.ContainsKey("trace.collection.threshold.min"))
                    this.TraceCollectionThresholdMin = Convert.ToInt32(configMap["trace.collection.threshold.min"]);
                // Resets to true when the key is absent, so a map that omits it undoes an earlier
                // false.
                if (configMap.ContainsKey("enable.httpcode.tracking"))
                    this.EnableHttpCodeTracking = Convert.ToBoolean(configMap["enable.httpcode.tracking"]);
                else
                    this.EnableHttpCodeTracking = true;
                // Also resets to true when absent, though SetDebugModeConfig below replaces this
                // flag again whenever a file reader exists.
                if (configMap.ContainsKey("enable.trace.dropping"))
                    this.EnableTraceDropping = Convert.ToBoolean(configMap["enable.trace.dropping"]);
                else
                    this.EnableTraceDropping = true;
                if (configMap.ContainsKey("debug.mode.enabled"))
                    DebugModeEnabled = Convert.ToBoolean(configMap["debug.mode.enabled"]);
                if (configMap.ContainsKey("debug.mode.interval"))
                    DebugModeInterval = Convert.ToInt64(configMap["debug.mode.interval"]);
                // When a file reader exists, SetDebugModeConfig at the end of this method sets
                // CallStackSize again from the file or its default, so the value written here does
                // not last.
                if (configMap.ContainsKey("transaction.trackerstore.size"))
                    CallStackSize = Convert.ToInt32(configMap["transaction.trackerstore.size"]);
                if (configMap.ContainsKey("thread.profiling.enabled"))
                    ThreadProfilingEnabled = Convert.ToBoolean(configMap["thread.profiling.enabled"]);
                if (configMap.ContainsKey("thread.profile.duration"))
                    ThreadProfilingDurationInSec = Convert.ToInt32(configMap["thread.profile.duration"]);
                if (configMap.ContainsKey("thread.sampling.interval"))
                    ThreadSamplingIntervalInSec = Convert.ToInt32(configMap["thread.sampling.interval"]);
                if (configMap.ContainsKey("profiling.stacktrace.depth"))
                    ProfilingStackTraceDepth = Convert.ToInt32(configMap["profiling.stacktrace.depth"]);
                if (configMap.ContainsKey("profiling.top.method.count"))
                    ProfilingTopMethodCount = Convert.ToInt32(configMap["profiling.top.method.count"]);
                if (configMap.ContainsKey("enable.loop.detection"))
                    EnableLoopDetection = Convert.ToBoolean(configMap["enable.loop.detection"]);
                if (configMap.ContainsKey("enable.recursive.detection"))
                    EnableRecursiveDetection = Convert.ToBoolean(configMap["enable.recursive.detection"]);
                if (configMap.ContainsKey("minimum.tracker.duration"))
                    MinimumTrackerDuration = Convert.ToInt32(configMap["minimum.tracker.duration"]);
                if (configMap.ContainsKey("startup.debug.enabled"))
                    StartUpDebugEnabled = Convert.ToBoolean(configMap["startup.debug.enabled"]);
                if (configMap.ContainsKey("exceptions.ignore"))
                    ExceptionsIgnoreList = Convert.ToString(configMap["exceptions.ignore"]);
                if (configMap.ContainsKey("webtransaction.naming.use.requesturl"))
                    UseRequestUrlEnabled = Convert.ToBoolean(configMap["webtransaction.naming.use.requesturl"]);
                if (configMap.ContainsKey("distributed.tracing.enabled"))
                    DistributedTracingEnabled = Convert.ToBoolean(configMap["distributed.tracing.enabled"]);
                if (configMap.ContainsKey("agent.enabled"))
                    EnableAgent = Convert.ToBoolean(configMap["agent.enabled"]);
            }
            catch (Exception ex)
            {
                // Assignments made before the failing key stay applied, and SetDebugModeConfig is
                // skipped, so a bad value leaves a partial update.
                throw new Exception("Exception while updating configuration", ex);
            }
            // Runs after all keys so that a debug.mode.enabled value just received decides which
            // trace dropping and CallStackSize defaults apply.
            SetDebugModeConfig();
        }

        /// <summary>
        /// Prints stt, apdexT, sqlTraceT and the polling interval raw, while the tracking interval
        /// is printed with the multiplier applied.
        /// </summary>
        public string PrintConfig()
        {
            return string.Format(
                "AgentServerPort: {0}, IsSTEnabled: {1}, stt: {2}, ApplicationName: {3}, apdexT: {4}, CanCaptureSql: {5}, sqlTraceT: {6}, LogLevel: {7}, TrackMetricInterval: {8}, EnableGCCollect: {9}, GCCollectInterval: {10}, EnableLogs {11}, TransactionRequestInterval {12}, IgnoreHttpParams {13}, IgnoredParamKeys {14}",
                AgentServerPort, IsSTEnabled, stt, ApplicationName, apdexT, CanCaptureSql, sqlTraceT, LogLevel, trackMetricInterval, EnableGCCollect, GCCollectInterval, EnableLogs, TransactionTrackingRequestInterval, RecordHttpParams, IgnoreKeys);
        }

        /// <summary>
        /// Reads the given file if it exists and otherwise keeps the previous reader. Only the keys
        /// handled by UpdateFromFile are reloaded; trace, apdex, SQL and log level values set in
        /// Initialize are not read again here.
        /// </summary>
        public void UpdateConfiguration(string configFilePath)
        {
            if (File.Exists(configFilePath))
                agentConfigProp = PropertyFileReader.ReadFromFile(configFilePath);
            // If no file has ever been read, UpdateFromFile works from an empty reader, so every
            // value it handles returns to its default.
            UpdateFromFile();
        }

        /// <summary>
        /// Does nothing unless the argument implements IAPMApplicationConfig. Fields such as
        /// DirectCommunication, InstrumentNativeApps, EnableTraceDropping and
        /// WebTransactionRedirectionTrackingEnabled are not copied and keep their current values.
        /// </summary>
        public void UpdateConfiguration(IConfig agentConfig)
        {
            IAPMApplicationConfig apmAppConfig = agentConfig as IAPMApplicationConfig;
            int multiplier = 1;
            // The source's sampling multiplier is needed to turn its multiplied interval back into
            // a base value; a source without one is treated as having 1.
            var agentConfigMultiplier = agentConfig as IAPMApplicationConfigMultiplier;
            if (agentConfigMultiplier != null) multiplier = agentConfigMultiplier.SamplingFactorMultiplier;
            
            if (apmAppConfig != null)
            {

                AgentInstanceId = apmAppConfig.AgentInstanceId;
                AgentServerPort = apmAppConfig.AgentServerPort;
                // The source's getter returns the scaled value, so dividing by 1000 restores the
                // raw form; 500 from the source is stored as 0.5.
                apdexT = apmAppConfig.ApdexT / 1000;
                ApplicationName = apmAppConfig.ApplicationName;
                CanCaptureSql = apmAppConfig.CanCaptureSql;
                CanRemoveQueryLiterals = apmAppConfig.CanRemoveQueryLiterals;
                IsSTEnabled = apmAppConfig.IsSTEnabled;
                stt = apmAppConfig.STT / 1000;
                sqlTraceT = apmAppConfig.SqlTraceT / 1000;
                LogLevel = apmAppConfig.LogLevel;
                LogDir = apmAppConfig.LogDir;
                trackMetricInterval = apmAppConfig.TrackMetricInterval / 1000;
                EnableGCCollect = apmAppConfig.EnableGCCollect;
                GCCollectInterval = apmAppConfig.GCCollectInterval;
                this.EnableLogs = apmAppConfig.EnableLogs;
                // Example: a source reading 30 with multiplier 3 stores 10 here, and because this
                // object's multiplier is separate, it reads 10 until UpdateMultiplier changes it.
                // Integer division drops any remainder.
                transactionTrackingRequestInterval = apmAppConfig.TransactionTrackingRequestInterval / multiplier;
                MetricCollectionThreshold = apmAppConfig.MetricCollectionThreshold;
                MetricCollectionRestInterval = apmAppConfig.MetricCollectionRestInterval;
                TraceCollectionThreshold = apmAppConfig.TraceCollectionThreshold;
                TraceCollectionRestInterval = apmAppConfig.TraceCollectionRestInterval;
                EnableMetricTraceCollectionOptimisation = apmAppConfig.EnableMetricTraceCollectionOptimisation;
                MetricStoreBucketSize = apmAppConfig.MetricStoreBucketSize;
                BgMetricStoreBucketSize = apmAppConfig.BgMetricStoreBucketSize;
                DbMetricStoreBucketSize = apmAppConfig.DbMetricStoreBucketSize;
                TransactionStoreBucketSize = apmAppConfig.TransactionStoreBucketSize;
                DisableFinishSequence = apmAppConfig.DisableFinishSequence;
                TransactionSkipListening = apmAppConfig.TransactionSkipListening;
                ExceptionsIgnoreList = apmAppConfig.ExceptionsIgnoreList;
                TransactionTraceSqlParameterize = apmAppConfig.TransactionTraceSqlParameterize;
                IgnoreExceptionTransactions = apmAppConfig.IgnoreExceptionTransactions;
                RecordHttpParams = apmAppConfig.RecordHttpParams;
                IgnoreKeys = apmAppConfig.IgnoreKeys;
                TidyUrlPattern = apmAppConfig.TidyUrlPattern;
                NormalizeSeqInAppThread = apmAppConfig.NormalizeSeqInAppThread;
                ShowAbnormalQueries = apmAppConfig.ShowAbnormalQueries;
                EnableExternalServerCall = apmAppConfig.EnableExternalServerCall;
                EnablePrependMethodType = apmAppConfig.EnablePrependMethodType;
                EnableErrorTracking = apmAppConfig.EnableErrorTracking;
                ComponentTraceThreshold = apmAppConfig.ComponentTraceThreshold;
                CPUTimeThreshold = apmAppConfig.CPUTimeThreshold;
                CPUTimeCaptureEnabled = apmAppConfig.CPUTimeCaptureEnabled;
                TransactionTraceDuplicate = apmAppConfig.TransactionTraceDuplicate;
                TraceCollectionThresholdMin = apmAppConfig.TraceCollectionThresholdMin;
                EnableHttpCodeTracking = apmAppConfig.EnableHttpCodeTracking;
                DebugModeEnabled = apmAppConfig.DebugModeEnabled;
                DebugModeInterval = apmAppConfig.DebugModeInterval;
                CallStackSize = apmAppConfig.CallStackSize;
                ThreadProfilingDurationInSec = apmAppConfig.ThreadProfilingDurationInSec;
                ThreadProfilingEnabled = apmAppConfig.ThreadProfilingEnabled;
                ThreadSamplingIntervalInSec = apmAppConfig.ThreadSamplingIntervalInSec;
                ProfilingStackTraceDepth = apmAppConfig.ProfilingStackTraceDepth;
                ProfilingTopMethodCount = apmAppConfig.ProfilingTopMethodCount;
                EnableLoopDetection = apmAppConfig.EnableLoopDetection;
                EnableRecursiveDetection = apmAppConfig.EnableRecursiveDetection;
                MinimumTrackerDuration = apmAppConfig.MinimumTrackerDuration;
                StartUpDebugEnabled = apmAppConfig.StartUpDebugEnabled;
                UseRequestUrlEnabled = apmAppConfig.UseRequestUrlEnabled;
                DistributedTracingEnabled = apmAppConfig.DistributedTracingEnabled;
                EnableAgent = apmAppConfig.EnableAgent;
                // Runs only when this instance already has a file reader; a copy built by the
                // IConfig constructor has none, so this call returns at once.
                SetDebugModeConfig();
            }
        }

        /// <summary>
        /// Order matters: apdexT must be set before STT because the trace threshold default is
        /// derived from it, and UpdateFromFile runs last so the keys it handles take their file
        /// values or defaults.
        /// </summary>
        void Initialize(string confFile)
        {
            this.confFile = confFile;
            // IsInitialized reports only whether the file was found; a missing file still yields a
            // full set of default values.
            if (File.Exists(confFile))
            {
                agentConfigProp = PropertyFileReader.ReadFromFile(confFile);
                IsInitialized = true;
            }

            // An empty reader lets every lookup below fall back to its default instead of failing
            // on a null reader.
            if (agentConfigProp == null)
                agentConfigProp = new PropertyFileReader(new StringDictionary());

            IsSTEnabled = agentConfigProp.GetBooleanProperty("transaction.trace.enabled", true);
            apdexT = agentConfigProp.GetFloatProperty("apdex.threshold", BasicTypesConstants.APDEX_THRESHOLD_DV);
            // With no transaction.trace.threshold key, the default is raw apdexT times the ratio
            // constant, so the trace threshold follows the apdex threshold.
            STT = agentConfigProp.GetFloatProperty("transaction.trace.threshold", ApdexSTT);
            CanCaptureSql = agentConfigProp.GetBooleanProperty("sql.capture.enabled", true);
            sqlTraceT = agentConfigProp.GetFloatProperty("transaction.trace.sql.stacktrace.threshold", BasicTypesConstants.SQL_STACKTRACE_THRESHOLD_DV);
            LogLevel = agentConfigProp.GetStringProperty("apminsight.log.level", "CRITICAL");
            transactionTrackingRequestInterval = agentConfigProp.GetIntProperty("transaction.tracking.request.interval", BasicTypesConstants.TRANSACTION_TRACKING_REQUEST_INTERVAL_DV);
            TransactionTraceSqlParameterize = agentConfigProp.GetBooleanProperty("transaction.trace.sql.parametrize", true);
            RecordHttpParams = agentConfigProp.GetBooleanProperty("webtransaction.trace.input.params.record", false);
            IgnoreKeys = agentConfigProp.GetStringProperty("webtransaction.trace.input.params.ignore", "password, authKey");
            // Read as int and widened to long; CPUTimeThreshold below is read the same way.
            ComponentTraceThreshold = agentConfigProp.GetIntProperty("component.trace.threshold", BasicTypesConstants.COMPONENT_TRACE_THRESHOLD_DV);
            CPUTimeThreshold = agentConfigProp.GetIntProperty("cputime.threshold", BasicTypesConstants.CPU_TIME_THRESHOLD_DV);
            CPUTimeCaptureEnabled = agentConfigProp.GetBooleanProperty("cputime.capture.enabled", false);
            // Only this method applies the default for the polling interval and metric bucket
            // sizes; UpdateFromFile changes them only when the key is present, so removing such a
            // key from the file and reloading keeps the previous value.
            trackMetricInterval = agentConfigProp.GetFloatProperty("agent.polling.interval", BasicTypesConstants.TRACK_METRIC_INTERVAL_DV);
            MetricStoreBucketSize = agentConfigProp.GetIntProperty("metricstore.metric.bucket.size", BasicTypesConstants.METRICSTORE_METRIC_BUCKET_SIZE_DV);
            BgMetricStoreBucketSize = agentConfigProp.GetIntProperty("metricstore.bgmetric.bucket.size", BasicTypesConstants.BG_METRICSTORE_METRIC_BUCKET_SIZE_DV);
            DbMetricStoreBucketSize = agentConfigProp.GetIntProperty("metricstore.dbmetric.bucket.size", BasicTypesConstants.DB_METRICSTORE_METRIC_BUCKET_SIZE_DV);
            // Must follow the values above, since UpdateFromFile ends with SetDebugModeConfig and
            // sets many keys that this method does not read.
            UpdateFromFile();
            // Resets the multiplier to 1 so a new configuration starts with the tracking interval
            // equal to its base value.
            UpdateMultiplier(null);
        }

        /// <summary>
        /// Reloads the file-based keys, applying defaults for most, and ends with
        /// SetDebugModeConfig so the debug flag just read decides which trace dropping and
        /// CallStackSize defaults are used.
        /// </summary>
        void UpdateFromFile()
        {
            // Creating an empty reader here also makes SetDebugModeConfig effective for an
            // instance built by copying, which until now had no reader.
            if (agentConfigProp == null)
                agentConfigProp = new PropertyFileReader(new StringDictionary());
            LogDir = (agentConfigProp.GetStringProperty("apminsight.log.dir", ""));
            // The port always comes from a built-in constant; no file key changes it.
            AgentServerPort = GetApplicationPort();
            ApplicationName = agentConfigProp.GetStringProperty("application.name", "");

            ShowAbnormalQueries = agentConfigProp.GetBooleanProperty("show.abnormal.queries", false);
            EnableGCCollect = agentConfigProp.GetBooleanProperty("enable.gc.collect", false);
            GCCollectInterval = agentConfigProp.GetIntProperty("gc.collect.interval", BasicTypesConstants.GC_COLLECT_INTERVAL_DV);
            // Read only when present, so a server value for the polling interval survives a reload
            // from a file that lacks the key.
            if (agentConfigProp.Properties.ContainsKey("agent.polling.interval"))
                trackMetricInterval = agentConfigProp.GetFloatProperty("agent.polling.interval");
            EnableLogs = agentConfigProp.GetBooleanProperty("enable.logs", true);
            MetricCollectionThreshold = agentConfigProp.GetIntProperty("metric.collection.threshold", BasicTypesConstants.METRIC_COLLECTION_THRESHOLD_DV);
            MetricCollectionRestInterval = agentConfigProp.GetIntProperty("metric.collection.rest.interval", BasicTypesConstants.METRIC_COLLECTION_REST_INTERVAL_DV);
            TraceCollectionThreshold = agentConfigProp.GetIntProperty("trace.collection.threshold", BasicTypesConstants.TRACE_COLLECTION_THRESHOLD_DV);
            TraceCollectionRestInterval = agentConfigProp.GetIntProperty("trace.collection.rest.interval", BasicTypesConstants.TRACE_COLLECTION_REST_INTERVAL_DV);
            EnableMetricTraceCollectionOptimisation = agentConfigProp.GetBooleanProperty("enable.metric.trace.collection.optimisation", true);
            // Same rule as the polling interval: kept unchanged when the file lacks the key. The
            // default in this call is reached only if the key is present but has no usable value.
            if (agentConfigProp.Properties.ContainsKey("metricstore.metric.bucket.size"))
                MetricStoreBucketSize = agentConfigProp.GetIntProperty("metricstore.metric.bucket.size", BasicTypesConstants.METRICSTORE_METRIC_BUCKET_SIZE_DV);
            if (agentConfigProp.Properties.ContainsKey("metricstore.bgmetric.bucket.size"))
                BgMetricStoreBucketSize = agentConfigProp.GetIntProperty("metricstore.bgmetric.bucket.size");
            if (agentConfigProp.Properties.ContainsKey("metricstore.dbmetric.bucket.size"))
                DbMetricStoreBucketSize = agentConfigProp.GetIntProperty("metricstore.dbmetric.bucket.size", BasicTypesConstants.DB_METRICSTORE_METRIC_BUCKET_SIZE_DV);
            // Unlike the metric bucket sizes, the trace store size always takes the file value or
            // its default, overwriting any value from a server map.
            TransactionStoreBucketSize = agentConfigProp.GetIntProperty("transaction.tracestore.size", BasicTypesConstants.TRANSACTION_TRACESTORE_SIZE_DV);
            DisableFinishSequence = agentConfigProp.GetBooleanProperty("disable.finish.sequence", false);
            TransactionSkipListening = agentConfigProp.GetStringProperty("transaction.skip.listening", "*.css,*.js,*.gif,*.jpg,*.jpeg,*.bmp,*.png,*.ico,*.svg,*.csx,*.json");
            IgnoreExceptionTransactions = agentConfigProp.GetBooleanProperty("ignore.exception.transactions", true);
            DirectCommunication = agentConfigProp.GetBooleanProperty("direct.communication", false);
            TidyUrlPattern = agentConfigProp.GetBooleanProperty("tidy.url.pattern", false);
            NormalizeSeqInAppThread = agentConfigProp.GetBooleanProperty("normalize.seq.in.app.thread", true);
            MaxMonitors = agentConfigProp.GetIntProperty("max.monitors.threshold", BasicTypesConstants.MAX_MONITOR_THRESHOLD_DV);
            EnableExternalServerCall = agentConfigProp.GetBooleanProperty("external.servercall.enabled", true);
            EnablePrependMethodType = agentConfigProp.GetBooleanProperty("methodtype.prepend.enabled", true);
            EnableErrorTracking = agentConfigProp.GetBooleanProperty("enable.error.tracking", true);
            InstrumentNativeApps = agentConfigProp.GetBooleanProperty("instrument.native.apps", false);
            TransactionTraceDuplicate = agentConfigProp.GetBooleanProperty("transaction.trace.duplicate", false);
            TraceCollectionThresholdMin = agentConfigProp.GetIntProperty("trace.collection.threshold.min", BasicTypesConstants.TRACE_COLLECTION_THRESHOLD_MIN_DV);
            EnableHttpCodeTracking = agentConfigProp.GetBooleanProperty("enable.httpcode.tracking", true);
            // Read before SetDebugModeConfig at the end of this method, which depends on it.
            DebugModeEnabled = agentConfigProp.GetBooleanProperty("debug.mode.enabled", false);
            DebugModeInterval = agentConfigProp.GetLongProperty("debug.mode.interval", BasicTypesConstants.DEBUG_MODE_INTERVAL_DV);
            ThreadProfilingEnabled = agentConfigProp.GetBooleanProperty("thread.profiling.enabled", true);
            ThreadProfilingDurationInSec = agentConfigProp.GetIntProperty("thread.profile.duration", BasicTypesConstants.THREAD_PROFILE_DURATION_DV);
            ThreadSamplingIntervalInSec = agentConfigProp.GetIntProperty("thread.sampling.interval", BasicTypesConstants.THREAD_SAMPLING_INTERVAL_DV);
            ProfilingStackTraceDepth = agentConfigProp.GetIntProperty("profiling.stacktrace.depth", BasicTypesConstants.PROFILING_STACKTRACE_DEPTH_DV);
            ProfilingTopMethodCount = agentConfigProp.GetIntProperty("profiling.top.method.count", BasicTypesConstants.PROFILING_TOP_METHOD_COUNT_DV);
            EnableLoopDetection = agentConfigProp.GetBooleanProperty("enable.loop.detection", true);
            EnableRecursiveDetection = agentConfigProp.GetBooleanProperty("enable.recursive.detection", true);
            MinimumTrackerDuration = agentConfigProp.GetIntProperty("minimum.tracker.duration", BasicTypesConstants.MINIMUM_TRACKER_DURATION_DV);
            StartUpDebugEnabled = agentConfigProp.GetBooleanProperty("startup.debug.enabled", true);
            ExceptionsIgnoreList = agentConfigProp.GetStringProperty("exceptions.ignore", "");
            UseRequestUrlEnabled = agentConfigProp.GetBooleanProperty("webtransaction.naming.use.requesturl", false);
            EnableAgent = agentConfigProp.GetBooleanProperty("agent.enabled", true);
            WebTransactionRedirectionTrackingEnabled = agentConfigProp.GetBooleanProperty("webtransaction.redirection.enabled", false);
            DistributedTracingEnabled = agentConfigProp.GetBooleanProperty("distributed.tracing.enabled", true);
            SetDebugModeConfig();
        }

        /// <summary>
        /// trace dropping and CallStackSize are set to values specific for debug mode when debug mode is enabled
        /// </summary>
        void SetDebugModeConfig()
        {
            // Without a reader nothing changes here, including ProtectedDebugMode.
            if (agentConfigProp == null) return;
            // Both branches read the same two keys, so a value in the file always wins; only the
            // defaults differ between debug and normal mode.
            if (DebugModeEnabled)
            {
                if (AgentLogger.Instance.Log.IsDebugEnabled) AgentLogger.Instance.Log.Debug("Setting debug mode configuration..");
                // In debug mode trace dropping defaults to off, so traces are kept unless the file
                // says otherwise.
                EnableTraceDropping = agentConfigProp.GetBooleanProperty("enable.trace.dropping", false);
                // Example: with debug mode on and no transaction.trackerstore.size key,
                // CallStackSize becomes 20000 instead of the normal default.
                CallStackSize = agentConfigProp.GetIntProperty("transaction.trackerstore.size", 20000);
            }
            else
            {
                // Restores the normal defaults, so turning debug mode off also reverts trace
                // dropping and CallStackSize when the file lacks those keys.
                SetDefaultConfig();
            }
            // Read on every call with a reader, so a value set through the public setter is
            // replaced here.
            ProtectedDebugMode = agentConfigProp.GetBooleanProperty("protected.debug.enabled", false);
        }

        /// <summary>
        /// Returns the built-in port constant whatever the file contains.
        /// </summary>
        int GetApplicationPort()
        {
            return BasicTypesConstants.AGENT_SERVER_PORT_DV;
        }

        /// <summary>
        /// Applies the non-debug settings: trace dropping on unless the file says otherwise, and
        /// the standard call stack size constant unless the file gives one.
        /// </summary>
        void SetDefaultConfig()
        {
            // Returns without changes when no reader exists, matching SetDebugModeConfig.
            if (agentConfigProp == null) return;
            EnableTraceDropping = agentConfigProp.GetBooleanProperty("enable.trace.dropping", true);
            CallStackSize = agentConfigProp.GetIntProperty("transaction.trackerstore.size", BasicTypesConstants.CALLSTACK_SIZE_DV);
        }
    }
}
