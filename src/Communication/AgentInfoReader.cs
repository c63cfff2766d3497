/*
 * Keeps a map from application name to instance id, loaded from a JSON file and written back to
 * the same path. Initialize loads the file into the map. SetInstanceId adds an entry only for a
 * name not yet present. SaveAgentInfo writes the whole map out.
 */
using WelreRel.DotNetAgent.BasicTypes;
using System;
using System.Collections;
using System.Collections.Generic;

namespace DotNetAgent.Communication
{
    public class AgentInfoReader
    {
        private readonly string infoFilePath = null;
        private Dictionary<string, string> agentInfoDict = new Dictionary<string, string>();


        public AgentInfoReader(string infoFilePath)
        {
            this.infoFilePath = infoFilePath;
        }
        public bool Initialize()
        {
            bool isSuccess = false;
            try
            {
                // Any exception here, such as a failed cast when the top value is not a Hashtable,
                // is swallowed and Initialize returns false. A null result still counts as success
                // and leaves the map as it was.
                Hashtable infoDict = (Hashtable) JSONAdaptor.JSONFormatter.Instance.ReadObjectFromFile(infoFilePath);
                if(infoDict!=null)
                {
                    IDictionaryEnumerator enumerator = infoDict.GetEnumerator();
                    while(enumerator.MoveNext())
                    {
                        // Keys and values are stored as strings, and an existing key is
                        // overwritten, so repeated calls merge into the map.
                        agentInfoDict[Convert.ToString(enumerator.Key)] = Convert.ToString(enumerator.Value);
                    }
                }
                isSuccess = true;
            }
            catch(Exception)
            {

            }
            return isSuccess;
        }
        public string GetInstanceId(string applicationName)
        {
            string instanceId = string.Empty;
            // For a missing name, TryGetValue sets instanceId to null, so callers get null rather
            // than the empty string.
            agentInfoDict.TryGetValue(applicationName, out instanceId);
            return instanceId;
        }
        public bool SetInstanceId(string applicationName, string instanceId)
        {
            if(agentInfoDict.ContainsKey(applicationName))
            {
                return false;
            }
            else
            {
                agentInfoDict[applicationName] = instanceId;
                return true;
            }
        }
        public bool SaveAgentInfo()
        {
            return JSONAdaptor.JSONFormatter.Instance.WriteToFile(infoFilePath, agentInfoDict);
        }
    }
}
