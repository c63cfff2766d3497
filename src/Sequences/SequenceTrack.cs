/*
 * Turns a finished root tracker into a tree of SequenceTrackItem nodes and writes it out with the
 * transaction details. CreateCompleteSequenceTrack must run first and fills the
 * TransactionDetails. It builds a header item holding the tracker-count summary, with the root
 * item under it and, below that, the items of descendant trackers that meet the minimum duration
 * plus a footer item for trackers past the stack cap. Write and AddJSONObject then emit the
 * details followed by that tree. If the root was too short or the tree was never built, only the
 * details are emitted.
 */
using System;
using System.Collections.Generic;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes.JSON;
using System.IO;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.Sequences
{
    public class SequenceTrack : ISequenceTrack, IJSONWriter, IProtocolWriter
    {
        /// <summary>
        /// The Unix epoch; start times are converted into milliseconds since it. Its time of day is
        /// zero, so subtracting baseTime.TimeOfDay from a duration leaves the duration unchanged.
        /// </summary>
        readonly DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0);
        private IRootTracker rootTracker;
        private ITransactionDetails transactionDetails;
        private SequenceTrackItem rootTraceItem;
        private SequenceTrackItem headerTraceItem;
        public SequenceTrack(IRootTracker rootTracker, ITransactionDetails transactionDetails)
        {
            this.rootTracker = rootTracker;
            this.transactionDetails = transactionDetails;
        }

        #region ISequenceTrack implementation

        public long Duration
        {
            // Truncated to whole milliseconds; 0 when there is no root.
            get { if (rootTracker != null)
                return (long)rootTracker.Duration.TotalMilliseconds; return 0; }
        }

        public IRootTracker RootTracker
        {
            get { return rootTracker; }
        }

        public long GetTraceReason(IConfigurationManager configManager)
        {
            // Without a root the reason stays StackTraceTypes.None.
            StackTraceTypes reason = StackTraceTypes.None;
            if (rootTracker != null)
            {
                reason = rootTracker.GetTraceType(configManager);
            }
            return (int)reason;
        }

        public void CreateCompleteSequenceTrack(IConfigurationManager configManager)
        {
            // A null root yields no items and leaves the transaction details unset.
            if (rootTracker == null)
            {
                AgentLogger.Instance.Log.Warn("Root tracker is null. Sequence store capacity may have been exceeded.");
            }
            else
            {
                AgentLogger.Instance.Log.DebugFormat("Creating sequence track for sequence {0}", new object[]{ transactionDetails.TransactionName });
				rootTracker.ConstructComponent(DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                // The root is counted as captured before its children; AddChildItem counts each
                // child as it visits it.
                rootTracker.IncrementTrackerCount(rootTracker.TrackerCountStore.CapturedTrackerCountData);
                Object dataContext = rootTracker.CallerInfo();
				AgentLogger.Instance.Log.Debug("calling datacontext");
                // The generated method name replaces FormattedName when that is empty or when the
                // root has an error.
                string methodName = string.IsNullOrEmpty(rootTracker.FormattedName) || rootTracker.HasError ? rootTracker.GetFormattedMethodName() : rootTracker.FormattedName;
                if(AgentLogger.Instance.Log.IsDebugEnabled)
                    AgentLogger.Instance.Log.DebugFormat("seqtrack method name: {0}",new object[]{methodName});
                int minTrackerDuration = configManager.GetCurrentConfig<IAPMApplicationConfig>().MinimumTrackerDuration;
                long duration = (long)(rootTracker.Duration - baseTime.TimeOfDay).TotalMilliseconds;
                TimeSpan exclusive = rootTracker.GetExclusiveDuration();
                long exclusiveTime = (long)(exclusive - baseTime.TimeOfDay).TotalMilliseconds;
                // A root shorter than MinimumTrackerDuration builds no tree at all. With a minimum
                // of 10 ms, a root of 8 ms leaves headerTraceItem null, though the transaction
                // details are still set.
                if (duration >= minTrackerDuration)
                {
                    rootTraceItem = new SequenceTrackItem((long)(rootTracker.StartTime - baseTime).TotalMilliseconds, methodName,
                        rootTracker.ComponentInfo.ComponentName,
                        duration,
                        exclusiveTime, dataContext);
                    if (rootTracker.Children != null)
                    {
                        foreach (ITracker tracker in rootTracker.Children)
                        {
                            AddChildItem(rootTraceItem, tracker, minTrackerDuration, rootTracker);
                        }
                    }
                    // Trackers dropped for exceeding the stack cap appear as one footer child,
                    // stamped with the start time of the first dropped tracker and carrying zero
                    // durations.
                    if (RootTracker.TrackerCountStore.UnCapturedTrackerCountData.HasData)
                    {
                        SequenceTrackItem nonCapturedTrackerData = new SequenceTrackItem((long)(rootTracker.TrackerCountStore.UnCapturedTrackerCountData.StartTime - baseTime).TotalMilliseconds, RootTracker.TrackerCountStore.GetFooterSummary(), string.Empty, 0, 0, dataContext);
                        rootTraceItem.AddChild(nonCapturedTrackerData);
                    }
                    // The header sits above the root, with the root's duration, zero exclusive
                    // time and no details.
                    headerTraceItem = new SequenceTrackItem((long)(rootTracker.StartTime - baseTime).TotalMilliseconds, RootTracker.TrackerCountStore.GetHeaderSummary(), string.Empty, duration, 0, null);
                    headerTraceItem.AddChild(rootTraceItem);
                }
                if (transactionDetails != null)
                {
                    transactionDetails.SetTransactionDetails(rootTracker, configManager);
                }
                else
                {
                    AgentLogger.Instance.Log.Error("ITransactionDetails not set");
                }
            }
        }
        #endregion
        /// <summary>
        /// Counts every visited tracker as captured and records external components, whether or not
        /// an item is emitted. A tracker with enough exclusive time gets its own item. One with
        /// only enough total time emits nothing itself, and its children attach to the parent's
        /// item. One with neither is skipped along with its whole subtree, which is then never
        /// counted. Example with a minimum of 5: total 20 and exclusive 2 moves its children up a
        /// level, while total 3 is skipped.
        /// </summary>
        private void AddChildItem(SequenceTrackItem trackItem, ITracker tracker, int minTrackerDuration, ITracker parentTracker)
        {
            AgentLogger.Instance.Log.DebugFormat("Creating child sequence track item for sequence {0}, {1}",new object[]{ transactionDetails.TransactionName, tracker.GetType().ToString() });
            long duration = (long)(tracker.Duration - baseTime.TimeOfDay).TotalMilliseconds;
            TimeSpan exclusive = tracker.GetExclusiveDuration();
            long exclusiveTime = (long)(exclusive - baseTime.TimeOfDay).TotalMilliseconds;
			tracker.ConstructComponent(DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
            tracker.IncrementTrackerCount(rootTracker.TrackerCountStore.CapturedTrackerCountData);
            if (tracker.ConnectionInfoBuilder.IsExternal)
                rootTracker.TrackerCountStore.RecordExternalComponent(tracker.ComponentInfo.ComponentName);
            if (exclusiveTime >= minTrackerDuration || (duration >= minTrackerDuration))
            {
                SequenceTrackItem sequenceTrackItem;
                if (exclusiveTime >= minTrackerDuration)
                {
                    Object childDataContext = tracker.CallerInfo();
                    string methodName = tracker.GetFormattedMethodName();
                    sequenceTrackItem = new SequenceTrackItem((long)(tracker.StartTime - baseTime).TotalMilliseconds, methodName, tracker.ComponentInfo.ComponentName,
                        duration,
                        exclusiveTime, childDataContext);
                    trackItem.AddChild(sequenceTrackItem);
                }
                else 
                {
                    sequenceTrackItem = trackItem; 
                }
                IList<ITracker> childTrackers = tracker.Children;
                if (childTrackers != null && childTrackers.Count > 0)
                {
                    foreach (ITracker childTracker in childTrackers)
                    {
                        AddChildItem(sequenceTrackItem, childTracker, minTrackerDuration, tracker);
                    }
                }
            }
        }
        #region IProtocolWriter implementation
        /// <summary>
        /// Unlike AddJSONObject, this requires transactionDetails to be non-null.
        /// </summary>
        public void Write(TextWriter writer)
        {
            transactionDetails.Write(writer);

            if (headerTraceItem == null)
                return;
            // Writes the root item and its subtree as well.
            headerTraceItem.Write(writer);
        }
        #endregion

        #region IJSONWriter Implementation
        /// <summary>
        /// Adds one entry: a list holding the transaction details' output followed by the nested
        /// header array.
        /// </summary>
        public void AddJSONObject(IList<object> jsonList)
        {
            List<object> sequenceTrackInfo = new List<object>();
            if (transactionDetails != null)
                transactionDetails.AddJSONObject(sequenceTrackInfo);
            if (headerTraceItem != null)
                headerTraceItem.AddJSONObject(sequenceTrackInfo);
            jsonList.Add(sequenceTrackInfo);
        }
        #endregion

        #region Clear Trace
        /// <summary>
        /// Clears only the transaction details; the item tree is left as built.
        /// </summary>
        public void Clear()
        {
            transactionDetails.Clear();
        }
        #endregion
    }
}
