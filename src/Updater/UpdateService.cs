/*
 * Manages the agent self-update flow, using a persisted update-info record, the updater
 * configuration and a downloaded agent zip under the agent home. InitializeService must run first,
 * because it creates configManager, latestAgentZipPath and updateInfo, which every later call
 * reads. CanRunUpdate compares a server-reported version with the stored one and remembers it in
 * newAgentVersion. RunUpdate then schedules an already downloaded zip through LaunchUpdater, or
 * starts a download whose DownloadCompleted event leads to view_DownloadCompleted and then to
 * LaunchUpdater. Each outcome is sent to the server as JSON by SendStatus and written back to
 * updateInfo by SaveStatus.
 */
using DotNetAgent;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Services;
using DotNetAgent.Communication;
using DotNetAgent.Config;
using DotNetAgent.Util;
using JSONAdaptor;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Principal;

namespace DotNetAgent.Updater
{
    /// <summary>
    /// Service to handle the updation of agent
    /// </summary>
    [SecuritySafeCritical]
    public class UpdateService : IUpdaterService
    {
        #region Private variables
        /// <summary>
        /// Cached EnableAutoUpdate value; only UpdateConfig writes it, so it stays false until a
        /// config refresh succeeds.
        /// </summary>
        private bool isAutoUpdate = false;
        private string sourcePath = string.Empty;
        #endregion

        #region Protected members
        protected ConfigurationManager configManager;
        /// <summary>
        /// Empty until InitializeService; IsValidAgentDownload and Cleanup both work on this path.
        /// </summary>
        protected string latestAgentZipPath = string.Empty;
        protected string updaterInfoFile = string.Empty;
        protected string serviceDisplayName = "UpdateAgent";
        /// <summary>
        /// Overwritten by every CanRunUpdate call and passed to AgentUpdaterView.SetNewAgent in
        /// LaunchUpdater; the literal "4.5" is used across this class as the version value that
        /// means no pending update.
        /// </summary>
        private string newAgentVersion = "4.5";
        protected const string AGENT_ZIP_FILE = "apminsight_dotnetcore_agent.zip";
        /// <summary>
        /// Clone taken in RunUpdate; GetUpdateUri returns an empty string while this is null, so
        /// status sent from the download callback or LaunchUpdater has no URI before RunUpdate has
        /// run.
        /// </summary>
        protected IAgentInstanceInfo agentInstanceInfo = null;
        protected IUpdateInfo updateInfo;
        public const string UPDATE_INSTALLER_ARGS = "/Log apmUpdate.log editconfig=false /quiet";
        public const string METHOD = "POST";

        /// <summary>
        /// Codes mapped to status-code strings by the switch in UpdateStatus(string, int, string).
        /// </summary>
        public const int ERROR_INVALID_SCHEUDLE = -1;
        public const int ERROR_SCHEDULE_CANCELLED = 10;
        public const int ERROR_UPDATE_SCHEDULED = 11;
        public const int ERROR_SCHEDULE_FAILED = 12;
        public const int ERROR_TASK_NOT_FOUND = 1;
        #endregion

        #region IUpdaterService Members
        /// <summary>
        /// Sets up the shared state in a fixed order: config manager, zip path, then the
        /// update-info record read from its file. It then settles a leftover state: a stored "4.5"
        /// version means any old download and backups are removed, while a pending version with no
        /// usable zip is turned back to "4.5".
        /// </summary>
        public virtual void InitializeService(string configPath)
        {
            configManager = new ConfigurationManager(configPath);
            this.sourcePath = configPath;
            AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", "Update service initialized in path " + sourcePath, serviceDisplayName);

            latestAgentZipPath = Path.Combine(AgentUtility.GetAgentHomePath(), AGENT_ZIP_FILE);
            this.updaterInfoFile = AgentUtility.GetUpdateInfoPath();
            this.updateInfo = new UpdateInfo(this.updaterInfoFile);

            // Cleanup also writes a success status and saves the record.
            if (updateInfo.UpdateVersion == "4.5")
            {
                Cleanup();
            }
            else if (!IsValidAgentDownload())
            {
                // Only the in-memory version changes here; nothing is saved until a later
                // SetUpdateVersion, SaveStatus or Cleanup call.
                updateInfo.SetVersion("4.5");
            }

            // The auto-update flag is refreshed here only when a non-empty zip exists; otherwise
            // it waits for RunUpdate.
            if (IsValidAgentDownload())
                UpdateConfig(this.configManager);
        }

