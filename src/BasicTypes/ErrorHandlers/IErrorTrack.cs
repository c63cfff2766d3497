/*
 * An error record that can be written as JSON and as protocol data. It collects stack trace
 * identifiers and per-transaction details looked up by transaction name. It also holds the error
 * time and an error count that IncrementException raises, and declares Clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.StackTraces;

namespace DotNetAgent.BasicTypes.ErrorHandlers
{
    public interface IErrorTrack : IJSONWriter, IProtocolWriter
    {
        IEnumerable<IStackTraceIdentifier> StackTraceIDs { get; }

        bool AddStackTrace(IStackTraceIdentifier stackTraceId);

        IErrorTransactionDetails GetErrorTransactionDetails(string transactionName);

        DateTime ErrorTime { get; }

        int ErrorCount { get; }

        void IncrementException();

        void Clear();
    }
}
