/*
 * Exception model: type name, message, stack trace model and level as a string.
 */
using DotNetAgent.BasicTypes.StackTraces;

namespace DotNetAgent.BasicTypes.Exceptions
{
    public interface IException
    {
        string ExceptionType { get; }

        string Message { get; }

        /// <summary>
        /// Typed as IException itself, so inner exceptions form a chain that callers walk until
        /// null.
        /// </summary>
        IException InnerException { get; }

        IStackTrace StackTraceModel { get; }

        string ExceptionLevel { get; }

    }
}
