/*
 * A communicator that stores and looks up sequence tracks by name and exposes a count. It decides,
 * with the configuration manager, whether a root tracker's trace may be dropped.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Managers
{
    public interface ISequenceTrackManager : IAgentCommunicator
    {
        ISequenceTrack GetSequenceTrack(string sequenceName);
        void StoreSequenceTrack(string seqName, ISequenceTrack seqTrack, IConfigurationManager configManager);
        int STCount { get; }
		bool CanDropTrace(IRootTracker rootTracker, IConfigurationManager configManager);
    }
}
