/*
 * Agent communication service that raises events for instance connection, configuration refresh
 * and instance shutdown.
 */
using System;

namespace DotNetAgent.BasicTypes.Services
{
    public interface IAgentInstanceCommunicationService : IAgentCommunicationService, IService
    {
        event EventHandler<InstanceEventArgs> AgentInstanceConnected;
        event EventHandler<EventArgs> RefreshConfigurationNeeded;
        event EventHandler<EventArgs> AgentInstanceShutDown;
    }
}
