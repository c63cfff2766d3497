/*
 * Lazily created singleton that gives the logger its default log folder and application name, both
 * fixed at first access.
 */
using WelreRel.DotNetAgent.BasicTypes.Logging;

namespace DotNetAgent.Util
{
    public class AgentLoggerConfig : ILoggerConfig
    {
        private static AgentLoggerConfig instance = null;

        public static AgentLoggerConfig Instance
        {
            get
            {
                if (instance == null)
                    instance = new AgentLoggerConfig();
                return instance;
            }
        }

        /// <summary>
        /// Reading the log path also creates the agent folder if it is missing.
        /// </summary>
        private AgentLoggerConfig()
        {
            LogDefaultPath = AgentUtility.GetLogPath();
            ApplicationName = GeneralUtility.GetAppDomainName();
        }

        public string LogDefaultPath { get; private set; }

        public string ApplicationName { get; private set; }
    }
}
