/*
 * Owns an IAgentLog configured from logger and log settings, and inherits log level updates.
 */
namespace WelreRel.DotNetAgent.BasicTypes.Logging
{
    public interface IAgentLogger : IUpdateLogger
    {
        IAgentLog Log { get; }
        bool IsLogEnabled { get; }
        void ConfigureLogger(ILoggerConfig loggerConfig, IAgentLogConfig config);
    }
}
