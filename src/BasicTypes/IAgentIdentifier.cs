/*
 * Agent process identity. Ids, operation, unique id, name and instance id are settable, and the
 * application path is read-only.
 */
using System;

namespace DotNetAgent.BasicTypes
{
    public interface IAgentIdentifier
    {
        int ProcessId { get; set; }

        int ThreadId { get; set; }

        string Operation { get; set; }

        Guid AgentUniqueId { get; set; }

        string Name { get; set; }

        string InstanceId { get; set; }

        string ApplicationPath { get; }

        void Clear();
    }
}
