/*
 * Holds the tracking parts of one agent: a sequence track manager, a tracker factory and a URL
 * filter built from the agent's configuration. DotNetAgent.StartAgent creates it after Initialize
 * has set ConfigManager, which this constructor reads for the transaction skip list.
 */
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.Sequences;
using DotNetAgent.Trackers;

namespace DotNetAgent
{
    public class DotNetAgentManager : IAgentManager
    {

        private DotNetAgent dotNetAgent;

        public DotNetAgentManager(DotNetAgent dotNetAgent)
        {
            this.dotNetAgent = dotNetAgent;
            SeqeunceTrackManager = new SequenceTrackManager();
            TrackerFactory = new TrackerFactory();
            UrlFilter.Initialize(dotNetAgent.ConfigManager.GetCurrentConfig<BasicTypes.Config.IAPMApplicationConfig>().TransactionSkipListening);
        }

        public BasicTypes.Managers.ISequenceTrackManager SeqeunceTrackManager
        {
            get; private set;
        }

        public BasicTypes.Trackers.ITrackerFactory TrackerFactory
        {
            get; private set;
        }

        public void ReInitializeFilters(string filters)
        {
            UrlFilter.ReInitialize(filters);
        }

        /// <summary>
        /// Exact, case-sensitive match on the method name; every other join point is ignored.
        /// </summary>
        private bool CanCreateModule(IJointPointSignature jps)
        {
            if (jps.MethodName == "System.Web.HttpApplication.InitModulesCommon")
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Builds a signature from the raw join point data and only logs when CanCreateModule
        /// accepts its method name.
        /// </summary>
        public void CreateModule(object data)
        {
            IJointPointSignature jps = new JointPointSignature(data);
            if (CanCreateModule(jps))
            {
                AgentLogger.Instance.Log.InfoFormat("Module created.");
            }
        }
    }
}
