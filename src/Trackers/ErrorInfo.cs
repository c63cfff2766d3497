/*
 * Pairs an error's type with its level; both are set once by the constructor and cannot be changed
 * from outside the class.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Trackers.Exceptions;

namespace DotNetAgent.Trackers
{
    public class ErrorInfo : IErrorInfo
    {
        public ErrorInfo(string errorType, string errorLevel)
        {
            ErrorType = errorType;
            ErrorLevel = errorLevel;
        }

        public string ErrorType { get; private set; }
        public string ErrorLevel { get; private set; }
    }
}
