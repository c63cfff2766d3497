/*
 * Communication protocol with a settable file name and a configuration manager.
 */
using DotNetAgent.BasicTypes.Config;
using System;

namespace DotNetAgent.BasicTypes.Protocol
{
    public interface IFileCommunicationProtocol : ICommunicationProtocol
    {
        String FileName { get; set; }
        IConfigurationManager ConfigManager { get; }
    }
}
