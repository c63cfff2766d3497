/*
 * Runs an agent download through an update controller and reports outcomes as events and status
 * codes. The constructor turns args into Config and subscribes the handlers. DownloadNew runs
 * StartDownload on a new thread, which requests the new version only while retryAttempts is 0 and
 * then sets it to 1. A failed download arms a one-shot 60-second timer whose callback calls
 * StartDownload again; with retryAttempts at 1, that call raises DownloadCompleted with the
 * failure code instead of downloading. Handlers write lastKnownError and exceptionInfo, which
 * GetLastError and GetExceptionMessage return.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Threading;
using System.Timers;
using AutoUpdate;
using WelreRel.DotNetAgent.Logging;
using Timer = System.Timers.Timer;

namespace DotNetAgent.Updater
{
    [System.Security.SecuritySafeCritical]
    public class AgentUpdaterView : AutoUpdateBaseView, IAutoUpdateView
    {
        /// <summary>
        /// Delay in milliseconds, 60 seconds, between a failed download and the timer callback that
        /// reports it.
        /// </summary>
        private const int SLEEPTIME = 60000;

        public AutoUpdateConfig Config { get; private set; }

        /// <summary>
        /// 0 means no download has been requested since the last success; StartDownload sets it to
        /// 1 after requesting, and DownloadSuccess puts it back to 0.
        /// </summary>
        private int retryAttempts = 0;
        /// <summary>
        /// Only the first UpdateFailed is absorbed here; every later one raises UpdateCompleted.
        /// </summary>
        private int updateAttempts = 0;
        /// <summary>
        /// Created on the first download failure, then closed and nulled by its own callback, so
        /// the next failure builds a new one.
        /// </summary>
        private Timer downloadTimer = null;

        public AgentUpdaterView(Dictionary<string, string> args)
        {
            Initialize(args);
        }

        /// <summary>
        /// The first failure records status 4 and the message without an event; from the second
        /// failure on, RaiseErrorEvent raises UpdateCompleted with "update.status=4".
        /// </summary>
        public void controller_UpdateFailed(object sender, UpdateApplicationErrorEventArgs e)
        {
            lastKnownError = Constants.ERROR_UPDATE_FAILED;
            if (e != null)
                exceptionInfo = e.EventMessage;
            if (updateAttempts == 0) {
                updateAttempts++;
            }
            else {
                RaiseErrorEvent(e);
            }
        }

        /// <summary>
        /// Raises UpdateCompleted with "update.status=3" on every call, without the first-failure
        /// grace that controller_UpdateFailed gives.
        /// </summary>
        public void controller_RollbackFailed(object sender, UpdateApplicationErrorEventArgs e)
        {
            lastKnownError = Constants.ERROR_ROLLBACK_FAILED;
            RaiseErrorEvent(e);
        }

        public void controller_DownloadFailed(object sender, UpdateApplicationErrorEventArgs e)
        {
            AgentLogger.Instance.Log.WarnFormat("Download attempt #{0} failed at {1}", retryAttempts, DateTime.Now.ToLongTimeString());
            if (e != null)
                exceptionInfo = e.EventMessage;
            lastKnownError = Constants.ERROR_DOWNLOAD_FAILED;
            // A second failure while the timer is still pending reuses it rather than creating
            // another; AutoReset false makes it fire once per Start.
            if (downloadTimer == null) {
                downloadTimer = new Timer(SLEEPTIME);
                downloadTimer.Elapsed += downloadTimer_Elapsed;
                downloadTimer.AutoReset = false;
            }
            downloadTimer.Start();
        }

        /// <summary>
        /// Resetting retryAttempts lets the next DownloadNew request a download again; the event
        /// carries "download.status=0".
        /// </summary>
        public void controller_DownloadSuccess(object sender, UpdateApplicationEventArgs e)
        {
            lastKnownError = Constants.ERROR_SUCCESS;
            exceptionInfo = string.Empty;
            retryAttempts = 0;
            RaiseDownloadEvent();
        }

        public void controller_DownloadProgress(object sender, UpdateApplicationEventArgs e)
        {
            lastKnownError = Constants.ERROR_SUCCESS;
        }

        public void controller_UpdateSuccess(object sender, UpdateApplicationEventArgs e)
        {
            lastKnownError = Constants.ERROR_SUCCESS;
            exceptionInfo = string.Empty;
        }

        /// <summary>
        /// Returns at once, and the request runs on another thread; Config is non-null here because
        /// the constructor's Initialize sets it.
        /// </summary>
        public void DownloadNew()
        {
            AgentLogger.Instance.Log.DebugFormat("Update triggered for version {0}", Config.Version);
            StartThread(StartDownload);
        }

        [System.Security.SecuritySafeCritical]
        protected override void Initialize(string uri, string appVersion, string fileName)
        {
            Config = new AutoUpdateConfig(uri, appVersion, fileName);
            // The controller is created with this view, and its events are wired to the handlers
            // above, which are what change lastKnownError and raise the events.
            controller = UpdateApplicationController.CreateController(this);
            controller.DownloadSuccess += controller_DownloadSuccess;
            controller.DownloadProgress += controller_DownloadProgress;
            controller.DownloadFailed += controller_DownloadFailed;
            controller.UpdateSuccess += controller_UpdateSuccess;
            controller.UpdateFailed += controller_UpdateFailed;
        }

        private void StartDownload()
        {
            if (retryAttempts == 0)
            {
                controller.DownloadNewVersion();
                retryAttempts++;
                AgentLogger.Instance.Log.DebugFormat("Downloading {0} times", retryAttempts);
            }
            else
            {
                // Reached from the retry timer: it reports the current lastKnownError, normally
                // ERROR_DOWNLOAD_FAILED, through DownloadCompleted.
                RaiseDownloadEvent();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once the 60 seconds pass; the timer is disposed only after
        /// the report.
        /// </summary>
        void downloadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StartDownload();
            if (downloadTimer != null) {
                downloadTimer.Close();
                downloadTimer = null;
            }
        }

        private void StartThread(ThreadStart target)
        {
            // A Thread created this way is a foreground thread, so the process keeps running until
            // the request returns.
            new Thread(target).Start();
        }

        /// <summary>
        /// Returns ERROR_UPDATE_FAILED when a step throws or reports a failure. The helper steps
        /// catch their own errors; a failed backup of the agent files stops the update before any
        /// file is replaced.
        /// </summary>
        public static int SetNewAgent(string newAgentVersion, string agentZipPath)
        {
            // Starts as success and is only ever lowered to ERROR_UPDATE_FAILED, so after the
            // backup each later step still runs when an earlier one failed.
            int status = Constants.ERROR_SUCCESS;
            string agentHomePath = global::DotNetAgent.Util.AgentUtility.GetAgentHomePath();
            // Source of the new profiler DLLs and the license file; agentHomePath receives the
            // extracted zip and the replaced profiler and license files.
            string agentDownloadPath = Utility.GetAgentDownloadPath();
            try
            {
                // extract the zip file
                ExtractZip(agentZipPath, agentHomePath);
                // copy old agent files and replace new agent files and replace license file
                if (!Utility.BackUpAgentFiles(Utility.AgentStorePath))
                    return Constants.ERROR_UPDATE_FAILED;
                if (!BackUpAndCopyProfilerFiles(agentHomePath, agentDownloadPath))
                    status = Constants.ERROR_UPDATE_FAILED;
                if (!CopyAgentFiles())
                    status = Constants.ERROR_UPDATE_FAILED;
                if (!Utility.ReplaceAdditionalDepsDirectory())
                    status = Constants.ERROR_UPDATE_FAILED;
                // replace license file
                Utility.CopyFile(Utility.GetLicenseFilePath(agentDownloadPath), Utility.GetLicenseFilePath(agentHomePath), true);
            }
            catch (Exception e)
            {
                status = Constants.ERROR_UPDATE_FAILED;
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
            }
            return status;
        }

        /// <summary>
        /// Renames the existing 64- and 32-bit profiler DLLs before copying, so the old files
        /// remain as backups. A file whose backup fails is not replaced; returns false when a
        /// backup or a copy fails.
        /// </summary>
        private static bool BackUpAndCopyProfilerFiles(string agentHomePath, string agentDownloadPath)
        {
            try
            {
                // replace profiler component
                string newProfileAgent64Path = Utility.GetProfilerDLLPath(agentDownloadPath, "ClrProfilerAgent.dll", true);
                string newProfileAgent32Path = Utility.GetProfilerDLLPath(agentDownloadPath, "ClrProfilerAgent.dll", false);
                string existingProfileAgent64Path = Utility.GetProfilerDLLPath(agentHomePath, "ClrProfilerAgent.dll", true);
                string existingProfileAgent32Path = Utility.GetProfilerDLLPath(agentHomePath, "ClrProfilerAgent.dll", false);
                // backup existing profile agent dlls.
                AgentLogger.Instance.Log.Debug("Backing up profiler files..");
                bool isProfiler64BackedUp = Utility.RenameFile(existingProfileAgent64Path);
                bool isProfiler32BackedUp = Utility.RenameFile(existingProfileAgent32Path);
                // copy new profile agent dlls
                AgentLogger.Instance.Log.Debug("Copying new profiler files..");
                // Each bitness is handled on its own, so one DLL can be replaced while the other
                // is skipped or fails; the method then returns false even though a file changed.
                bool isProfiler64Copied = isProfiler64BackedUp && Utility.CopyFile(newProfileAgent64Path, existingProfileAgent64Path, true);
                bool isProfiler32Copied = isProfiler32BackedUp && Utility.CopyFile(newProfileAgent32Path, existingProfileAgent32Path, true);
                return isProfiler64Copied && isProfiler32Copied;
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Copies the download store into the agent store; an exception is logged and becomes
        /// false, which SetNewAgent turns into ERROR_UPDATE_FAILED.
        /// </summary>
        private static bool CopyAgentFiles()
        {
            try
            {
                AgentLogger.Instance.Log.Debug("Copying new agent files..");
                return Utility.CopyFiles(Utility.AgentDownloadStorePath, Utility.AgentStorePath);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
                return false;
            }
        }
    }
}
