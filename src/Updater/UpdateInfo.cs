/*
 * Persists the update version, status and exception text in a key=value property file. The
 * constructor loads the values from the file when it exists and falls back to defaults otherwise.
 * The setters change only the in-memory values, and Save rewrites the whole file from them. The
 * exception text goes through the JSON formatter on save and back on load. Loading and saving both
 * log exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes;
using DotNetAgent.Util;

namespace DotNetAgent.Updater
{
    public class UpdateInfo : IUpdateInfo
    {
        /// <summary>
        /// Set first in Initialize, so Save still targets this path even when loading fails
        /// part-way.
        /// </summary>
        private string updaterInfoFile = string.Empty;
        public UpdateInfo(string updaterInfoFile)
        {
            Initialize(updaterInfoFile);
        }

        public string UpdateVersion { get; set; }
        public int UpdateStatus { get; set; }
        public string ExceptionInfo { get; set; }

        public void SetStatus(int status)
        {
            UpdateStatus = status;
        }

        public void SetVersion(string version)
        {
            UpdateVersion = version;
        }

        public void SetExceptionInfo(string exceptionInfo)
        {
            ExceptionInfo = exceptionInfo;
        }

        public void Save()
        {
            try
            {
                // Produces lines such as "update.version=4.5" and "update.status=0"; the exception
                // text is stored in its JSON form.
                Dictionary<string, object> tempMap = new Dictionary<string, object>
                {
                    {"update.version", UpdateVersion },
                    {"update.status", UpdateStatus.ToString() },
                    {"exception.info", JSONAdaptor.JSONFormatter.Instance.ToJSON(ExceptionInfo ?? string.Empty)}
                };
                var stringBuilder = new StringBuilder(100);
                foreach (var map in tempMap)
                {
                    stringBuilder.AppendLine(string.Format("{0}={1}", map.Key, map.Value));
                }
                // Replaces the file's entire contents, so only these three keys remain.
                File.WriteAllText(updaterInfoFile, stringBuilder.ToString());
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception saving update.info {0}", e);
            }
        }

        private void Initialize(string updaterInfoFile)
        {
            try
            {
                this.updaterInfoFile = updaterInfoFile;
                PropertyFileReader fileReader;
                // A missing file yields an empty dictionary, so each getter returns its default:
                // version "4.5", status 0 and exception "".
                if (File.Exists(updaterInfoFile))
                    fileReader = PropertyFileReader.ReadFromFile(updaterInfoFile);
                else
                    fileReader = new PropertyFileReader(new System.Collections.Specialized.StringDictionary());
                UpdateVersion = fileReader.GetStringProperty("update.version", "4.5");
                UpdateStatus = fileReader.GetIntProperty("update.status", Constants.ERROR_SUCCESS);
                var data = fileReader.GetStringProperty("exception.info", string.Empty);
                // When the formatter returns null, Convert.ToString gives an empty string rather
                // than null.
                ExceptionInfo = Convert.ToString(JSONAdaptor.JSONFormatter.Instance.ToObject(data));
            }
            catch (Exception e)
            {
                // Properties assigned before the failure keep their loaded values; the rest stay
                // null or 0.
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception loading update.info {0}", e);
            }
        }
    }
}
