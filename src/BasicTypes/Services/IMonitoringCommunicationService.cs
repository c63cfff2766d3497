/*
 * Communication service that is also an ISender. It sends data under an operation name, exposes
 * monitoring config, and raises events for connection success and failure.
 */
using DotNetAgent.BasicTypes.Communication;
using System;

namespace DotNetAgent.BasicTypes.Services
{
    public interface IMonitoringCommunicationService : ISender, IAgentCommunicationService, IService
    {
        ICommunicationStatus SendData(String operation, Object data);
        event EventHandler<InstanceEventArgs> AgentInstanceConnected;
        event EventHandler<InstanceEventArgs> AgentInstanceConnectionFailed;
        IMonitoringServiceConfig MonitorConfig { get; }
    }
}
