/*
 * Keeps the stack of trackers for one transaction and decides what happens to it when the
 * outermost tracker ends. NewOrCurSequence finds the sequence in SequenceStore, or creates and
 * stores one. StartTracker then pushes trackers, turning the first into the root through the
 * tracker factory, and the FinishTracker overloads exit and pop them, notifying each parent. When
 * the pop that matches the root empties the stack, FinishSequence hands RootTracker to the metric
 * service and, if thresholds or an error call for it, to the trace service. ClearSequence then
 * removes the sequence from the store and nulls the stack, after which Finished is true. A
 * mismatched pop discards the whole sequence through ClearSequence instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Util;
using DotNetAgent.BasicTypes.Exceptions;
using System.Threading;
namespace DotNetAgent.Sequences
{
    public class Sequence : ISequence, IDisposable
    {
        #region Member variables
        /// <summary>
        /// Initial capacity only: the stack grows past 200, and the configured cap is enforced on
        /// trackerCount in StartTracker instead. ClearSequence sets it to null, which is what
        /// Finished and the null checks test.
        /// </summary>
        private Stack<ITracker> callStack = new Stack<ITracker>(200);
        /// <summary>
        /// Counts every successful StartTracker call and is never decremented, so it measures
        /// trackers started in the whole sequence, not the current depth. FinishSequence also
        /// compares it with TraceCollectionThresholdMin.
        /// </summary>
        private int trackerCount = 0;
        /// <summary>
        /// Latches once the cap is passed, so the warning is logged and the uncaptured start time
        /// is recorded only for the first tracker over the cap.
        /// </summary>
        private bool isCallStackExceeded = false;
        #endregion
        public Sequence()
        {
            AgentLogger.Instance.Log.DebugFormat("SEQUENCE STARTED" ,new object[]{});
        }

        #region Properties

        #region RootTracker property
        public IRootTracker RootTracker { get; private set; }
        #endregion

        #region CurrentTracker property
        public ITracker CurrentTracker
        {
            get
            {
                // The stack is null after ClearSequence, so the current tracker is null both then
                // and when nothing is pushed.
                if (callStack == null) return null;
                if (callStack.Count == 0) return null;
                return callStack.Peek();
            }
        }
        #endregion

        #region Property CurrentSequence
        /// <summary>
        /// Unlike CurrentSequence, this does not return null: when the store has no sequence, a new
        /// one is created and stored, and that same instance is returned.
        /// </summary>
        public static ISequence NewOrCurSequence
        {
            get
            {
                ISequence seq = SequenceStore.GetSequence();
                if (seq == null)
                {
                    seq = new Sequence();
                    SequenceStore.AddSequence(seq);
                }
                return seq;
            }
        }
        /// <summary>
        /// Returns the current sequence by looking up the sequence store.
        /// If a sequence is not found then the null is returned.
        /// </summary>
        /// <value>
        /// Current sequence if found. Otherwise null.
        /// </value>
        public static ISequence CurrentSequence
        {
            get
            {
                return SequenceStore.GetSequence();
            }
        }

        #endregion Property CurrentSequence

        #region TrackerAtStart property
        public ITracker TrackerAtStart { get; protected set; }
        #endregion

        #region Finished property
        /// <summary>
        /// True only once ClearSequence has nulled the stack; an empty but live stack does not
        /// count as finished.
        /// </summary>
        public bool Finished { get { return callStack == null; } }
        #endregion

        #endregion

        #region StartTracker method

        /// <summary>
        /// Returns true when the tracker was pushed, and false only when creating the root tracker
        /// failed; in that case nothing is pushed and trackerCount is unchanged. Trackers over the
        /// cap are still pushed, but they are marked droppable so FinishTracker skips their Exit
        /// and parent notification.
        /// </summary>
        public bool StartTracker(ITracker tracker, ITrackerFactory trackerFactory, IAgent agent, bool isBackgroundTransaction)
        {
            bool created = false;
            // The test is strictly greater than. With CallStackSize 100, the first 101 trackers
            // (trackerCount 0 to 100 on entry) are captured, and the 102nd is the first one over
            // the cap.
            if (trackerCount > agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CallStackSize)
            {
                if (!isCallStackExceeded)
                {
                    if (AgentLogger.Instance.Log.IsWarnEnabled)
                        AgentLogger.Instance.Log.Warn("Callstack size exceeded.. Tracker will not be added to sequence..");
                    RootTracker.TrackerCountStore.UnCapturedTrackerCountData.SetStartTime(tracker.StartTime);
                }
                isCallStackExceeded = true;
                // The CanDropTracker check keeps a tracker that is already droppable from being
                // counted into the uncaptured totals again. Setting the flag makes FinishTracker
                // skip this tracker's Exit and ChildTrackerFinished.
                if (!tracker.CanDropTracker)
                {
                    tracker.IncrementTrackerCount(RootTracker.TrackerCountStore.UnCapturedTrackerCountData);
                    tracker.CanDropTracker = true;
                }
            }
            // An empty stack means this is the first tracker of the sequence. The factory wraps it
            // into RootTracker, and it is RootTracker, not the passed tracker, that is pushed and
            // later published as TrackerAtStart.
            if (callStack.Count == 0)
            {
                // This is a root tracker.
                try
                {
                    // The inner catch only logs and leaves created false. The outer finally then
                    // pushes only on success, so a failed root creation leaves the stack empty.
                    try
                    {
                        if (AgentLogger.Instance.Log.IsDebugEnabled)
                            AgentLogger.Instance.Log.Debug("Creating root tracker..");
                        RootTracker = trackerFactory.CreateRootTracker(tracker, agent.ConfigManager, isBackgroundTransaction);
                        if (RootTracker == null)
                        {
                            if (AgentLogger.Instance.Log.IsDebugEnabled)
                                AgentLogger.Instance.Log.Debug("Root tracker is null while create root tracker.");
                            // Nothing is pushed and the count is not incremented, so the next
                            // StartTracker again takes the root path.
                            return created;
                        }
                        // The passed tracker is flagged as root as well, even though the stack
                        // holds the factory's object.
                        tracker.IsRootTracker = true;

                        RootTracker.SetSequenceName(agent.ConfigManager);
                        created = true;
                    }
                    catch (Exception ex)
                    {
                        AgentLogger.Instance.Log.CriticalErrorFormat("Error while creating roottracker. {0}", new object[] { ex.Message });
                        AgentLogger.Instance.Log.CriticalErrorFormat("st: {0}", new object[] { ex.StackTrace.ToString() });
                    }
                }
                finally
                {
                    if (created)
                    {
                        callStack.Push(RootTracker);
                        if (AgentLogger.Instance.Log.IsDebugEnabled)
                            AgentLogger.Instance.Log.DebugFormat("Root tracker is {0}", new object[] { tracker.Signature.MethodName });
                    }
                }

                if (!created)
                {
                    if (AgentLogger.Instance.Log.IsWarnEnabled)
                        AgentLogger.Instance.Log.Warn("Root tracker could not be created.");
                    return created;
                }
            }
            else
            {
                callStack.Push(tracker);
            }
            if (AgentLogger.Instance.Log.IsDebugEnabled)
                AgentLogger.Instance.Log.DebugFormat("Call stack count: {0}", new object[]{ callStack.Count });
            // created is only true on the root path, so a child push publishes the child itself.
            TrackerAtStart = created ? RootTracker : tracker;
            // Also incremented for trackers over the cap, so once the cap is exceeded the count
            // keeps growing and every later tracker is droppable.
            trackerCount++;
            return true;
        }
        #endregion

        #region DropSequence method
       /// <summary>
       /// Returns true when the finished sequence should not be reported. That happens when its
       /// name is filtered, when it falls outside the sampling interval, or when its normalized URI
       /// is on the configured drop list. Without a root tracker nothing is dropped.
       /// </summary>
       public bool DropSequence(IConfigurationManager configManager)
        {
            if (RootTracker != null)
            {
                string sequenceName = RootTracker.SequenceName;
                string url = RootTracker.NormalizedUri;
                if (UrlFilter.SkipUrl(sequenceName))
                    return true;
                if (SkipUrlBasedOnSamplingFactor(sequenceName, configManager))
                    return true;
                if (UrlUtility.IsSequenceDrop(url, configManager.GetCurrentConfig<ISequenceDropperConfig>().SequenceDropList))
                {
					if (AgentLogger.Instance.Log.IsDebugEnabled)
						AgentLogger.Instance.Log.DebugFormat("Sequence dropped for {0}",new object[]{url});
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Samples by the apdex ActualCount of the sequence's metric, keeping only counts that are
        /// a multiple of the interval. With interval 5, a count of 10 is kept and a count of 12 (12
        /// % 5 = 2) is skipped. When there is no metric or no apdex data, nothing is skipped.
        /// </summary>
        private bool SkipUrlBasedOnSamplingFactor(string seqName, IConfigurationManager configManager)
        {
            //Getting transaction trackingrequestinterval
            var metric = Metrics.MetricsController.ActiveMetricManager.FindMetric(seqName);
            if (metric != null)
            {
                var compositeMetric = metric.MetricData as BasicTypes.Metrics.ICompositeMetricData;
                var apdexData = compositeMetric.ApdexMetricData;
                if (apdexData != null)
                {
                    var trackingRequestInterval = configManager.GetCurrentConfig<IAPMApplicationConfig>().TransactionTrackingRequestInterval;
                    // Background transactions use their own interval setting.
                    if (RootTracker.IsBackgroundTransaction)
                        trackingRequestInterval = (configManager.GetCurrentConfig<IBackgroundTransactionConfig>()).TrackingRequestInterval;
                    // An interval of 0 becomes 1, so every count is a multiple and nothing is
                    // skipped, instead of taking a remainder by zero.
                    if(trackingRequestInterval==0)
                        trackingRequestInterval = 1;
                    var actualCountVal = apdexData.ActualCount;
                    if (actualCountVal % trackingRequestInterval != 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region FinishTracker method
        // The method is called if an exception has occured in the application code.
        public void FinishTracker(ITracker tracker, IException e, IAgent agent)
        {
            // An exception already on the tracker is kept; e is stored only when none is set.
            // After the given tracker is finished, the loop keeps finishing whatever is on top
            // until the stack empties. That finishes the root, and FinishSequence then clears the
            // sequence.
            if(AgentLogger.Instance.Log.IsInfoEnabled)
                AgentLogger.Instance.Log.Info("Error finish sequence occured");
            if (tracker.Exception == null)
                tracker.Exception = e;

            // Call the actual finish method..
            FinishTracker(tracker, agent);
            // While an exception has ocurred clear the call stack..
            while (callStack != null && callStack.Count > 0)
            {
                // This is to break the infinite loop when the TrackerAtStart is not changing..
                // It looks wierd but there can be scenario where the callstack is not empty
                // and the TrackerAtStart is the RootTracker which is NULL. In this case the
                // call to FinishTracker just pops off the callstack and does nothing. Hence 
                // the infinte loop..
                ITracker prevTracker = TrackerAtStart;
                FinishTracker(TrackerAtStart, agent);
                // Finishing the root empties the stack and sets TrackerAtStart to null, so the
                // normal end of the unwinding also leaves through this break.
                if (TrackerAtStart == null)
                {
                    // Some inconsistency has occured in the tracker..
                    // Most probably the error occured while exiting the sequence.
                    break;
                }
                if (prevTracker == TrackerAtStart)
                {
                    if (AgentLogger.Instance.Log.IsDebugEnabled)
                        AgentLogger.Instance.Log.Debug("Inconsistent sequence in finishing track sequence.");
                    break;
                }
            }
            if (callStack != null && callStack.Count > 0)
            {
                if (AgentLogger.Instance.Log.IsDebugEnabled)
                    AgentLogger.Instance.Log.Debug("Inconsistent callstack in error finishing track sequence.");
                // Due to some reason we are unable to clear the callstack..
                // Release the sequence..
                ClearSequence();
            }

        }

        /// <summary>
        /// Exits the tracker unless it was dropped, tells its parent, then pops the top of the
        /// stack whatever it is. If the popped tracker is the one given and the stack is now empty,
        /// the sequence is finished. If the popped tracker differs, or the stack was already empty,
        /// the whole sequence is discarded with ClearSequence and never reported.
        /// </summary>
        public void FinishTracker(ITracker tracker, IAgent agent)
        {
            // The error-unwinding loop can pass a null TrackerAtStart here; returning leaves the
            // stack as it is and lets that loop break.
            if (tracker == null)
            {
                return;
            }
            if (callStack == null)
            {
                AgentLogger.Instance.Log.Error("Finish tracker called for a sequence that is already finished. callstack is null");
                return;
            }
            if (!tracker.CanDropTracker)
            {
                if (tracker.Exception != null)
                {
                    // RootTracker must be set here, because its TraceThresholdData is passed to
                    // Exit.
                    tracker.Exit(tracker.Exception, RootTracker.TraceThresholdData);
                }
                else
                {
                    tracker.Exit(RootTracker.TraceThresholdData);
                }
                if (tracker.ParentTracker != null)
                {
                    tracker.ParentTracker.ChildTrackerFinished(tracker, agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                }
            }
            // The pop does not check identity first, so a mismatched finish still removes the top
            // before the comparison below.
            ITracker currTracker = callStack.Count == 0 ? null : callStack.Pop();
            if (callStack.Count > 0)
            {
                TrackerAtStart = callStack.Peek();
            }
            else TrackerAtStart = null;
            if (AgentLogger.Instance.Log.IsDebugEnabled)
                AgentLogger.Instance.Log.DebugFormat("TrackerAtStart is {0}, methodname: {1}", new object[]{ TrackerAtStart != null ? TrackerAtStart.GetType().ToString() : "null", TrackerAtStart != null ? TrackerAtStart.Signature.MethodName : "null" });

            // This is a reference comparison. A caller finishing the root must pass the object
            // that was pushed, which is RootTracker.
            if (tracker == currTracker)
            {
                if (callStack.Count == 0)
                {
                    // The call stack is empty! This means that this was the root tracker
                    FinishSequence(tracker, agent);
                }
                else
                {
                    // This is not the root tracker
                    // Do nothing but decrement the callstack
                }
            }
            else // Inconsistant stack
            {
                if (currTracker != null)
                {
                    AgentLogger.Instance.Log.ErrorFormat("Inconsistant stack. Top of stack: {0}: {1}, expected {2}, {3}",
                        new object[]{ tracker.Signature.MethodName, tracker.GetType().FullName, 
								currTracker.Signature.MethodName, currTracker.GetType().FullName });
                }
                ClearSequence();
            }
        }

        /// <summary>
        /// Performs the same Exit and parent notification as FinishTracker, but leaves the stack
        /// and TrackerAtStart untouched and never finishes the sequence.
        /// </summary>
        public void FinishAndAddToParent(ITracker tracker, IAgent agent)
        {
            AgentLogger.Instance.Log.Debug("Adding Asynchronous tracker to parent..");
            if (!tracker.CanDropTracker)
            {
                if (tracker.Exception != null)
                {
                    tracker.Exit(tracker.Exception, RootTracker.TraceThresholdData);
                }
                else
                {
                    tracker.Exit(RootTracker.TraceThresholdData);
                }
                if (tracker.ParentTracker != null)
                {
                    tracker.ParentTracker.ChildTrackerFinished(tracker, agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                }
            }
        }

        /// <summary>
        /// Pops without exiting the tracker or notifying anyone, and returns null on an empty
        /// stack. TrackerAtStart moves to the new top only when one remains; popping the last
        /// tracker leaves TrackerAtStart as it was.
        /// </summary>
        public ITracker RemoveTrackerFromCallStack()
        {
            ITracker currTracker = callStack.Count == 0 ? null : callStack.Pop();
            if (callStack.Count > 0)
            {
                TrackerAtStart = callStack.Peek();
            }
            return currTracker;
        }
        /// <summary>
        /// Pops trackers until one whose method name matches has been finished. A name that no
        /// tracker on the stack carries finishes nothing. A null or empty name finishes only the
        /// top tracker.
        /// </summary>
        public void FinishTracker(string trackerMethodName, IAgent agent)
        {
            try
            {
                if (string.IsNullOrEmpty(trackerMethodName))
                {
                    FinishTracker(TrackerAtStart, agent);
                    return;
                }
                ITracker curtracker = TrackerAtStart;
                if (curtracker == null)
                    return;
                // A factory that started no tracker (capture off, another object) is still
                // finished by name; popping for it would close the request's own transaction.
                if (!callStack.Any(t => string.Equals(trackerMethodName, t.Signature.MethodName)))
                    return;
                ITracker currentTracker = curtracker;
                bool found;
                // diffcount starts at 1 and drops by one for each finished tracker that leaves
                // another behind. With A on top of B and more below, finishing by B's name pops A
                // (0) and then B (-1), so A's component is marked failed. Finishing by A's name
                // leaves 0 and marks nothing.
                int diffcount = 1;
                do
                {
                    found = string.Equals(trackerMethodName, curtracker.Signature.MethodName);
                    FinishTracker(curtracker, agent);
                    curtracker = TrackerAtStart;
                    // Null means the stack emptied, normally because the root finished the
                    // sequence, so the search stops even without a match.
                    if (curtracker == null)
                    {
                        break;
                    }
                    diffcount--;
                } while (!found);
                if (diffcount < 0)
                    currentTracker.ComponentInfo.IsFailed = true;
            }
            catch(Exception ex)
            {
                // Errors are logged and not rethrown, so a failing finish leaves the stack in
                // whatever state it had reached.
                AgentLogger.Instance.Log.CriticalErrorFormat("exception while finishing custom tracker : {0}",new object[]{ex});
            }
        }
        #endregion

        #region ClearSequence mehod
        /// <summary>
        /// Clears the sequence. Clears the call stack and all trackers.
        /// Releasing the sequence. The instance should not be used again.
        /// Removes itself from the sequence store.
        /// </summary>
        public void ClearSequence()
        {
            // A second call only logs, so Dispose and Release can follow a sequence that has
            // already finished.
            if (callStack == null)
            {
                if (AgentLogger.Instance.Log.IsDebugEnabled)
                    AgentLogger.Instance.Log.Debug("Sequence already released..");
            }
            else
            {
                // Remove the sequence from the thread local storage.
                if (SequenceStore.GetSequence() == this)
                {
                    if (AgentLogger.Instance.Log.IsInfoEnabled)
                        AgentLogger.Instance.Log.Info("Releasing sequence ");
                    if (AgentLogger.Instance.Log.IsDebugEnabled)
                        AgentLogger.Instance.Log.DebugFormat("Sequence Cleared for {0}", new object[] { RootTracker != null ? RootTracker.SequenceName : "RootTracker is null" });
                    SequenceStore.RemoveSequence();
                }
                else
                {
                    AgentLogger.Instance.Log.DebugFormat("Clear sequence called but current sequence and this are not the same." ,new object[]{});
                }
                if (callStack != null)
                {
                    // ToArray snapshots the stack, so each remaining tracker is cleared before the
                    // stack itself is emptied.
                    foreach (ITracker tracker in callStack.ToArray())
                    {
                        tracker.Clear();
                    }
                    callStack.Clear();
                }
                // From here on Finished is true and CurrentTracker returns null.
                callStack = null;
                RootTracker = null;
                TrackerAtStart = null;
            }
        }
        #endregion
        #region FinishSequence method
        /// <summary>
        ///  Called when the root tracker exits. This signifies the end of the sequence.
        ///  Try to gracefully close
        /// </summary>
        private void FinishSequence(ITracker tracker, IAgent agent)
        {
            // A null root means ClearSequence has already run.
            if (RootTracker == null)
            {
                // The sequence has already been finished..
                return;
            }
            if (AgentLogger.Instance.Log.IsInfoEnabled)
                AgentLogger.Instance.Log.Info("Finish sequence called.");
            if (callStack.Count > 0 && AgentLogger.Instance.Log.IsWarnEnabled)
            {
                AgentLogger.Instance.Log.WarnFormat("The callstack is not empty, there seems to be a mismatch or the sequence is finished due to an exception which occured in the application. Callstack count: {0}", new object[] { callStack.Count.ToString() });
            }
            // Records the finishing thread on the root before either service receives it.
            SetThreadDetails();
            // Metrics are reported for every finished sequence unless DisableFinishSequence is
            // set.
            if (agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().DisableFinishSequence == false)
            {
                agent.TrackMetricDataService.FinishSequence(RootTracker);
            }
            // A trace is sent only when more than TraceCollectionThresholdMin trackers were
            // started or the root has an error. Even then, the trace type must have an SQL
            // threshold, response-time threshold or handled-exception bit set, or the root must
            // have an error. Example: with a minimum of 5 and 3 trackers without error, no trace
            // is sent.
            if (trackerCount > agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().TraceCollectionThresholdMin || RootTracker.HasError)
            {
                StackTraceTypes traceReason = StackTraceTypes.SQLThreshold | StackTraceTypes.RTThreshold | StackTraceTypes.HandledException;
                // The trace type is read from the tracker being finished, which on this path is
                // the root that was just popped.
                StackTraceTypes reason = tracker.GetTraceType(agent.ConfigManager);
                // Write only the trackers that exceed the thresholds or if exception is present.
                if ((reason & traceReason) != 0 || RootTracker.HasError)
                {
                    if (AgentLogger.Instance.Log.IsDebugEnabled)
                        AgentLogger.Instance.Log.DebugFormat("Finish sequence is called. Sequence track service is called... {0}",new object[]{ tracker.Exception != null ? "error sequence" : "no exceptions" });

                    agent.SeqeunceTrackService.FinishSequence(RootTracker);
                }
            }
            // Runs whatever the services did, so the sequence is released after its root finishes.
            ClearSequence();
        }

        /// <summary>
        /// RootTracker and exception must both be non-null. The error is stored on the root before
        /// unwinding, so FinishSequence sees HasError and sends a trace regardless of the
        /// tracker-count threshold.
        /// </summary>
        public void ErroredFinshSequence(ITracker tracker, IAgent agent, IException exception)
        {
            if (AgentLogger.Instance.Log.IsDebugEnabled)
                AgentLogger.Instance.Log.Debug("-------Errorerfinishsequence start-----------");
            RootTracker.HasError = true;
            RootTracker.InnerException = exception.InnerException;
            RootTracker.Exception = exception;
            FinishTracker(tracker, exception, agent);
            if (AgentLogger.Instance.Log.IsDebugEnabled)
                AgentLogger.Instance.Log.Debug("-------Errorerfinishsequence end-----------");
        }
        #endregion

        #region Slow transaction methods
        /// <summary>
        /// Background transactions use their own enable switch and threshold, and RootTracker must
        /// be set. Convert.ToInt64 rounds the duration to the nearest millisecond, so with a
        /// threshold of 2000 a root lasting 1999.6 ms counts as slow.
        /// </summary>
        public bool IsSlowSequence(IConfigurationManager configManager)
        {
            if (configManager == null)
                return false;
            bool isST = configManager.GetCurrentConfig<IAPMApplicationConfig>().IsSTEnabled;
            if (RootTracker.IsBackgroundTransaction)
                isST = (configManager.GetCurrentConfig<IBackgroundTransactionConfig>()).IsTraceEnabled;
            if (!isST)
                return false;
            long stt = Convert.ToInt64(configManager.GetCurrentConfig<IAPMApplicationConfig>().STT);
            if (RootTracker.IsBackgroundTransaction)
                stt = Convert.ToInt64((configManager.GetCurrentConfig<IBackgroundTransactionConfig>()).TraceThreshold);
            if (AgentLogger.Instance.Log.IsDebugEnabled)
                AgentLogger.Instance.Log.DebugFormat("ISequenceTrackConfig STT {0} <= {1}", new object[] { stt, RootTracker.Duration.TotalMilliseconds });
            return stt <= Convert.ToInt64(RootTracker.Duration.TotalMilliseconds);
        }
        public bool IsHttpTracker { get; private set; }
        #endregion
        #region IDisposable implementation

        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources. This method will clear the sequence..
        /// </summary>
        public void Dispose()
        {
            Release();
        }
        #endregion

        #region IRelease implementation

        /// <summary>
        /// Releases all the sub types that are created. This is called after the request is completed.
        /// </summary>
        /// <returns></returns>
        public bool Release()
        {
            ClearSequence();
            return true;
        }
        #endregion
        /// <summary>
        /// Name is null for an unnamed thread, and that null is stored as is.
        /// </summary>
        void SetThreadDetails()
        {
            RootTracker.ThreadID = Thread.CurrentThread.ManagedThreadId;
            RootTracker.ThreadName = Thread.CurrentThread.Name;
        }
    }
}
