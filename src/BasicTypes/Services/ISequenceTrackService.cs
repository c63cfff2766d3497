/*
 * Service that exposes a sequence track manager and receives root trackers through FinishSequence.
 */
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Services
{
    public interface ISequenceTrackService : IService
    {
        ISequenceTrackManager SequenceTrackManager { get; }
        void FinishSequence(IRootTracker rootTracker);
    }
}