        /// <summary>
        /// Returns true only when the data holds "agent_update_available" and its value differs
        /// from the stored version. Example: data value "5.0" with stored "4.5" gives true. The
        /// value is kept in newAgentVersion even when the result is false.
        /// </summary>
        public virtual bool CanRunUpdate(Hashtable data, global::DotNetAgent.BasicTypes.Config.IUpdaterConfig currentConfig)
        {
            if (data == null || currentConfig == null)
                return false;

            if (!data.ContainsKey("agent_update_available"))
            {
                AgentLogger.Instance.Log.WarnFormat(" [{1}] {0}", "Cannot schedule update. No info available", serviceDisplayName);
                return false;
            }

            string newVersion = Convert.ToString(data["agent_update_available"]);
            this.newAgentVersion = newVersion;

            AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", string.Format("Update version: {0}; Current version : {1}", newVersion, updateInfo != null ? updateInfo.UpdateVersion : "updateinfo is NULL"), serviceDisplayName);

            return newVersion != updateInfo.UpdateVersion;
        }

        /// <summary>
        /// Does nothing until InitializeService has loaded updateInfo, and does nothing while the
        /// stored version is "4.5". When a non-empty zip is already on disk, it skips the download
        /// and schedules that file; otherwise it starts a download. Every exception is logged, not
        /// thrown.
        /// </summary>
        public virtual void RunUpdate(IAgentInstanceInfo agentInfo, global::DotNetAgent.BasicTypes.Config.IConfigurationManager configManager)
        {
            if (!(agentInfo != null && configManager != null) || updateInfo == null)
            {
                AgentLogger.Instance.Log.WarnFormat(" [{1}] {0}", "Improper arguments in scheduling update", serviceDisplayName);
                return;
            }
            if (updateInfo.UpdateVersion == "4.5")
            {
                AgentLogger.Instance.Log.WarnFormat(" [{1}] {0}", "Update version is the same as installed version", serviceDisplayName);
                return;
            }

            try
            {
                UpdateConfig(configManager);

                // The clone is what the download callback and LaunchUpdater later use to build the
                // status URI; if Clone returns another type, the "as" cast leaves it null.
                agentInstanceInfo = agentInfo.Clone() as IAgentInstanceInfo;

                if (IsValidAgentDownload())
                {
                    AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", "Agent download exists. Rescheduling existing tasks.", serviceDisplayName);
                    LaunchUpdater(latestAgentZipPath);
                    return;
                }
                AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", "Checking for updates", serviceDisplayName);
                StartUpdater(agentInstanceInfo);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", string.Format("Exception in scheduling update : {0}", e), serviceDisplayName);
            }

        }

        /// <summary>
        /// Saves at once; before InitializeService, updateInfo is null and the call does nothing.
        /// </summary>
        public virtual void SetUpdateVersion(string updateVersion)
        {
            if (updateInfo != null)
            {
                updateInfo.SetVersion(updateVersion);
                updateInfo.Save();
            }
        }

