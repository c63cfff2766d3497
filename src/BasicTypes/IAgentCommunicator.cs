/*
 * A unit that produces protocol writers through Communicate, with a readiness flag, an operation
 * name and Clear.
 */
using System.Collections.Generic;
using DotNetAgent.BasicTypes.Protocol;
namespace DotNetAgent.BasicTypes
{
    public interface IAgentCommunicator
    {
        bool CanCommunicate { get; }

        string Operation { get; }

        List<IProtocolWriter> Communicate();

        void Clear();
    }
}
