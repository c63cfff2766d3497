/*
 * Log level, log directory and an enable flag for agent logging.
 */
namespace WelreRel.DotNetAgent.BasicTypes.Config
{
    public interface IAgentLogConfig
    {
        string LogLevel { get; }
        string LogDir { get; }
        bool EnableLogs { get; }
    }
}
