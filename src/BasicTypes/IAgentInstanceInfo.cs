/*
 * Cloneable agent instance record: id, managed flag, monitor status and last modified time. It
 * also declares update, save, remove and validity checks.
 */
using System;

namespace DotNetAgent.BasicTypes
{
    public interface IAgentInstanceInfo : ICloneable
    {
        string InstanceId { get; set; }

        bool IsAgentInfoAvailable { get; }

        bool IsInstanceManaged { get; set; }

        int MonitorStatus { get; set; }

        DateTime LastModifiedTime { get; }

        bool UpdateAgentInstanceInfo();

        void SaveAgentInfo();

        void RemoveInstanceInfo();

        bool IsValid();
    }
}
