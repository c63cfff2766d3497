using System;

namespace WelreRel.DotNetAgent.BasicTypes.Logging
{
    /// <summary>
    /// Class that has configurations used for our agent debug log.
    /// </summary>
    public class AgentLogConfig : IAgentLogConfig
    {
        /// <summary>
        /// Setters are private, so every instance keeps these defaults: DEBUG level, logs enabled,
        /// and an empty directory string.
        /// </summary>
        public AgentLogConfig()
        {
            this.LogLevel = "DEBUG";
            this.LogDir = "";
            this.EnableLogs = true;
        }

        /// <summary>
        /// Log level we need to set for our agent.
        /// </summary>
        public string LogLevel { get; private set; }

        /// <summary>
        /// Log directory where the agent logs will be generated.
        /// </summary>
        public string LogDir { get; private set; }

        /// <summary>
        /// Boolean variable for whether we have to enable logging or not.
        /// </summary>
        public bool EnableLogs { get; private set; }
    }
}
