/*
 * Error transaction details with a count raised by IncrementTransactionCount, writable as JSON or
 * as protocol data.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Sequences;

namespace DotNetAgent.BasicTypes.ErrorHandlers
{
    public interface IErrorTransactionDetails : ITransactionDetails, IJSONWriter, IProtocolWriter
    {
        int TransactionCount { get; }

        void IncrementTransactionCount();
    }
}
