/*
 * Fans calls out to a list of updater services, which the constructor fills with a single
 * UpdateService. RunUpdate asks each service whether it can run for the given data, gives it the
 * version it reads from that data, and then runs it. UpdateStatus prefers an IUpdateInfo
 * registered for the service's runtime type and falls back to the caller's object. Initialize,
 * Reset and SetUpdateVersion calls are forwarded to every service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;
using JSONAdaptor;
using DotNetAgent.BasicTypes.Services;
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.Updater
{
    public class UpdaterServiceManager
    {
        private List<IUpdaterService> updaterHandlersList = new List<IUpdaterService>();
        /// <summary>
        /// Keyed by exact runtime type, so a subclass instance does not match an entry stored under
        /// its base type.
        /// </summary>
        private Dictionary<Type, IUpdateInfo> updateInfoHandlers = new Dictionary<Type, IUpdateInfo>();
        protected String serviceDisplayName = "UpdateAgent";

        public UpdaterServiceManager()
        {
            this.updaterHandlersList.Add(new UpdateService());
        }

        public void InitializeService(string configDir)
        {
            foreach (IUpdaterService updaterService in updaterHandlersList)
                updaterService.InitializeService(configDir);
        }

        /// <summary>
        /// Each service is checked independently in list order; one that declines is skipped while
        /// the rest still run.
        /// </summary>
        public void RunUpdate(Hashtable data, IUpdaterConfig currentConfig, IAgentInstanceInfo agentInfo,IConfigurationManager configManager)
        {
            foreach (IUpdaterService updaterService in updaterHandlersList)
            {
                AgentLogger.Instance.Log.DebugFormat(" [{0}] Checking and installing update for update handler", serviceDisplayName);
                if (updaterService.CanRunUpdate(data, currentConfig))
                {
                    // Setting the version before RunUpdate lets the run use it; an empty version
                    // leaves the service's earlier one.
                    SetUpdateVersion(updaterService, data);
                    updaterService.RunUpdate(agentInfo,configManager);
                }
            }
        }

        /// <summary>
        /// Resets only services that are UpdateService or derive from it, unlike Reset, which
        /// resets all of them.
        /// </summary>
        public void CancelUpdate()
        {
            foreach (IUpdaterService updaterService in updaterHandlersList)
            {
                if (updaterService is UpdateService)
                    updaterService.Reset();
            }
        }

        public void UpdateStatus(IAgentInstanceInfo agentInfo,IUpdateInfo updateInfo)
        {
            foreach (IUpdaterService updaterService in updaterHandlersList)
            {
                // When neither a registered info nor the argument is available, that service gets
                // no status update.
                IUpdateInfo status = this.GetUpdateInfo(updaterService) ?? updateInfo;
                if (status != null)
                    updaterService.UpdateStatus(agentInfo, status);
            }
        }

        public void SetUpdateVersion(string version)
        {
            foreach (IUpdaterService updaterService in updaterHandlersList)
                updaterService.SetUpdateVersion(version);
        }

        public void Reset()
        {
            foreach (IUpdaterService updaterService in updaterHandlersList)
                updaterService.Reset();
        }

        private void SetUpdateVersion(IUpdaterService updaterService, Hashtable data)
        {
            // Null arguments make the call a no-op rather than an error.
            if (updaterService == null || data == null)
                return;
            string serviceUpdateVersion = updaterService.GetUpdateVersion(data);
            if (!string.IsNullOrEmpty(serviceUpdateVersion))
                updaterService.SetUpdateVersion(serviceUpdateVersion);
        }

        private IUpdateInfo GetUpdateInfo(object updaterService)
        {
            IUpdateInfo updateInfo = null;
            if (updaterService != null)
            {
                Type service = updaterService.GetType();
                AgentLogger.Instance.Log.DebugFormat(" [{0}] Updating status.. Searching for " + service, serviceDisplayName);
                if (!updateInfoHandlers.TryGetValue(service, out updateInfo))
                    updateInfo = null;
            }
            return updateInfo;
        }
    }
}
