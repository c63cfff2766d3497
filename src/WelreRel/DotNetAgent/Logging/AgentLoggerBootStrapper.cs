/*
 * Chooses which logger implementation to build from a static framework setting that defaults to
 * the custom logger. Only that custom setting produces objects; any other value, including eNLog,
 * makes both factory methods return null, which AgentLogger.Instance turns into its DummyLog
 * fallback.
 */
using WelreRel.DotNetAgent.BasicTypes.Logging;

namespace WelreRel.DotNetAgent.Logging
{
    public class AgentLoggerBootStrapper
    {
        static eLoggerFramework localLoggingFrameWork = eLoggerFramework.eCustomLogger;
        /// <summary>
        /// Must run before the first AgentLogger.Instance access to have any effect, because
        /// Instance caches the logger it receives from CreateLogger.
        /// </summary>
        public static void InitializeLogger(eLoggerFramework loggingFramework)
        {
            localLoggingFrameWork = loggingFramework;
        }

        public static void ConfigureLogger(IAgentLogger agentLogger, ILoggerConfig agentLoggerConfig, IAgentLogConfig config)
        {
            agentLogger.ConfigureLogger(agentLoggerConfig, config);
        }

        public static IAgentLog CreateAgentLog()
        {
            switch (localLoggingFrameWork)
            {
  
                case eLoggerFramework.eCustomLogger:
                    return (AgentLoggerBootStrapper.CustomAgentLoggerBootStrapper.CreateAgentLog());
                case eLoggerFramework.eNLog:
                    break;
                default:
                    break;
            }
            return null;
        }

        public static IAgentLogger CreateLogger()
        {
            switch (localLoggingFrameWork)
            {
 
                case eLoggerFramework.eCustomLogger:
                    return (AgentLoggerBootStrapper.CustomAgentLoggerBootStrapper.CreateLogger());
                case eLoggerFramework.eNLog:
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Builds the concrete custom types; the CustomAgentLogger constructor in turn calls
        /// CreateAgentLog here for its initial, unconfigured AgentLog.
        /// </summary>
        public class CustomAgentLoggerBootStrapper
        {
            public static IAgentLogger CreateLogger()
            {
                return (new CustomAgentLogger());
            }

            public static IAgentLog CreateAgentLog()
            {
                return (new AgentLog());
            }
        }
    }
}
