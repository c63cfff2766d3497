/*
 * Holds the identity of an agent running in a given process and thread, along with its operation,
 * instance and application path. Callers can reset the per-operation fields, render a
 * colon-separated text key, or take a field-by-field copy.
 */
using System;
using System.Text;

namespace DotNetAgent.BasicTypes
{
    /// <summary>
    /// Agent Identifier
    /// </summary>
    public class AgentIdentifier : IAgentIdentifier, ICloneable
    {
        /// <summary>
        /// Process ID
        /// </summary>
        public int ProcessId { get; set; }
        /// <summary>
        /// Thread ID
        /// </summary>
        public int ThreadId { get; set; }
        /// <summary>
        /// String Data
        /// </summary>
        public string StringData { get; set; }
        /// <summary>
        /// Operation Name
        /// </summary>
        public string Operation { get; set; }
        /// <summary>
        /// Agent Unique Id
        /// </summary>
        public Guid AgentUniqueId { get; set; }
        /// <summary>
        /// Agent Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Agent Instance id
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// The two methods below treat this property differently: ToString leaves it out and Clear
        /// keeps it, but Clone copies it.
        /// </summary>
        public string ApplicationPath { get; set; }

        /// <summary>
        /// Resets only Operation, AgentUniqueId, StringData and InstanceId. ProcessId, ThreadId,
        /// Name and ApplicationPath keep their values, so the same object can be reused for another
        /// operation on the same thread.
        /// </summary>
        public void Clear()
        {
            Operation = string.Empty;
            AgentUniqueId = Guid.Empty;
            StringData = string.Empty;
            InstanceId = string.Empty;
        }

        /// <summary>
        /// Joins five fields with colons, for example "1234:7:&lt;guid&gt;:Worker:inst1".
        /// Operation, StringData and ApplicationPath are not included. A null Name or InstanceId
        /// appends nothing and leaves an empty segment.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(ProcessId.ToString())
                .Append(":")
                .Append(ThreadId.ToString())
                .Append(":")
                .Append(AgentUniqueId.ToString())
                .Append(":")
                .Append(Name)
                .Append(":")
                .Append(InstanceId);
            return sb.ToString();
        }

        /// <summary>
        /// Copies all eight properties into a new object. The string values are immutable, so
        /// sharing them between the original and the clone is harmless.
        /// </summary>
        public object Clone()
        {
            var clone = new AgentIdentifier();
            clone.AgentUniqueId = AgentUniqueId;
            clone.Name = Name;
            clone.Operation = Operation;
            clone.ProcessId = ProcessId;
            clone.ThreadId = ThreadId;
            clone.StringData = StringData;
            clone.InstanceId = InstanceId;
            clone.ApplicationPath = ApplicationPath;

            return clone;
        }
    }
}
