/*
 * HTTP tracker that also carries error info.
 */
using DotNetAgent.BasicTypes.Trackers.http;

namespace DotNetAgent.BasicTypes.Trackers.Exceptions
{
    public interface IExceptionTracker : IHttpTracker ,ITracker
    {
        IErrorInfo ErrorInfo { get; }
    }
}
