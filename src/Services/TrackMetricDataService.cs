/*
 * Processes finished execution sequences off the application thread. The constructor registers the
 * service with the agent, Start also registers it as a prepare listener, and FinishSequence hands
 * each completed root tracker to the thread pool. On the pool thread the tracker is optionally
 * normalized. The root and every descendant are then walked depth first, and each node builds its
 * component and tracks metrics, component data and errors against the root and the current
 * application config. Failures are logged and not rethrown.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Listeners;
using DotNetAgent.BasicTypes.Services;
using DotNetAgent.BasicTypes.Trackers;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Threading;

namespace DotNetAgent.Services
{
    public class TrackMetricDataService : IMetricDataService, IService, IPrepareListener, IThreadAliveReporter
    {
        /// <summary>
        /// Registration happens during construction, so creating the object is enough for the agent
        /// to hold it as a service.
        /// </summary>
        public TrackMetricDataService(IAgent dotNetAgent)
        {
            dotNetAgent.AddService(this);
        }

        public bool IsAlive { get; set; }

        /// <summary>
        /// Listener registration needs an IAgent argument; with any other argument the service is
        /// still marked alive but is not added as a prepare listener.
        /// </summary>
        public void Start(object param)
        {
            var agent = param as IAgent;
            if (agent != null)
            {
                agent.AgentService.AddPrepareListener(this);
            }
            IsAlive = true;
            AgentLogger.Instance.Log.DebugFormat("TrackMetricDataService started");
        }

        /// <summary>
        /// Method called when end of the execution sequence
        /// </summary>
        /// <param name="processor">The sequence completion processor</param>
        public void FinishSequence(IRootTracker processor)
        {
            // Queuing returns at once, so the thread that finished the sequence does not wait for
            // metric work; a null tracker is only logged.
            if (processor != null)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(TrackMetricData), processor);
            }
            else
            {
                AgentLogger.Instance.Log.Error("ITrackMetricProcessor is null.");
            }
        }

        /// <summary>
        /// Method that will be invoked from the thread
        /// </summary>
        /// <param name="state">A Object Containing ITrackMetricProcessor</param>
        private void TrackMetricData(Object state)
        {
            ProcessWork(state as IRootTracker);
        }

        private void ProcessWork(IRootTracker rootTracker)
        {
            try
            {
                if (rootTracker != null)
                {
                    // When NormalizeSeqInAppThread is true, normalization is left out here.
                    // Otherwise it runs on this pool thread before any tracking, so tracking sees
                    // the normalized tracker.
                    if (!DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().NormalizeSeqInAppThread)
                    {
                        rootTracker.Normalize(DotNetAgent.Instance.ConfigManager);
                        if (AgentLogger.Instance.Log.IsDebugEnabled) AgentLogger.Instance.Log.Debug("Url Normalizer Called in thread.");
                    }
                    TrackMetric(rootTracker);
                }
            }
            catch (Exception ex)
            {
                if (AgentLogger.Instance.Log.IsErrorEnabled)
                {
                    AgentLogger.Instance.Log.ErrorFormat("Exception occured while working with trackerProcessor. {0}",
                                                         ex.Message
                        );
                    AgentLogger.Instance.Log.ErrorFormat("st: {0}",
                                                         ex.StackTrace.ToString()
                        );
                }
            }
        }

        private void TrackMetric(IRootTracker rootTracker)
        {
            try
            {
                if (rootTracker != null)
                {
                    // Each node builds its component first and then tracks metrics, component data
                    // and errors, always passing the root tracker. The current config is fetched
                    // again for every call.
                    rootTracker.ConstructComponent(DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                    rootTracker.TrackMetric(rootTracker, DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                    rootTracker.TrackComponent(rootTracker, DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                    rootTracker.TrackError(rootTracker, DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                }
                // track childs
                if (rootTracker.Children != null)
                {
                    // The child count is read once, when the loop starts. An exception anywhere
                    // below a child is not caught by the recursive overload, so it ends the walk
                    // of all remaining nodes and reaches the catch here, which logs it.
                    for (int i = rootTracker.Children.Count, j = 0; j < i; j++)
                    {
                        TrackMetric(rootTracker, rootTracker.Children[j]);
                    }
                }
                AgentLogger.Instance.Log.DebugFormat("trackMetric from ITrackMetricProcessor ended {0}",
                                                     rootTracker.GetType()
                    );
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in track metic {0}", ex.Message);
                AgentLogger.Instance.Log.ErrorFormat("st: {0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Recurses depth first, tracking each node before its children and the children in list
        /// order. For example, root R with children A (which has child A1) and B is tracked as R,
        /// A, A1, B.
        /// </summary>
        private void TrackMetric(IRootTracker rootTracker, ITracker tracker)
        {
            if (tracker != null)
            {
                tracker.ConstructComponent(DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                tracker.TrackMetric(rootTracker, DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                tracker.TrackComponent(rootTracker, DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                tracker.TrackError(rootTracker, DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());

                // track childs
                if (tracker.Children != null)
                {
                    for (int i = tracker.Children.Count, j = 0; j < i; j++)
                    {
                        TrackMetric(rootTracker, tracker.Children[j]);
                    }
                }
            }
        }

        #region "IPrepareListner methods"

        /// <summary>
        /// Always reports that it can prepare data, while PrepareData itself does nothing.
        /// </summary>
        public bool CanPrepareData
        {
            get
            {
                return true;
            }
        }

        public void PrepareData()
        {
        }

        #endregion "IPrepareListner methods"

        #region "IService methods"

        /// <summary>
        /// Stop only marks the service not alive; work items already queued by FinishSequence still
        /// run.
        /// </summary>
        public void Stop(object param)
        {
            IsAlive = false;
            AgentLogger.Instance.Log.Debug("TrackMetricDataService metrics cleared.");
        }

        public void Clear()
        {
        }

        #endregion "IService methods"
    }
}
