/*
 * Collector endpoint settings: host, port and a float collection interval. It also holds proxy
 * host, port and credentials alongside the IsBehindProxy flag.
 */
namespace DotNetAgent.BasicTypes.Config
{
    public interface IApmConfig
    {
        string ApmHost { get; }

        int ApmPort { get; }

        float DataCollectionInterval { get; }

        bool IsBehindProxy { get; }

        string ProxyServerHost { get; }

        int ProxyServerPort { get; }

        string ProxyAuthUser { get; }

        string ProxyAuthPassword { get; }
    }
}
