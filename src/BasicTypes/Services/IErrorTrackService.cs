/*
 * Service that takes a root tracker through FinishSequence and stores an exception's stack trace.
 */
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Services
{
    public interface IErrorTrackService : IService
    {
        void FinishSequence(IRootTracker rootTracker);
        void StoreStackTrace(IException exception);
    }
}
