/*
 * Error type and error level, both as strings.
 */
using System;

namespace DotNetAgent.BasicTypes.Trackers.Exceptions
{
    public interface IErrorInfo
    {
        String ErrorType { get; }
        String ErrorLevel { get; }
    }
}
