/*
 * Communication protocol that reports connection success and whether its service was created.
 */
using System;

namespace DotNetAgent.BasicTypes.Protocol
{
    public interface IIPCProtocol : ICommunicationProtocol
    {
        Boolean IsConnectionSucessful { get; }
        Boolean IsServiceCreated { get; }
    }
}
