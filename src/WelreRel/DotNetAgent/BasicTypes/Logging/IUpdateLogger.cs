/*
 * Changes the log level given the previous and current log configuration.
 */
namespace WelreRel.DotNetAgent.BasicTypes.Logging
{
   public interface IUpdateLogger
    {
        void UpdateLogLevel(IAgentLogConfig prevConfig, IAgentLogConfig currentConfig);
    }
}
