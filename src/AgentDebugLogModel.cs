using WelreRel.DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.BasicTypes.Logging;

namespace DotNetAgent
{
    /// <summary>
    /// Configuration class for the debug log used internally by the agent.
    /// </summary>
    public class AgentDebugLogModel : IAgentLogConfig
    {
        /// <summary>
        /// Setters are private. LogDir is never assigned, so it stays null, unlike AgentLogConfig.
        /// </summary>
        public AgentDebugLogModel()
        {
            this.EnableLogs = true;
            this.LogLevel = "DEBUG";
        }

        /// <summary>
        /// Variable that enables or disables agent logs.
        /// </summary>
        public bool EnableLogs { get; private set; }

        /// <summary>
        /// Variable that will define where the agent logs will be generated.
        /// </summary>
        public string LogDir { get; private set; }

        /// <summary>
        /// Variable that will define the level of logging for our agent.
        /// </summary>
        public string LogLevel { get; private set; }
    }
}
