/*
 * Service that connects and exposes its protocol, connection success and current status. Callers
 * can also push status updates into it.
 */
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Protocol;
using System;

namespace DotNetAgent.BasicTypes.Services
{
    public interface IAgentCommunicationService : IService
    {
        Boolean IsConnectionSucessful { get; }
        ICommunicationProtocol CommProtocol { get; }
        ICommunicationStatus CommunicationStatus { get; }
        void Connect(Object param);
        void UpdateStatus(ICommunicationStatus status);
    }
}
