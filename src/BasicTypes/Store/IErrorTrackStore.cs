/*
 * Error tracks looked up by exception string, with per-transaction counts and a clear method.
 */
using DotNetAgent.BasicTypes.ErrorHandlers;
using System;

namespace DotNetAgent.BasicTypes.Store
{
    public interface IErrorTrackStore
    {
        IErrorTrack GetErrorTrack(String exception);

        void IncrementTransactionCount(String exception, String transactionName);

        void Clear();
    }
}
