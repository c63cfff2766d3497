/*
 * Captures a finished sequence's root tracker, its sequence name and a TransactionDetails named
 * after it, together with the track manager. Process does nothing, and ProcessFinished is a flag
 * that callers set.
 */
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Metrics;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.Sequences
{
    public class SequenceProcessor : ISequenceProcessor, IProcessor
    {
        /// <summary>
        /// sequence.RootTracker must be non-null. The properties hold their own references, so a
        /// later ClearSequence that nulls the sequence's root leaves them intact.
        /// </summary>
        public SequenceProcessor(ISequence sequence, ISequenceTrackManager seqTrackManager)
        {
            RootTracker = sequence.RootTracker;
            SequenceName = sequence.RootTracker.SequenceName;
            TransactionDetails = new TransactionDetails(SequenceName);
            SeqeunceTrackManager = seqTrackManager;
        }

        #region ISequenceProcessor implementation
        public string SequenceName { get; private set; }
        public IRootTracker RootTracker { get; private set; }
        public ITransactionDetails TransactionDetails { get; private set; }
        public void Process(IAPMApplicationConfig config)
        {
            // Do nothing.. just a place holder..
        }
        public ISequenceTrackManager SeqeunceTrackManager { get; private set; }
        public bool ProcessFinished { get; set; }
        #endregion
    }
}
