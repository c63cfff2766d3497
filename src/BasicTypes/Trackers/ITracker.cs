/*
 * One node in a tree of tracked calls. ParentTracker, FirstChild and Children link the nodes, and
 * each node carries timing, CPU time, thread, exception, component, connection and parameter data.
 * Both Exit overloads take ITraceThresholdData, the type IRootTracker exposes, and one also takes
 * an IException. TrackMetric, TrackComponent and TrackError each take the root tracker and
 * application config, so a node works against its whole sequence. ChildTrackerFinished and
 * AddDuration take another tracker, and GetExclusiveDuration sits beside Duration and
 * ChildDuration.
 */
using DotNetAgent.BasicTypes.Exceptions;
using System;
using System.Collections.Generic;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using DotNetAgent.BasicTypes.Trackers.Components;

namespace DotNetAgent.BasicTypes.Trackers
{
    public interface ITracker
    {
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        TimeSpan Duration { get; }
        TimeSpan ChildDuration { get; }
        IException Exception { get; set; }
        String ThisObjectForTracker { get; }
        String FormattedName { get; }
        ITracker ParentTracker { get; }
        ITracker FirstChild { get; }
        bool HasMetricToReport { get; }
        bool IsRootTracker { get; set; }
        IJointPointSignature Signature { get; }
        IList<ITracker> Children { get; }
        void ChildTrackerFinished(ITracker tracer, IAPMApplicationConfig agentConfig);
        void Exit(IException e, ITraceThresholdData traceThresholdData);
        void Exit(ITraceThresholdData traceThresholdData);
        Object CallerInfo();
        void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config);
        void TrackComponent(IRootTracker rootTracker, IAPMApplicationConfig config);
        void TrackError(IRootTracker rootTracker, IAPMApplicationConfig config);
        string GetFormattedMethodName();
        void Release();
        void Clear();
        void GenerateStackTrace();
        Object GetTrace(string key);
        IComponentInfo ComponentInfo { get; }
        IConnectionInfo ConnectionInfo { get; }
        void ConstructComponent(IAPMApplicationConfig agentConfig);
        TimeSpan CPUTime { get; set; }
        StackTraceTypes GetTraceType(IConfigurationManager configManager);
        long ThreadID { get; set; }
        string ThreadName { get; set; }
        /// <summary>
        /// Fills a dictionary the caller supplies rather than returning a new one.
        /// </summary>
        void GetTraceJsonMap(IDictionary<string, Object> traceDataMap);
        bool CanDropTracker { get; set; }
        int RecursiveCount { get; set; }
        int LoopCount { get; set; }

        void AddDuration(ITracker tracker);
        IDictionary<string, string> CustomParams { get; }
        /// <summary>
        /// Custom params map strings to strings; AppParams hold IAppParamData per key instead.
        /// </summary>
        void AddCustomParam(string parameterKey, string parameterValue);
        bool CompareTo(ITracker tracker);
        IConnectionInfoBuilder ConnectionInfoBuilder { get; }
        void SetConnectionInfoBuilder(IConnectionInfoBuilder connectionInfoBuilder);
        TimeSpan GetExclusiveDuration();
        IDictionary<String, IAppParamData> AppParams { get; }
        /// <summary>
        /// The value is untyped; the param type string travels with the key.
        /// </summary>
        void AddAppParam(string paramType, string key, Object value);
        void IncrementTrackerCount(ITrackerCountData trackerCountData);
        void AddAdditionalData(IAdditionalData additionalData);
        IList<IAdditionalData> AdditionalDataList { get; }
    }
}
