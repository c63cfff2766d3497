/*
 * Transaction name and details set from a root tracker and a configuration manager. They can be
 * written as JSON and protocol text, and cleared.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Sequences
{
    public interface ITransactionDetails : IJSONWriter, IProtocolWriter
    {
        string TransactionName { get; }

        void SetTransactionDetails(IRootTracker rootTracker, IConfigurationManager configManager);

        void Clear();
    }
}
