/*
 * Provides the process-wide logger. Instance asks the bootstrapper for the configured
 * implementation and caches it, substituting this class with a DummyLog when creation throws or
 * returns null. Configuration calls made on that fallback are forwarded to the cached logger
 * whenever it is a different object.
 */
using System;
using WelreRel.DotNetAgent.BasicTypes.Logging;

namespace WelreRel.DotNetAgent.Logging
{
    public sealed class AgentLogger : IAgentLogger, IUpdateLogger
    {
        static IAgentLogger agentLogger = null;
        
        private AgentLogger()
        {
            Log = new DummyLog();
        }
        public IAgentLog Log { get; private set; }
        public bool IsLogEnabled { get; private set; }


        public static IAgentLogger Instance
        {
            get
            {
                // The finally block ensures Instance never returns null, so the bootstrapper is
                // consulted only on the first access; an InitializeLogger call made later has no
                // effect on the cached result.
                try
                {
                    if (agentLogger == null)
                    {
                        agentLogger = AgentLoggerBootStrapper.CreateLogger();
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (agentLogger == null)
                    {
                        agentLogger = new AgentLogger();
                    }
                }
                return agentLogger;
            }
        }

        /// <summary>
        /// Forwards to the cached instance and mirrors its enabled flag afterwards. The fallback is
        /// that instance itself and has nothing to configure.
        /// </summary>
        public void ConfigureLogger(ILoggerConfig loggerConfig, IAgentLogConfig config)
        {
            if (agentLogger != this)
                agentLogger.ConfigureLogger(loggerConfig, config);
            IsLogEnabled = agentLogger.IsLogEnabled;
        }

        public void UpdateLogLevel(IAgentLogConfig prevConfig, IAgentLogConfig currentConfig)
        {
            // currentConfig must not be null, because EnableLogs is read before the call is
            // forwarded.
            IsLogEnabled = currentConfig.EnableLogs;
            if (agentLogger != this)
                agentLogger.UpdateLogLevel(prevConfig, currentConfig);
        }
    }
}
