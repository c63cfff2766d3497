/*
 * Turns finished root trackers into stored sequence tracks on thread-pool threads. FinishSequence
 * queues each tracker. ProcessWork then looks up the track kept for that sequence name and
 * replaces it only when the new trace is longer or has a higher trace type, subject to a limit on
 * distinct names and to the manager's drop check. Start registers the service as a prepare
 * listener with AgentService, while its PrepareData and Clear do nothing.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Listeners;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Services;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.Sequences;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Threading;

namespace DotNetAgent.Services
{
    public class SequenceTrackService : ISequenceTrackService, IPrepareListener
    {
        /// <summary>
        /// Counts traces processed between rests when collection optimisation is on; shared by all
        /// pool threads running ProcessWork.
        /// </summary>
        int workerCount;
        /// <summary>
        /// Milliseconds ProcessWork waits before handling a trace, unless NormalizeSeqInAppThread
        /// is set.
        /// </summary>
        private const int WAIT_TIME = 100;

        public SequenceTrackService(IAgent agent, ISequenceTrackManager seqTrackManager)
        {
            SequenceTrackManager = seqTrackManager;
            agent.AddService(this);
        }

        public ISequenceTrackManager SequenceTrackManager
        {
            get;
            private set;
        }


        #region IService Members
        public void Start(object param)
        {
            IAgent agent = param as IAgent;
            if (agent != null)
            {
                // Happens only when param is an IAgent; AgentService then reaches this listener
                // through PrepareData and Clear, and drops it on Stop.
                agent.AgentService.AddPrepareListener(this);
            }
            AgentLogger.Instance.Log.DebugFormat("SequenceTrackService started");
        }

        public void FinishSequence(IRootTracker rootTracker)
        {
            if (rootTracker != null)
            {
                // The work runs asynchronously, so FinishSequence returns before the track is
                // stored.
                ThreadPool.QueueUserWorkItem(SequenceMetricData, rootTracker);
            }
            else
            {
                if (AgentLogger.Instance.Log.IsErrorEnabled)
                    AgentLogger.Instance.Log.Error("Finish sequence is null.");
            }
        }

        void SequenceMetricData(object state)
        {
            ProcessWork(state as IRootTracker);
        }

		void ProcessWork(IRootTracker rootTracker)
		{
			try
			{
				IConfigurationManager configurationManager = DotNetAgent.Instance.ConfigManager;

				if (!configurationManager.GetCurrentConfig<IAPMApplicationConfig>().NormalizeSeqInAppThread)
				{
					Thread.Sleep(WAIT_TIME);
				}

				//get sequence track
				ISequenceTrack curSeqTrack = SequenceTrackManager.GetSequenceTrack(rootTracker.SequenceName);
				// A new sequence name is refused once the manager holds 50 tracks, while existing
				// names can still be updated. The exception is caught below and only logged, so
				// that trace is lost.
				if (curSeqTrack == null)
				{
					//check sequence track limit
					if (SequenceTrackManager.STCount >= 50)
					{
						throw new Exception("Sequence track limit exceeded");
					}
				}

				if (AgentLogger.Instance.Log.IsDebugEnabled)
					AgentLogger.Instance.Log.DebugFormat("curSeqTrack - {0}, curSeqTrack.Duration < RootTracker.Duration.TotalMilliseconds {1}",
					curSeqTrack != null,
					curSeqTrack != null ? (curSeqTrack.Duration < rootTracker.Duration.TotalMilliseconds).ToString() : "null");
				long trace_type = (long)rootTracker.GetTraceType(configurationManager);
				// A track is built when none exists, when this trace is longer, or when its trace
				// type ranks above the stored trace reason. Example: stored 120 ms and new 200 ms,
				// so a new track is built; new 80 ms with no higher type, so the stored one is
				// kept.
				if (curSeqTrack == null || curSeqTrack.Duration < rootTracker.Duration.TotalMilliseconds || trace_type > curSeqTrack.GetTraceReason(configurationManager))
				{
					// The manager can still reject the trace before any track is built.
					if (SequenceTrackManager.CanDropTrace(rootTracker, configurationManager)) return;

					curSeqTrack = new SequenceTrack(rootTracker, new TransactionDetails(rootTracker.SequenceName));
					curSeqTrack.CreateCompleteSequenceTrack(configurationManager);

					SequenceTrackManager.StoreSequenceTrack(rootTracker.SequenceName, curSeqTrack, configurationManager);
				}

				if (DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().EnableMetricTraceCollectionOptimisation)
				{
					int threshold = DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().TraceCollectionThreshold;
					if (AgentLogger.Instance.Log.IsDebugEnabled)
						AgentLogger.Instance.Log.DebugFormat("worker count: {0}, threshold {1}", workerCount.ToString(),
							threshold.ToString());
					// Counted only for traces that get this far. Example: with a threshold of 20,
					// every twentieth such trace resets the counter and makes its pool thread
					// sleep for TraceCollectionRestInterval, which throttles trace building.
					if (++workerCount >= threshold)
					{
						workerCount = 0;

						Thread.Sleep(DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().TraceCollectionRestInterval);
						if (AgentLogger.Instance.Log.IsDebugEnabled)
							AgentLogger.Instance.Log.Debug("Sequence processer is processing.");
					}
				}
			}
			catch (Exception ex)
			{
				if (AgentLogger.Instance.Log.IsErrorEnabled)
					AgentLogger.Instance.Log.ErrorFormat("Message: {1} {0}Stacktrace: {2} ", Environment.NewLine,
						ex.Message, ex.StackTrace);
			}
		}

		public void Stop(object param)
        {
            AgentLogger.Instance.Log.DebugFormat("SequenceTrackService sequences stopped");
        }

        #endregion

        #region IPrepareListener Members

        public bool CanPrepareData
        {
            get { return true; }
        }

        public void PrepareData()
        {
        }

        #endregion

        #region Clear Members

        public void Clear()
        {
            //nothing to clear
        }

        #endregion
    }
}
