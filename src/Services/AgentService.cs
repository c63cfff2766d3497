/*
 * Runs the agent's periodic reporting cycle and applies agent updates announced by the server. The
 * constructor registers the service and, through Initialize, subscribes to update events on the
 * communication service's response manager, so that service must already exist. PrepareAndSend
 * loops while IsAlive is true. Each cycle sends the current metric manager and the sequence track
 * manager through the communication service, clears both, resets the global metrics and runs the
 * log-level rule. Start sets IsAlive, and Stop or the communication service's shutdown clears it,
 * which ends the loop after the cycle in progress.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using DotNetAgent.Metrics.MetricData;
using DotNetAgent.Config.Rules;
using DotNetAgent.BasicTypes;
using DotNetAgent.Util;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Services;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes.Listeners;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.Sequences;
using DotNetAgent.Metrics;
using DotNetAgent.Updater;

namespace DotNetAgent.Services
{
	public class AgentService : IAgentService, IThreadAliveReporter
	{
		readonly IAgent agent;
		TimeSpan initialDelay;
        /// <summary>
        /// Pause in SendMetrics between taking the metric manager and sending it, so each cycle
        /// lasts at least this long plus TrackMetricInterval.
        /// </summary>
        private const int WAIT_TIME = 5000; //For this duration, metrics wont be changed.

        /// <summary>
        /// Listeners added by other services, such as SequenceTrackService when it starts;
        /// PrepareData, Clear and Stop reach them.
        /// </summary>
        private List<IPrepareListener> prepareListeners = new List<IPrepareListener>();
        private IRule loglevelUpdateRule;

        private UpdaterServiceManager updaterServiceManager = null;
        private IUpdateInfo updateInfo = null;

        public AgentService(IAgent agent, int initialDelayInMilliSec)
        {
            // Takes milliseconds; for example, 30000 gives a 30-second wait before the first
            // cycle.
            initialDelay = new TimeSpan(0, 0, 0, 0, initialDelayInMilliSec);
            this.agent = agent;
            this.prepareListeners = new List<IPrepareListener>();

            // The rule is built from the configuration current at construction and is run at the
            // end of each cycle.
            this.loglevelUpdateRule = new LogLevelUpdateRule(agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>(), true);

            agent.AddService(this);

            Initialize();
        }

        void Initialize()
        {
            updaterServiceManager = new UpdaterServiceManager();
            updaterServiceManager.InitializeService(AgentUtility.GetApplicationPath());

            updateInfo = new UpdateInfo(AgentUtility.GetUpdateInfoPath());

            // Dereferences the communication service and its protocol, so the agent must already
            // have both when this service is constructed.
            agent.CommunicationService.CommProtocol.ResponseManager.UpdateAvailable += new EventHandler<global::DotNetAgent.BasicTypes.Config.UpdateEventArgs>(ResponseManager_UpdateAvailable);
            agent.CommunicationService.CommProtocol.ResponseManager.UpdateCancelled += new EventHandler(ResponseManager_UpdateCancelled);
        }

        void ResponseManager_UpdateAvailable(object sender, global::DotNetAgent.BasicTypes.Config.UpdateEventArgs e)
        {
            AgentLogger.Instance.Log.Info("UpdateAvailable for multi instance");
            // Updates are applied only for an HTTP protocol, since only that type yields the
            // instance info UpdateAvailable needs.
            if (this.agent.CommunicationService != null && this.agent.CommunicationService.CommProtocol != null &&
                this.agent.CommunicationService.CommProtocol is global::DotNetAgent.BasicTypes.Protocol.IHttpCommunicationProtocol)
            {
                UpdateAvailable(e);
            }
        }

        void ResponseManager_UpdateCancelled(object sender, EventArgs e)
        {
            AgentLogger.Instance.Log.Info("UpdateCancelled for multi instance");
            UpdateCancelled();
        }

        void UpdateAvailable(global::DotNetAgent.BasicTypes.Config.UpdateEventArgs e)
        {
            if (this.updaterServiceManager == null)
                return;

            IAgentInstanceInfo instanceInfo = GetInstanceInfo();

            if (instanceInfo == null)
                return;

            AgentLogger.Instance.Log.Info("Agent Update Available.");

            try
            {
                // The status is set before the configuration is applied and the update runs; if
                // anything below throws, the exception is logged and the update status is not
                // reported.
                updateInfo.SetStatus(UpdateStatus.CheckUpdateCompleted);
                
                this.agent.ConfigManager.UpdateConfiguration(e.Data);

                IUpdaterConfig updConfig = this.agent.ConfigManager.GetCurrentConfig<IUpdaterConfig>();

                this.updaterServiceManager.RunUpdate(e.Data, updConfig, instanceInfo, this.agent.ConfigManager);

                this.updaterServiceManager.UpdateStatus(instanceInfo, updateInfo);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception parsing configuration in multi instance : {0}", ex);
            }
        }


        IAgentInstanceInfo GetInstanceInfo()
        {
            if (this.agent != null && this.agent.CommunicationService != null &&
                this.agent.CommunicationService.CommProtocol != null)
            {
                if (!(this.agent.CommunicationService.CommProtocol is global::DotNetAgent.BasicTypes.Protocol.IHttpCommunicationProtocol)) return null;
                return (this.agent.CommunicationService.CommProtocol as global::DotNetAgent.BasicTypes.Protocol.IHttpCommunicationProtocol).AgentInstanceInfo;
            }
            return null;
        }

        /// <summary>
        /// Cancels any running update and then reports the status for the current instance info.
        /// </summary>
        void UpdateCancelled()
        {
            AgentLogger.Instance.Log.Info("UpdateCancelled for multi instance");
            if (updaterServiceManager != null)
            {
                updaterServiceManager.CancelUpdate();
            }
            IAgentInstanceInfo instanceInfo = GetInstanceInfo();
            
            updaterServiceManager.UpdateStatus(instanceInfo, updateInfo);
        }


	    /// <summary>
	    /// Defaults to false, so PrepareAndSend sends nothing unless Start has run before it;
	    /// cleared by Stop and by the communication service's ShutDownService.
	    /// </summary>
	    public bool IsAlive { get; set; }

        public void AddPrepareListener(IPrepareListener prepareListener)
        {
            // Duplicates are kept, so a listener added twice is called twice.
            this.prepareListeners.Add(prepareListener);
        }

        public bool CanPrepareData
        {
            get { return true; }
        }

        public void PrepareData()
        {
            if (!CanPrepareData)
                return;

            foreach (IPrepareListener pl in prepareListeners)
            {
                pl.PrepareData();
            }
        }

        public void PrepareAndSend(object param)
        {
            // A dummy agent never reports.
            if (param is DummyAgent) return;
            // lets wait for some time..
            Thread.Sleep(initialDelay);
			while (IsAlive)
			{
                // The interval is read on every cycle, so a changed TrackMetricInterval applies
                // from the next cycle. Example: with 60000 and the five-second pause in
                // SendMetrics, cycles are at least 65 seconds apart.
                Thread.Sleep((int)agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().TrackMetricInterval);
                SendMetrics(param);
                SendSequences(param);
                // The global metrics are reset only after both sends in a cycle.
                global::DotNetAgent.Metrics.GlobalMetrics.Instance.I_APDEX.MetricData.ResetData();
                global::DotNetAgent.Metrics.GlobalMetrics.Instance.I_RESPONSE_TIME.MetricData.ResetData();
                global::DotNetAgent.Metrics.GlobalMetrics.Instance.I_BG_APDEX.MetricData.ResetData();
                global::DotNetAgent.Metrics.GlobalMetrics.Instance.I_COMPOSITE.MetricData.ResetData();
                global::DotNetAgent.Metrics.GlobalMetrics.Instance.I_BG_COMPOSITE.MetricData.ResetData();
                // When the optimisation flag is on, a full garbage collection runs once per cycle.
                if(agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().EnableMetricTraceCollectionOptimisation)
					GC.Collect();
				global::DotNetAgent.Metrics.MetricData.ApdexMetricData apdexMetricData = global::DotNetAgent.Metrics.GlobalMetrics.Instance.I_APDEX.MetricData as global::DotNetAgent.Metrics.MetricData.ApdexMetricData;
				// ApdexT is refreshed after the reset, so a changed threshold applies to the next
				// cycle's data; skipped when the metric data is not ApdexMetricData.
				if(apdexMetricData!=null)
					apdexMetricData.ApdexT = agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().ApdexT;

				AgentLogger.Instance.Log.Debug("prepare and send finished...");


				// Tells the log-level rule that a cycle completed before running it.
				this.loglevelUpdateRule.Context["IsDataReceived"] = true;
				this.loglevelUpdateRule.ExecuteRule();
			}

			AgentLogger.Instance.Log.Warn("Prepare and send finished. Metrics will not be sent from agent.");
		}

		void WaitCallback(object state)
		{

		}

		private void SendSequences(object param)
		{
			if (agent != null)
			{
				if (agent.CommunicationService is ISender)
				{
					if (agent.AgentManager.SeqeunceTrackManager.CanCommunicate)
					{
						(agent.CommunicationService as ISender).Send(agent.AgentManager.SeqeunceTrackManager, param);
					}
				}

				// Sequences are sent only when the manager says it can communicate, but they are
				// cleared either way, so traces from a cycle that cannot send are dropped.
				agent.AgentManager.SeqeunceTrackManager.Clear();
			}
		}

        private void SendMetrics(object param)
        {
            // The manager returned here is the one sent and then cleared, and it is cleared even
            // when the communication service is not an ISender.
            IMetricManager singleInstanceMetricManager = global::DotNetAgent.Metrics.MetricsController.ChangeMetricManager();

            // If some data is remaining. Let us wait for few seconds, threads will over..!
            Thread.Sleep(WAIT_TIME);

            if (agent != null)
            {
                if (agent.CommunicationService is ISender)
                {
                    (agent.CommunicationService as ISender).Send(singleInstanceMetricManager, param);
                }
            }

            singleInstanceMetricManager.Clear();
        }

        #region IService Members

        public void Start(object agent)
        {
            this.IsAlive = true;
            AgentLogger.Instance.Log.DebugFormat("AgentService started");
        }

        public void Stop(object agent)
        {
            // Clearing IsAlive ends PrepareAndSend after its current cycle. The listeners are
            // removed here, whereas Clear only asks them to clear their data.
            this.IsAlive = false;
            this.prepareListeners.Clear();
            AgentLogger.Instance.Log.DebugFormat("AgentService stopped");
        }

        public void Clear()
        {
            this.prepareListeners.ForEach(prepareListener => prepareListener.Clear());
        }
        #endregion

		private void SequenceServiceSequenceFinished(object sender, EventArgs e)
		{
			if (agent is DummyAgent)
			{
			}
		}
    }
}
