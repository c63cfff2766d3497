/*
 * Abstract base for a node in a per-sequence tree of call trackers. A tracker takes its parent
 * from the sequence's current tracker when it is built. Exit hands off to the subclass's Finish,
 * which owns the timing. Durations are combined with AddDuration, and GetExclusiveDuration yields
 * this node's own time, which GetFormattedMethodName uses to build its display label. Most
 * tracking hooks here are empty virtual methods for subclasses to override.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.Components;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace DotNetAgent.Trackers
{
    public abstract class BaseTracker : ITracker
    {
        public BaseTracker(ISequence sequence, IJointPointSignature signature, IMetricManager metricManger)
        {
            // The parent is whatever tracker the sequence holds as current at construction, so
            // trackers must be created in call order for the tree to be right.
            ParentTracker = sequence.CurrentTracker;

            Signature = signature;

            // Falls back to the literal "NULL" when the signature has no object type, so CompareTo
            // always has a string to compare.
            ThisObjectForTracker = (!string.IsNullOrEmpty(signature.ThisObjectType)) ? signature.ThisObjectType : "NULL";

            // Thread id and name are captured only for a tracker with no parent, that is, the
            // first tracker in the sequence. Child trackers leave them at their defaults.
            if (ParentTracker == null)
            {
                ThreadID = Thread.CurrentThread.ManagedThreadId;
                ThreadName = Thread.CurrentThread.Name;
            }

            // Both counters start at 1 because a tracker represents one call. The label adds a
            // recursion or loop suffix only once a counter goes above 1.
            RecursiveCount = 1;
            LoopCount = 1;
        }

        public string ThisObjectForTracker { get; protected set; }

        public string FormattedName { get; protected set; }

        public DateTime StartTime { get; protected set; }

        public DateTime EndTime { get; protected set; }

        public TimeSpan Duration { get; protected set; }

        public ITracker ParentTracker { get; protected set; }

        public virtual bool IsRootTracker { get; set; }

        public IJointPointSignature Signature { get; private set; }

        public virtual IList<ITracker> Children { get; protected set; }

        public IException Exception { get; set; }

        public TimeSpan ChildDuration { get; protected set; }

        public TimeSpan CPUTime { get; set; }

        /// <summary>
        /// Only this value's TimeOfDay is read, and it is zero, so subtracting it from a duration
        /// leaves the duration unchanged.
        /// </summary>
        protected readonly DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0);

        public virtual void Exit(IException e, ITraceThresholdData traceThresholdData)
        {
            // Finish runs before the exception is stored, so during Finish the Exception property
            // still holds whatever it held before this call.
            Finish(traceThresholdData);
            Exception = e;
        }

        public virtual void Exit(ITraceThresholdData traceThresholdData)
        {
            Finish(traceThresholdData);
        }

        public virtual object CallerInfo()
        {
            return null;
        }

        public virtual void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
        }

        protected bool isComponentBuilt = false;

        /// <summary>
        /// Builds "Name()", then adds " Error: Type" if an exception is set. It then adds a
        /// recursion or loop suffix whose average is the exclusive time divided by the count, using
        /// integer division. For example, Run with exception type X, 900 ms total, 300 ms in
        /// children and RecursiveCount 3 gives "Run() Error: X [3 Recursions - Avg 200 ms]".
        /// </summary>
        public virtual string GetFormattedMethodName()
        {
            StringBuilder formattedMethodName = new StringBuilder();

            formattedMethodName.Append(this.Signature.MethodName);
            formattedMethodName.Append("(");

            formattedMethodName.Append(")");

            if (Exception != null)
            {
                string exception = this.Exception.ExceptionType;
                formattedMethodName.Append(" Error").Append(": ").Append(exception);
            }

            long avgDuration = (long)(GetExclusiveDuration() - baseTime.TimeOfDay).TotalMilliseconds;
            if (RecursiveCount > 1)
                formattedMethodName.AppendFormat(" [{0} Recursions - Avg {1} ms]", RecursiveCount, avgDuration / RecursiveCount);

            if (LoopCount > 1)
                formattedMethodName.AppendFormat(" [{0} Times - Avg {1} ms]", LoopCount, avgDuration / LoopCount);

            return formattedMethodName.ToString();
        }

        public virtual void Release()
        {
            if (Signature != null)
            {
                this.Signature = null;
            }
        }

        /// <summary>
        /// Clears this tracker, drops its signature through Release, and then recurses into every
        /// child. A null Children list is skipped.
        /// </summary>
        public virtual void Clear()
        {
            ThisObjectForTracker = string.Empty;

            this.Release();

            if (this.Children != null)
            {
                foreach (ITracker child in this.Children)
                {
                    child.Clear();
                }
            }
        }

        public virtual void GenerateStackTrace()
        {
        }

        public virtual object GetTrace(string key)
        {
            return null;
        }

        public virtual global::DotNetAgent.BasicTypes.StackTraceTypes GetTraceType(global::DotNetAgent.BasicTypes.Config.IConfigurationManager configManager)
        {
            return global::DotNetAgent.BasicTypes.StackTraceTypes.None;
        }

        public virtual void TrackComponent(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
        }

        public virtual void TrackError(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
        }

        public IComponentInfo ComponentInfo { get; protected set; }

        public IConnectionInfo ConnectionInfo { get; protected set; }

        public long ThreadID { get; set; }

        public string ThreadName { get; set; }

        public virtual void ConstructComponent(IAPMApplicationConfig agentConfig)
        {
        }

        public bool HasExternalCall { get; protected set; }

        public virtual void GetTraceJsonMap(IDictionary<string, object> traceDataMap)
        {
        }

        public abstract bool HasMetricToReport
        {
            get;
        }

        public abstract object UniqueId
        {
            get;
        }

        public bool CanDropTracker { get; set; }

        public int RecursiveCount { get; set; }

        public int LoopCount { get; set; }

        public ITracker FirstChild { get; protected set; }

        public abstract void ChildTrackerFinished(ITracker tracer, IAPMApplicationConfig agentConfig);

        /// <summary>
        /// Adds both the other tracker's total and child durations onto this one, so the exclusive
        /// time that follows is the difference of the summed values.
        /// </summary>
        public virtual void AddDuration(ITracker tracker)
        {
            ChildDuration += tracker.ChildDuration;

            Duration += tracker.Duration;
        }

        public IDictionary<string, string> CustomParams { get; protected set; }

        public virtual void AddCustomParam(string parameterKey, string parameterValue)
        {
        }

        /// <summary>
        /// This is an equality test, not an ordering. Two trackers match when both the object type
        /// string and the method name are equal.
        /// </summary>
        public virtual bool CompareTo(ITracker tracker)
        {
            return (ThisObjectForTracker == tracker.ThisObjectForTracker) &&
                    (Signature.MethodName == tracker.Signature.MethodName);
        }

        public IConnectionInfoBuilder ConnectionInfoBuilder { get; protected set; }

        public abstract void Finish(ITraceThresholdData traceThresholdData);

        public void SetConnectionInfoBuilder(IConnectionInfoBuilder connectionInfoBuilder)
        {
            this.ConnectionInfoBuilder = connectionInfoBuilder;
        }


        /// <summary>
        /// The base counts each tracker as one toward the total.
        /// </summary>
        public virtual void IncrementTrackerCount(ITrackerCountData trackerCountData)
        {
            trackerCountData.TotalCount++;
        }

        public IDictionary<string, IAppParamData> AppParams { get; protected set; }

        public IList<IAdditionalData> AdditionalDataList { get; protected set; }

        public virtual void AddAppParam(string paramType, string key, object value)
        {
        }

        /// <summary>
        /// Null entries are ignored.
        /// </summary>
        public void AddAdditionalData(IAdditionalData additionalData)
        {
            if (additionalData != null)
                AdditionalDataList.Add(additionalData);
        }
        /// <summary>
        /// Own time is the total minus the time spent in children. If the children add up to more
        /// than the total, the full Duration is returned instead of a negative span. For example,
        /// 100 ms with 30 ms in children gives 70 ms, while 50 ms with 80 ms in children gives 50
        /// ms.
        /// </summary>
        public TimeSpan GetExclusiveDuration()
        {
            TimeSpan exclusiveDuration = new TimeSpan();
            if (ChildDuration > Duration)
            {
                exclusiveDuration = Duration;
            }
            else
            {
                exclusiveDuration = Duration - ChildDuration;
            }
            return exclusiveDuration;
        }
    }
}
