/*
 * Collects sequence tracks by name for the current interval, hands them all out as protocol
 * writers when communication runs, and empties the store on Clear. StoreSequenceTrack reads the
 * current IAPMApplicationConfig on each call. When the store reaches TransactionStoreBucketSize it
 * adds a single marker entry and stops storing tracks until Clear. The decision to drop a finished
 * trace is passed to a TraceDropper, which Clear also asks to reset.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using WelreRel.DotNetAgent.Logging;
using System.Collections.Generic;

namespace DotNetAgent.Sequences
{
    public class SequenceTrackManager : ISequenceTrackManager
    {
        private readonly Dictionary<string, ISequenceTrack> sequenceTracks = new Dictionary<string, ISequenceTrack>();
        private bool isTraceStoreLimitReached = false;
        private ITraceDropper traceDropper = new TraceDropper();

        public ISequenceTrack GetSequenceTrack(string sequenceName)
        {
            ISequenceTrack seqTrack = null;
            // Returns null when nothing is stored under the name.
            if (sequenceTracks.ContainsKey(sequenceName))
            {
                seqTrack = sequenceTracks[sequenceName];
            }
            return seqTrack;
        }

        public void StoreSequenceTrack(string seqName, ISequenceTrack seqTrack, IConfigurationManager configManager)
        {
            IAPMApplicationConfig config = configManager.GetCurrentConfig<IAPMApplicationConfig>();

            // A missing config also means the track is not stored.
            if (config == null || IsSequenceStoreFull(config))
                return;

            // After the marker raises the count to the bucket size plus one, the equality test in
            // IsSequenceStoreFull stops matching, so later calls land here and only log. For
            // example, with size 100, the call at count 100 adds the marker (count 101) and each
            // later call logs a warning.
            if (sequenceTracks.Count > config.TransactionStoreBucketSize)
            {
                AgentLogger.Instance.Log.WarnFormat("Sequence not created..! Sequence store capacity exceeded. {0}", sequenceTracks.Count.ToString());
            }
            else if (config.TransactionTraceDuplicate)
                sequenceTracks[seqName + STCount] = seqTrack;
            else
                sequenceTracks[seqName] = seqTrack;
        }

        private bool IsSequenceStoreFull(IAPMApplicationConfig config)
        {
            bool bStoreFull = false;

            // Only an exact match takes this path; the flag limits the warning and the marker to
            // once per interval, until Clear resets it.
            if (sequenceTracks.Count == config.TransactionStoreBucketSize)
            {
                if (!isTraceStoreLimitReached)
                {
                    AgentLogger.Instance.Log.WarnFormat("Sequence not created..! Sequence store capacity reached. {0}", sequenceTracks.Count.ToString());
                    isTraceStoreLimitReached = true;

                    //Inserts dummy record indicate trace store reached
                    string seqName = "0verf10w";
                    // The marker is a track with a null first argument and a transaction named
                    // after the marker key; it is sent along with the real traces.
                    ISequenceTrack seqTrace = new SequenceTrack(null, new TransactionDetails(seqName));
                    sequenceTracks[seqName] = seqTrace;
                }
                bStoreFull = true;
            }
            return bStoreFull;
        }

        public List<IProtocolWriter> GetSequenceTracesToSend()
        {
            List<IProtocolWriter> tracesToSend = new List<IProtocolWriter>();

            // Copies the values into a new list, so later changes to the store don't alter what
            // was returned.
            foreach (ISequenceTrack seqTrack in sequenceTracks.Values)
            {
                tracesToSend.Add(seqTrack);
            }
            return tracesToSend;
        }

        public int STCount
        {
            get { return sequenceTracks.Count; }
        }

        #region IAgentCommunicator Members

        public List<IProtocolWriter> Communicate()
        {
            return GetSequenceTracesToSend();
        }

        public void Clear()
        {
            // Each track is cleared before the dictionary lets go of it. The dropper empties its
            // own map only once its hourly deadline has passed.
            foreach (ISequenceTrack seqTrack in sequenceTracks.Values)
            {
                seqTrack.Clear();
            }
            sequenceTracks.Clear();
            isTraceStoreLimitReached = false;
            traceDropper.Clear();
        }

        public bool CanCommunicate
        {
            // True whenever anything is stored, the marker entry included.
            get { return STCount > 0; }
        }

        public string Operation
        {
            get { return "trace"; }
        }

        #endregion

        #region ISTrackMgrInternal Members

        /// <summary>
        /// Returns false whenever trace dropping is turned off in the config or no config is
        /// loaded, so every trace is kept.
        /// </summary>
        public bool CanDropTrace(IRootTracker rootTracker, IConfigurationManager configManager)
        {
            IAPMApplicationConfig config = configManager.GetCurrentConfig<IAPMApplicationConfig>();
            if (config != null && config.EnableTraceDropping)
                return traceDropper.CanDropTrace(rootTracker, configManager);
            
            return false;
        }

        #endregion
    }
}
