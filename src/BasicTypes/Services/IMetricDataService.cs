/*
 * Service that receives a root tracker through FinishSequence, alongside start and stop.
 */
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Services
{
    public interface IMetricDataService : IService
    {
        void FinishSequence(IRootTracker rootTracker);
    }
}
