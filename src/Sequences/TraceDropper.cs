/*
 * Keeps a TraceData for each sequence name plus trace reason and uses it to decide whether a
 * finished trace repeats one already kept; the first trace under each key is kept. Clear, called
 * from SequenceTrackManager.Clear, empties the map only after nextTraceDropClearTime has passed
 * and then sets the next deadline one hour later.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using System;
using System.Collections.Generic;

namespace DotNetAgent.Sequences
{
    public class TraceDropper : ITraceDropper
    {
        private const int TRACE_DROPMAP_CLEAR_INTERVAL = 1;

        /// <summary>
        /// Set at construction, so the first reset happens on the first Clear that runs more than
        /// an hour later.
        /// </summary>
        private DateTime nextTraceDropClearTime = DateTime.UtcNow.AddHours(TRACE_DROPMAP_CLEAR_INTERVAL);

        private Dictionary<string, ITraceData> traceDropMap = new Dictionary<string, ITraceData>();

        public void Clear()
        {
            try
            {
                if (nextTraceDropClearTime < DateTime.UtcNow)
                {
                    traceDropMap.Clear();
                    nextTraceDropClearTime = DateTime.UtcNow.AddHours(TRACE_DROPMAP_CLEAR_INTERVAL);
                }
            }
            catch
            {
            }
        }

        public bool CanDropTrace(IRootTracker rootTracker, IConfigurationManager configManager)
        {
            bool bCanDrop = false;
            // Any exception, for example a null TraceThresholdData, ends in false, and the trace
            // is kept.
            try
            {
                string keyName = rootTracker.SequenceName;

                StackTraceTypes traceReasonType = rootTracker.GetTraceType(configManager);

                // The enum's text is appended to the sequence name, so "Checkout" with reason
                // HandledException becomes "CheckoutHandledException" and each reason is judged on
                // its own.
                keyName += traceReasonType.ToString();

                if (!traceDropMap.ContainsKey(keyName))
                {
                    // On the first sighting of a key, its figures are recorded and false is
                    // returned, so this trace is kept.
                    ITraceData traceData = new TraceData(traceReasonType, rootTracker.Duration.TotalMilliseconds, rootTracker.TraceThresholdData.ExceptionCount);
                    traceDropMap.Add(keyName, traceData);
                }
                else
                {
                    ITraceData td = traceDropMap[keyName];
                    bCanDrop = td.CanDrop(traceReasonType, rootTracker.Duration.TotalMilliseconds, rootTracker.TraceThresholdData.ExceptionCount);
                }
            }
            catch
            {
            }
            return bCanDrop;
        }
    }
}
