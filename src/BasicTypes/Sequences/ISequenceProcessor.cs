/*
 * Processor that also exposes a sequence track manager and transaction details.
 */
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Metrics;

namespace DotNetAgent.BasicTypes.Sequences
{
    public interface ISequenceProcessor : IProcessor
    {
        ISequenceTrackManager SeqeunceTrackManager { get; }
        ITransactionDetails TransactionDetails { get; }
    }
}
