/*
 * Base for update views. It holds the controller, the last error code and an exception message,
 * and turns them into DownloadCompleted and UpdateCompleted events whose arguments carry
 * "download.status=N" or "update.status=N". Initialize(Dictionary) pulls uri, version and filename
 * out of args and hands them to the three-string Initialize, which subclasses override to build
 * their setup. It also offers a static zip extractor that logs failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using AutoUpdate;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Updater
{
    public class AutoUpdateBaseView
    {
        protected IUpdateApplicationController controller;
        protected string exceptionInfo;

        public event EventHandler DownloadCompleted;
        public event EventHandler UpdateCompleted;
        public event EventHandler<LogEventArgs> LogEvent;

        /// <summary>
        /// Stays 0, ERROR_SUCCESS, until a subclass handler records another code.
        /// </summary>
        protected int lastKnownError = Constants.ERROR_SUCCESS;

        public int GetLastError()
        {
            return lastKnownError;
        }

        public string GetExceptionMessage()
        {
            return exceptionInfo;
        }

        /// <summary>
        /// ZipFile.ExtractToDirectory throws IOException when a destination file already exists;
        /// that and any other error is only logged, so the method returns normally either way.
        /// </summary>
        public static void ExtractZip(string sourceZipName, string destinationPath)
        {
            AgentLogger.Instance.Log.DebugFormat("Extracting new agent.");
            try
            {
                ZipFile.ExtractToDirectory(sourceZipName, destinationPath);
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
            }
        }

        protected void RaiseDownloadEvent()
        {
            // With no subscribers nothing happens; with lastKnownError 2, the event text is
            // "download.status=2".
            if (DownloadCompleted != null)
                DownloadCompleted(this, new InfoEventArgs(string.Format("download.status={0}", lastKnownError)));
        }

        /// <summary>
        /// A null argument keeps the previous exceptionInfo before the download event is raised.
        /// </summary>
        protected void RaiseDownloadErrorEvent(UpdateApplicationErrorEventArgs e)
        {
            if (e != null)
                exceptionInfo = e.EventMessage;
            RaiseDownloadEvent();
        }

        protected void RaiseUpdateEvent()
        {
            if (UpdateCompleted != null)
            {
                UpdateCompleted(this, new InfoEventArgs(string.Format("update.status={0}", lastKnownError)));
            }
        }

        protected void RaiseErrorEvent(UpdateApplicationErrorEventArgs e)
        {
            if (e != null)
                exceptionInfo = e.EventMessage;
            RaiseUpdateEvent();
        }

        protected void LogEventInfo(string eventInfo, EventLogType type = EventLogType.Information)
        {
            if (LogEvent != null)
            {
                LogEvent(this, new LogEventArgs(eventInfo, type));
            }
        }

        /// <summary>
        /// Keys match case-insensitively because they are lowercased first, while values are kept
        /// as given; unknown keys are ignored and missing ones stay empty. For example {"URI": "u",
        /// "Version": "1"} yields uri "u", appVersion "1" and fileName "". Null or empty args pass
        /// three empty strings on.
        /// </summary>
        protected virtual void Initialize(Dictionary<string, string> args)
        {
            string uri = "";
            string appVersion = "";
            string fileName = "";
            if (args != null && args.Count > 0)
            {
                foreach (string key in args.Keys)
                {
                    var k = key.ToLower();
                    var v = args[key];
                    switch (k)
                    {
                        case AgentUpdateConstants.URI_ARGS:
                            uri = v;
                            break;
                        case AgentUpdateConstants.VERSION_ARGS:
                            appVersion = v;
                            break;
                        case AgentUpdateConstants.FILENAME_ARGS:
                            fileName = v;
                            break;
                    }
                }
            }
            Initialize(uri, appVersion, fileName);
        }

        protected virtual void Initialize(string uri, string appVersion, string fileName)
        {
        }
    }
}
