/*
 * Agent connection configuration. It holds the HTTPS choice, flags for whether the license key,
 * host, port and protocol are present, collector details, and switches for native app
 * instrumentation and dev mode.
 */
using DotNetAgent.BasicTypes.Extension;

namespace DotNetAgent.BasicTypes.Config
{
    public interface IAgentConfig : IConfig
    {
        bool HttpsProtocol { get;}

        bool IsLicenseKeyAvailable { get; }

        bool IsApmHostAvailable { get; }

        bool IsApmPortAvailable { get; }

        bool IsProtocolAvailable { get; }

        ICollectorInfo CollectorInfo { get; }

        bool InstrumentNativeApps { get; }

        bool DevModeEnabled { get; }
    }
}
