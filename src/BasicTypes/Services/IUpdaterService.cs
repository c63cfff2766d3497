/*
 * Updater contract: initialize from a config directory, check and run an update, record the
 * version, report status and reset.
 */
using DotNetAgent.BasicTypes.Config;
using System;
using System.Collections;

namespace DotNetAgent.BasicTypes.Services
{
    public interface IUpdaterService
    {
        void InitializeService(String configDir);
        Boolean CanRunUpdate(Hashtable data, IUpdaterConfig currentConfig);
        void RunUpdate(IAgentInstanceInfo agentInfo, IConfigurationManager configManager);
        void SetUpdateVersion(String version);
        void UpdateStatus(IAgentInstanceInfo agentInfo, IUpdateInfo updateInfo);
        void Reset();
        /// <summary>
        /// Reads an update version string out of a Hashtable of data.
        /// </summary>
        String GetUpdateVersion(Hashtable data);
    }
}