        /// <summary>
        /// Syncs the caller's update-info copy with this service's record. It reports and copies
        /// version, status and exception info only when the two statuses differ, so a second call
        /// with the same copy sends nothing. The caller's object is changed but not saved here.
        /// </summary>
        public virtual void UpdateStatus(IAgentInstanceInfo agentInfo, IUpdateInfo updateInfo)
        {
            if (!(updateInfo != null && agentInfo != null) || this.updateInfo == null)
                return;
            
            try
            {
                if (this.updateInfo.UpdateStatus != updateInfo.UpdateStatus)
                {
                    string updateUri = GetUpdateUri(agentInfo);
                    UpdateStatus(updateUri, this.updateInfo.UpdateStatus, this.updateInfo.ExceptionInfo);

                    updateInfo.SetVersion(this.updateInfo.UpdateVersion);
                    updateInfo.SetStatus(this.updateInfo.UpdateStatus);
                    updateInfo.SetExceptionInfo(this.updateInfo.ExceptionInfo);
                    AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", "Status updated for " + agentInfo.InstanceId, serviceDisplayName);
                }
                else
                {
                    AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", " UpdateService : Not updating status for  " + agentInfo.InstanceId, serviceDisplayName);
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", string.Format("Exception in  while updating status  : {0}", e), serviceDisplayName);
            }
        }

        /// <summary>
        /// The version is saved as "4.5" first, and then Cleanup deletes the download files and
        /// saves a success status.
        /// </summary>
        public virtual void Reset()
        {
            SetUpdateVersion("4.5");
            AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", string.Format("Current config after reset: {0} {1}", isAutoUpdate, updateInfo != null ? updateInfo.UpdateVersion : "null"), serviceDisplayName);
            Cleanup();
        }

        /// <summary>
        /// Reads the same key as CanRunUpdate but changes no state; it returns an empty string for
        /// null data or a missing key.
        /// </summary>
        public virtual string GetUpdateVersion(Hashtable data)
        {
            string updateVersion = string.Empty;
            if (data == null)
                return updateVersion;
            if (data.ContainsKey("agent_update_available"))
                updateVersion = Convert.ToString(data["agent_update_available"]);
            return updateVersion;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Deletes the downloaded zip, the extracted folder, stored backups and both profiler
        /// backup DLLs, then records success. An exception stops the remaining steps and is only
        /// logged.
        /// </summary>
        protected virtual void Cleanup()
        {
            try
            {
                if (File.Exists(latestAgentZipPath))
                    File.Delete(latestAgentZipPath);

                //Performing clean up of previous setup files if exists as agent is in sync with latest version
                if (Directory.Exists(Utility.GetAgentExtractedFolder()))
                    Directory.Delete(Utility.GetAgentExtractedFolder(), true);

                string homePath = global::DotNetAgent.Util.AgentUtility.GetAgentHomePath();
                Utility.RemoveBackUpFiles(Utility.AgentStorePath);
                
                // The boolean argument is the only difference between this lookup and the next
                // one, giving the two backup paths.
                string x64BkpFile = Utility.GetProfilerDLLPath(homePath, "ClrProfilerAgent_bkp.dll", true);
                if (File.Exists(x64BkpFile))
                    File.Delete(x64BkpFile);

                string x86BkpFile = Utility.GetProfilerDLLPath(homePath, "ClrProfilerAgent_bkp.dll", false);
                if (File.Exists(x86BkpFile))
                    File.Delete(x86BkpFile);

                AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", "Cleaning old agent data, if exists.", serviceDisplayName);

                // SaveStatus writes only when the status changes, so the next Save makes sure the
                // record is written even when it was already at success.
                SaveStatus(Constants.ERROR_SUCCESS, string.Empty);
                updateInfo.Save();
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", string.Format("Clearing old backups failed : {0}", e), serviceDisplayName);
            }
        }

        /// <summary>
        /// Reloads the configuration and returns whether EnableAutoUpdate differs from the cached
        /// flag, updating the cache when it does. Example: cached false and config true returns
        /// true; the next call with the same config returns false. If the refresh throws, the
        /// starting value true is returned and the cache is left as it was.
        /// </summary>
        protected virtual bool UpdateConfig(global::DotNetAgent.BasicTypes.Config.IConfigurationManager configManager)
        {
            bool isConfigChanged = true;
            try
            {
                configManager.RefreshConfiguration();
                global::DotNetAgent.BasicTypes.Config.IUpdaterConfig currentConfig = configManager.GetCurrentConfig<global::DotNetAgent.BasicTypes.Config.IUpdaterConfig>();

                bool autoUpdateStatus = currentConfig.EnableAutoUpdate;

                isConfigChanged = !(isAutoUpdate == autoUpdateStatus);

                if (isConfigChanged)
                {
                    isAutoUpdate = autoUpdateStatus;
                }

            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", string.Format("Exception in updating config : {0}", e), serviceDisplayName);
            }
            return isConfigChanged;
        }

        /// <summary>
        /// A null dictionary ends the attempt quietly; exceptions are logged with their message
        /// only.
        /// </summary>
        protected virtual void StartUpdater(IAgentInstanceInfo agentInfo)
        {
            try
            {
                Dictionary<string, string> updateDictionary = GetUpdateDictionary();
                if (updateDictionary == null)
                    return;
                InvokeUpdate(updateDictionary);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", string.Format("Update failed : {0}", e.Message), serviceDisplayName);
            }
        }

        /// <summary>
        /// The handler is attached before DownloadNew so that the completion event reaches
        /// view_DownloadCompleted.
        /// </summary>
        protected virtual void InvokeUpdate(Dictionary<string, string> updateDictionary)
        {
            AgentUpdaterView updaterView = new AgentUpdaterView(updateDictionary);
            updaterView.DownloadCompleted += view_DownloadCompleted;
            updaterView.DownloadNew();
        }

        /// <summary>
        /// The request carries the target file (latestAgentZipPath), the download URL built from
        /// the license key, and a "version" entry.
        /// </summary>
        protected virtual Dictionary<string, string> GetUpdateDictionary()
        {
            Hashtable updateData = new Hashtable();
            updateData["type"] = AgentUtility.ProcessType;
            updateData["status-code"] = "AGENT_REQUEST";

            string jsonData = JSONFormatter.Instance.ToJSON(updateData);

            Dictionary<string, string> updateDictionary = new Dictionary<string, string>();
            updateDictionary["filename"] = this.latestAgentZipPath;

            string licenseKey = configManager.GetCurrentConfig<global::DotNetAgent.BasicTypes.Config.IAgentConfig>().CollectorInfo.LicenseKey;
            updateDictionary["uri"] = Utility.GetAgentUpdateUrl(licenseKey);

            updateDictionary["version"] = "agent.version";
            
            return updateDictionary;
        }

        /// <summary>
        /// Ignores events whose sender is not an AgentUpdaterView with a config. A non-success
        /// error code is reported and ends here. A success code with a missing or empty zip at
        /// latestAgentZipPath is reported as ERROR_DOWNLOAD_FAILED. Only a valid zip is reported as
        /// DOWNLOAD_SUCCESS and then passed to LaunchUpdater through view.Config.FileName.
        /// </summary>
        protected virtual void view_DownloadCompleted(object sender, EventArgs e)
        {
            AgentUpdaterView view = sender as AgentUpdaterView;
            if (view == null || view.Config == null)
                return;
            try
            {
                string updateUri = GetUpdateUri(agentInstanceInfo);
                int lastKnownError = view.GetLastError();
                string statusMsg = view.GetExceptionMessage();

                AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", string.Format("Updater last known error : ({0})\t {1}", lastKnownError, statusMsg), serviceDisplayName);

                if (lastKnownError != Constants.ERROR_SUCCESS)
                {
                    UpdateErrorStatus(updateUri, lastKnownError, statusMsg);
                    return;
                }

                if (!IsValidAgentDownload())
                {
                    lastKnownError = Constants.ERROR_DOWNLOAD_FAILED;
                    statusMsg = string.Format("Invalid agent file : {0}", view.Config.FileName);
                    UpdateErrorStatus(updateUri, lastKnownError, statusMsg);
                    return;
                }
                
                UpdateStatus(updateUri, lastKnownError, statusMsg);

                LaunchUpdater(view.Config.FileName);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", string.Format("Exception in downloading and scheduling update : {0}", ex.Message), serviceDisplayName);
            }

        }

        /// <summary>
        /// Forwards to UpdateStatus; a separate virtual member that subclasses can override for
        /// error reporting only.
        /// </summary>
        protected virtual void UpdateErrorStatus(string uri, int lastKnownError, string exceptionInfo)
        {
            UpdateStatus(uri, lastKnownError, exceptionInfo);
        }

        /// <summary>
        /// Maps the code to a status-code string, sends it, and then saves it. A message is sent
        /// only for UPDATE_SCHEDULED and for the default branch. The saved exception info is that
        /// message, not exceptionInfo, so a success code saves an empty string. Example: code 11
        /// with text T sends "UPDATE_SCHEDULED" with T and saves status 11.
        /// </summary>
        protected virtual void UpdateStatus(string uri, int lastKnownError, string exceptionInfo)
        {
            try
            {
                Hashtable updateStatusData = new Hashtable();

                string statusCode = String.Empty;
                string statusMessage = String.Empty;

                updateStatusData["type"] = AgentUtility.ProcessType;
                switch (lastKnownError)
                {
                    case Constants.ERROR_SUCCESS:
                        statusCode = "DOWNLOAD_SUCCESS";
                        break;
                    case ERROR_INVALID_SCHEUDLE:
                        statusCode = "ERROR_INVALID_SCHEDULE";
                        break;
                    case ERROR_SCHEDULE_CANCELLED:
                        statusCode = "SCHEDULE_CANCELLED";
                        break;
                    case ERROR_UPDATE_SCHEDULED:
                        statusCode = "UPDATE_SCHEDULED";
                        statusMessage = exceptionInfo;
                        break;
                    // Any code other than the cases above is sent as ERROR_OCCURRED, and an empty
                    // message becomes "Unknown error".
                    default:
                        statusCode = "ERROR_OCCURRED";
                        statusMessage = string.IsNullOrEmpty(exceptionInfo) ? "Unknown error" : exceptionInfo;
                        break;
                }

                AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", "Update status is : " + statusCode, serviceDisplayName);

                updateStatusData["status-code"] = statusCode;
                updateStatusData["status-message"] = statusMessage;

               // SendStatus catches its own exceptions, so the status is still saved locally when
               // sending fails.
               SendStatus(uri, updateStatusData);

                

                SaveStatus(lastKnownError, statusMessage);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", string.Format("Exception while updating collector status : {0}", e.Message), serviceDisplayName);
            }
        }

        /// <summary>
        /// Writes only when the status code changes; a new message with the same code is not
        /// stored.
        /// </summary>
        protected virtual void SaveStatus(int lastKnownError, string statusMsg)
        {
            if(updateInfo != null && updateInfo.UpdateStatus != lastKnownError)
            {
                updateInfo.SetStatus(lastKnownError);
                updateInfo.SetExceptionInfo(statusMsg);
                updateInfo.Save();
            }
        }

        /// <summary>
        /// Posts the data as JSON to the URI, through the configured proxy when needed, and returns
        /// the server response, or null on failure.
        /// </summary>
        protected virtual object SendStatus(string uri, Hashtable collectorData)
        {
            object responseObj = null;
            // The logged form drops the query string, which in GetUpdateUri carries the license
            // key and the instance id; a null or empty URI is kept as it is.
            string logUri = string.IsNullOrEmpty(uri) ? uri : uri.Split('?')[0];
            try
            {
                IWebProxy proxy = null;
                global::DotNetAgent.BasicTypes.Config.IAgentConfig agentConfig = configManager.GetCurrentConfig<global::DotNetAgent.BasicTypes.Config.IAgentConfig>();
                global::DotNetAgent.BasicTypes.Config.ICollectorInfo collectorInfo = agentConfig.CollectorInfo;
                if (collectorInfo.IsBehindProxy)
                {
                    proxy = HttpSendData.GetWebProxy(collectorInfo.ProxyServerHost, collectorInfo.ProxyServerPort, collectorInfo.ProxyAuthUser, collectorInfo.ProxyAuthPassword, collectorInfo.LicenseKey);
                }

                // When no protocol is configured, HTTPS is used; example: IsProtocolAvailable true
                // with HttpsProtocol false gives plain HTTP.
                bool isHTTPS = agentConfig.IsProtocolAvailable ? agentConfig.HttpsProtocol : true;

                AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", logUri, serviceDisplayName);
                
                string dataStr = JSONFormatter.Instance.ToJSON(collectorData);

                if (dataStr != null)
                    AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", "Status to be sent : " + dataStr, serviceDisplayName);
                else
                    AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", "Jsondata is null", serviceDisplayName);

                responseObj = HttpSendData.SendData(uri, dataStr,  isHTTPS, proxy);

                if (responseObj != null)
                    AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", "Response recieved from server : " + responseObj.ToString(), serviceDisplayName);
                else
                    AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", "No response after updating status", serviceDisplayName);

            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", string.Format("Exception while sending status to {0} : {1}", logUri, e), serviceDisplayName);
            }

            return responseObj;
        }

        /// <summary>
        /// The parameter is only checked for existence; a missing file returns silently with no
        /// status sent. SetNewAgent always receives newAgentVersion and latestAgentZipPath. Success
        /// is reported as UPDATE_SCHEDULED with a restart message, and any other result as
        /// ERROR_SCHEDULE_FAILED with the returned code in the message.
        /// </summary>
        [SecuritySafeCritical]
        protected virtual void LaunchUpdater(string updateViewConfigFile)
        {
            if (string.IsNullOrEmpty(updateViewConfigFile) || !File.Exists(updateViewConfigFile))
                return;
           
                int error = AgentUpdaterView.SetNewAgent(newAgentVersion, latestAgentZipPath);

                string statusMessage = string.Empty;
                int statusCode = ERROR_UPDATE_SCHEDULED;

                if (error != Constants.ERROR_SUCCESS)
                {
                    statusCode = ERROR_SCHEDULE_FAILED;
                    statusMessage = string.Format("Update failed with the following error code : {0}.", error);
                    AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", statusMessage, serviceDisplayName);
                }
                else
                {
                    AgentLogger.Instance.Log.DebugFormat(" [{1}] {0}", string.Format("Agent updated successfully. Please restart the .NET Core application to start monitoring with latest agent."), serviceDisplayName);
                    statusMessage = string.Format("Agent updated successfully. Please restart the .NET Core application to start monitoring with latest agent.");
                }

            string updateUri = GetUpdateUri(agentInstanceInfo);
                UpdateStatus(updateUri, statusCode, statusMessage);
        }

        protected virtual string GetUpdateUri(IAgentInstanceInfo agentInfo)
        {
            string updateUrl = string.Empty;
            try
            {
                if (agentInfo == null)
                {
                    AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", "AgentInfo is null", serviceDisplayName);
                    return updateUrl;
                }
                if (!agentInfo.IsAgentInfoAvailable)
                {
                    AgentLogger.Instance.Log.WarnFormat(" [{1}] {0}", "Agent Info file not available", serviceDisplayName);
                }
                if (configManager == null)
                {
                    AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", "Config manager not initialized", serviceDisplayName);
                    return updateUrl;
                }
                global::DotNetAgent.BasicTypes.Config.IAgentConfig agentConfig = configManager.GetCurrentConfig<global::DotNetAgent.BasicTypes.Config.IAgentConfig>();

                if (agentConfig.IsLicenseKeyAvailable)
                {
                    updateUrl = String.Format("{4}://{0}/arh/downloadupdate?license.key={1}&instance_id={2}",
                        agentConfig.CollectorInfo.ApmHost, agentConfig.CollectorInfo.LicenseKey, agentInfo.InstanceId, AgentUtility.ProcessType,
                        agentConfig.IsProtocolAvailable ? agentConfig.HttpsProtocol ? "https" : "http" : "https");
                }
                else
                {
                    AgentLogger.Instance.Log.WarnFormat(" [{1}] {0}", "UpdateUrl is empty, LicenseKey is not available.", serviceDisplayName);
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", e.ToString(), serviceDisplayName);
            }

            return updateUrl;
        }

        /// <summary>
        /// True only for an existing file longer than zero bytes. Before InitializeService the path
        /// is empty, FileInfo throws, and the result is false.
        /// </summary>
        protected virtual bool IsValidAgentDownload()
        {
            try
            {
                FileInfo updateZipFile = new FileInfo(latestAgentZipPath);
                return (updateZipFile != null && updateZipFile.Exists && updateZipFile.Length > 0);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat(" [{1}] {0}", string.Format("exception reading msi file info : {0}", e), serviceDisplayName);
                return false;
            }
        }
        #endregion
    }
}
