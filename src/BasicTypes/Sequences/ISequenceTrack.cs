/*
 * Sequence track with a long duration, writable as JSON and protocol text. It is built, and its
 * trace reason computed, from a configuration manager, and it can be cleared.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.Sequences
{
    public interface ISequenceTrack : IJSONWriter, IProtocolWriter
    {
        long Duration { get; }
        void CreateCompleteSequenceTrack(IConfigurationManager configManager);
        void Clear();
        long GetTraceReason(IConfigurationManager configManager);
    }
}
