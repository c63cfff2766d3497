/*
 * Core agent contract. It carries identity: process and thread ids, a unique id, name, application
 * type, instance id and path. It gives access to the agent manager, configuration manager and the
 * agent, sequence, metric, profiling and communication services. Lifecycle members cover
 * initialising with a unique id and configuration manager, adding services, start, stop, disable,
 * enable, connect and module creation. InstanceId is read-only, so a new id goes through
 * UpdateInstanceId.
 */
using System;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Services;

namespace DotNetAgent.BasicTypes
{
    public interface IAgent
    {

        int ProcessId { get; }

        int ThreadId { get; }

        Guid AgentUniqueId { get; }

        string ApplicationName { get; }

        ApplicationType ApplicationType { get; }

        bool IsAgentEnabled { get; }

        string InstanceId { get; }

        string ApplicationPath { get; }

        IAgentManager AgentManager { get; }

        IConfigurationManager ConfigManager { get; }

        IAgentService AgentService { get; }

        ISequenceTrackService SeqeunceTrackService { get; }

        IMetricDataService TrackMetricDataService { get; }

        IThreadProfilingService ThreadProfilingService { get; }

        IAgentCommunicationService CommunicationService { get; }

        void Initialize(Guid agentUniqueId, IConfigurationManager configManager);

        void AddService(IService service);

        void StartAgent();

        void StopAgent();

        void DisableAgent();

        void EnableAgent();

        void Connect();

        void CreateModule(object data);

        void UpdateInstanceId(string instanceId);

    }
}
