/*
 * Holds communicators. One can be added, or swapped for a given type with the previous instance
 * passed in.
 */
using System;

namespace DotNetAgent.BasicTypes
{
    public interface IAgentCommunicatorContainer
    {
        void ChangeAgentCommunicator(Type typeOfCommunicator, IAgentCommunicator prevCommunicator);

        void AddAgentCommunicator(IAgentCommunicator communicator);
    }
}
