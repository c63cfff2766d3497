/*
 * HTTP communication protocol with a base URL and a read-only string map, OperationUrlMapper,
 * which callers cannot change through this interface.
 */
using DotNetAgent.BasicTypes.Config;
using System;
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Protocol
{
    public interface IMonitoringServiceCommunicationProtocol : IHttpCommunicationProtocol
    {
        String BaseUrl { get; }
        IReadOnlyDictionary<String, String> OperationUrlMapper { get; }

    }
}
