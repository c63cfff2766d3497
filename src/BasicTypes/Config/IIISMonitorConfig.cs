/*
 * IIS monitoring configuration: a tracking interval plus custom and general maps keyed by string.
 */
using System.Collections.Generic;
using WelreRel.DotNetAgent.BasicTypes.Logging;

namespace DotNetAgent.BasicTypes.Config
{
    public interface IIISMonitorConfig : IConfig
    {
        int TrackingInterval { get; }

        Dictionary<string, object> CustomConfigMap { get; }

        Dictionary<string, object> ConfigurationMap { get;}
    }
}
