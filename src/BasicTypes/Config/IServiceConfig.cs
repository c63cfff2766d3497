/*
 * Service flags for auto start, multi-monitor support and IIS reset.
 */
namespace DotNetAgent.BasicTypes.Config
{
    public interface IServiceConfig
    {
        bool CanServiceAutoStart { get; }

        bool IsMultiMonitorSupported { get; }

        bool IISReset { get; }

    }
}
