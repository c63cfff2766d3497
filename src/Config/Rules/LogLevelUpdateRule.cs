/*
 * Switches the agent's log level from debug to the configured level once the caller has put a true
 * IsDataReceived into the rule's Context.
 */
using WelreRel.DotNetAgent.BasicTypes.Logging;
using WelreRel.DotNetAgent.Logging;

using System;

namespace DotNetAgent.Config.Rules
{
    public class LogLevelUpdateRule : BaseRule
    {
        private IAgentLogConfig agentLogConfig;
        public LogLevelUpdateRule(IAgentLogConfig agentLogConfig, bool isSingleton)
            : base(isSingleton)
        {
            this.agentLogConfig = agentLogConfig;
        }
        public override void ExecuteRule()
        {
            // A singleton rule stops after its first successful run. A non-singleton rule
            // re-applies the level on every call that sees data received.
            if (!IsExecuted || !isSingleton)
            {
                bool isDataReceived = false;
                // A missing entry counts as false, so nothing changes until data is reported as
                // received.
                isDataReceived = Context["IsDataReceived"] != null ? Convert.ToBoolean(Context["IsDataReceived"]) : false;


                if (isDataReceived)
                {
                    AgentLogger.Instance.Log.Debug("Updating loglevel from DEBUG to " + agentLogConfig.LogLevel);
                    AgentLogger.Instance.UpdateLogLevel(new AgentDebugLogModel(), agentLogConfig);
                    IsExecuted = true;
                }
            }
        }
    }
}
