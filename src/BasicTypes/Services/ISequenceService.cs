/*
 * Service that takes sequences to monitor, one per call.
 */
using DotNetAgent.BasicTypes.Sequences;

namespace DotNetAgent.BasicTypes.Services
{
    public interface ISequenceService : IService
    {
        void AddSequenceToMonitor(ISequence sequence);
    }
}
