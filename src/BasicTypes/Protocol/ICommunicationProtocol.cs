/*
 * Transport contract: initialize by instance name, connect, send data, thread profile data or
 * configuration, and stop. Connect and each Send method return an ICommunicationStatus.
 */
using System;
using DotNetAgent.BasicTypes.Communication;

namespace DotNetAgent.BasicTypes.Protocol
{
    public interface ICommunicationProtocol
    {
        IResponseManager ResponseManager { get; }
        void Initialize(String instanceName);
        ICommunicationStatus Connect(Object param);
        Object GetConnectionInfo(String applicationName, ApplicationType applicationType);
        ICommunicationStatus Send(Object data);
        /// <summary>
        /// Takes an operation name and an extra info object as well as the data.
        /// </summary>
        ICommunicationStatus Send(String operation, Object data, Object additionalInfo);
        ICommunicationStatus SendThreadProfileData(String operation, Object data, Object additionalInfo);
        void SendConfiguration();
        void Stop(Object param);
    }
}
