/*
 * Holds one agent instance's identity and monitoring state in memory and mirrors it to a plain
 * key=value file. SaveAgentInfo rewrites the file from the properties and stamps LastModifiedTime.
 * UpdateAgentInstanceInfo reads the file back when it exists, and RemoveInstanceInfo deletes it
 * and clears the id. IsValid needs both the file on disk and a non-empty id.
 */
using System;
using System.IO;

using DotNetAgent.BasicTypes;
using DotNetAgent.Util;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Communication
{
    public class AgentInstanceInfo : IAgentInstanceInfo, ICloneable
    {
        private readonly string fileName;
        public AgentInstanceInfo(string instanceId,string fileName)
        {
            InstanceId=instanceId;
            this.fileName = fileName;

            // New instances count as managed until a file read or RemoveInstanceInfo sets
            // otherwise.
            IsInstanceManaged = true;
        }
        public void SaveAgentInfo()
        {
            try
            {
                // FileMode.Create truncates any existing file, so each save replaces all four keys
                // rather than appending.
                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("{0}={1}", "instance_id", InstanceId);
                    sw.WriteLine("{0}={1}", "instancemanaged", IsInstanceManaged.ToString());
                    sw.WriteLine("{0}={1}", "monitor.status", MonitorStatus.ToString());
                    // LastModifiedTime is assigned inside the write, so the saved value and the
                    // in-memory value match. It uses local time formatted with the current
                    // culture.
                    sw.WriteLine("{0}={1}", "last.modified.time", (LastModifiedTime = DateTime.Now).ToString());
                }
            }
            catch (Exception ex)
            {
                // Write failures are logged, not thrown. The properties keep their values, so the
                // agent carries on with the id held in memory only.
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception while saving instance id. {0} - {1}. InstanceId is maintained only in memory.", ex.Message, ex.GetType().ToString());
            }
        }
        #region IAgentInstanceInfo members
        public bool IsAgentInfoAvailable
        {
            get
            {
                return File.Exists(fileName);
            }
        }
        public bool IsInstanceManaged { get; set; }
        public int MonitorStatus { get; set; }
        public string InstanceId
        {
            get;
            set;
        }

        public DateTime LastModifiedTime { get; private set; }

        public bool UpdateAgentInstanceInfo()
        {
            bool isSuccess = false;
            if(IsAgentInfoAvailable)
            {
                PropertyFileReader instancePropertyFileReader = PropertyFileReader.ReadFromFile(fileName);
                // Missing keys fall back to an empty id, managed set to true and status 0.
                InstanceId = instancePropertyFileReader.GetStringProperty("instance_id", "");
                IsInstanceManaged = instancePropertyFileReader.GetBooleanProperty("instancemanaged", true);
                MonitorStatus = instancePropertyFileReader.GetIntProperty("monitor.status", 0);

                try
                {
                    // The text is parsed with the current culture, matching how SaveAgentInfo
                    // wrote it. An unparseable value is logged and replaced with the current time.
                    LastModifiedTime = Convert.ToDateTime(instancePropertyFileReader.GetStringProperty("last.modified.time", System.DateTime.Now.ToString()));
                }
                catch(Exception ex)
                {
                    AgentLogger.Instance.Log.CriticalErrorFormat("Exception while saving reading last modified time. {0} - {1}..", ex.Message, ex.GetType().ToString());
                    LastModifiedTime = System.DateTime.Now;
                }

                isSuccess = true;
            }
            return isSuccess;
        }
        public void RemoveInstanceInfo()
        {
            // After this, IsValid is false because the file is gone, even before the id is
            // cleared.
            if (!string.IsNullOrEmpty(fileName))
                if (File.Exists(fileName))
                    File.Delete(fileName);

            this.InstanceId = string.Empty;
            this.IsInstanceManaged = false;
        }

        #endregion

        #region ICloneable members
        /// <summary>
        /// The copy shares the file path, so saving either object writes the same file.
        /// MonitorStatus and LastModifiedTime are not copied, leaving 0 and the default DateTime.
        /// </summary>
        public object Clone()
        {
             return new AgentInstanceInfo(InstanceId, fileName)
             {
                 IsInstanceManaged = IsInstanceManaged
             };
        }
        #endregion

        public bool IsValid()
        {
            return (IsAgentInfoAvailable && !string.IsNullOrEmpty(InstanceId));
        }
    }
}
