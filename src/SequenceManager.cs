/*
 * Holds the agent's current sequence in a settable property and has no other behavior.
 */
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Sequences;

namespace DotNetAgent
{
    public class SequenceManager : ISequenceManager
    {
        public SequenceManager()
        {
        }

        public ISequence CurrentSequence { get; set; }
    }
}
