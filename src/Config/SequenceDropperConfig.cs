/*
 * Holds the list of sequence drop patterns, loaded from a list file and replaceable from a server
 * map or another config. The map and config updates clear and refill the same list object, while a
 * file read replaces it with a new list. AgentConfigMap returns the live list under
 * sequence.drop.list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Util;

using WelreRel.DotNetAgent.Logging;


namespace DotNetAgent.Config
{
    public class SequenceDropperConfig : ISequenceDropperConfig
    {
        public SequenceDropperConfig(string seqDropConfFile)
        {
            Initialize(seqDropConfFile);
        }
        public SequenceDropperConfig(ISequenceDropperConfig sequenceDropperConfig)
        {
            SequenceDropList = new List<string>();
            UpdateConfiguration(sequenceDropperConfig);
        }

        #region IUpdatable methods
        public void UpdateConfiguration(string seqDropConfigFile)
        {
            Initialize(seqDropConfigFile);
        }

        private void Initialize(string seqDropConfigFile)
        {
            try
            {
                SequenceDropConfigFile = seqDropConfigFile;

                ListFileReader listFileReader = ListFileReader.ReadFromFile(seqDropConfigFile);

                List<string> sequenceDropList = new List<string>(200);
                // A null reader means no list was read. The list is then empty, and IsInitialized
                // keeps its previous value.
                if (listFileReader != null)
                {
                    sequenceDropList = listFileReader.ValueCollection;
                    IsInitialized = true;
                }

                // The patterns are copied into a new list so later Clear and Add calls do not
                // alter the reader's collection.
                SequenceDropList = new List<string>(sequenceDropList);
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown. SequenceDropList is left as it was, though the
                // file path has already been updated.
                AgentLogger.Instance.Log.ErrorFormat("Exception : {0} ", ex.Message);
            }
        }

        public void UpdateConfiguration(Hashtable configMap)
        {
            if (configMap == null)
                return;
            try
            {
                AgentLogger.Instance.Log.DebugFormat("Updating Configuration for sequence dropper config...!");
                if (configMap.ContainsKey("sequence.drop.list"))
                {
                    // The list is cleared before the value is read. A value that is not an
                    // ArrayList leaves the list empty, and a non-string element stops the copy
                    // part way. Either exception is logged, not thrown.
                    SequenceDropList.Clear();
                    foreach (string pattern in configMap["sequence.drop.list"] as ArrayList)
                    {
                        SequenceDropList.Add(pattern);
                    }
                }
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at SequenceDropperConfig.UpdateConfiguration(Hashtable) : {0} ", ex.Message);
            }
        }

        /// <summary>
        /// Copies the path and patterns into the existing list; a config of any other type is
        /// ignored.
        /// </summary>
        public void UpdateConfiguration(IConfig config)
        {
            ISequenceDropperConfig sdConfig = config as ISequenceDropperConfig;

            if (sdConfig != null)
            {
                SequenceDropConfigFile = sdConfig.SequenceDropConfigFile;
                SequenceDropList.Clear();
                foreach (string pattern in sdConfig.SequenceDropList)
                {
                    SequenceDropList.Add(pattern);
                }
            }
        }
        #endregion

        #region Config members
        public bool IsInitialized { get; private set; }

        public string PrintConfig()
        {
            return string.Format("Sequence dropper patterns count : {0}", SequenceDropList.Count);
        }

        #endregion

        #region ISequenceDropperConfig members

        public string SequenceDropConfigFile { get; private set; }

        public IList<string> SequenceDropList { get; private set; }

        public Dictionary<string, object> AgentConfigMap
        {
            get
            {
                Dictionary<string, object> AgentConfigMap = new Dictionary<string, object>();
                // The live list is returned, not a copy, so changes made through this map show in
                // the config.
                AgentConfigMap["sequence.drop.list"] = SequenceDropList;
                return AgentConfigMap;
            }
        }

        public Dictionary<string, object> ServerConfigMap
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The path starts with a backslash, so it joins to a directory path by plain
        /// concatenation.
        /// </summary>
        public static string GetConfigFile()
        {
            return @"\transaction_drop_patterns.conf";
        }

        public Dictionary<string, object> HiddenConfigMap
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Updates the agent multiplier memory structure with given muliplier map
        /// </summary>
        /// <param name="multiplierMap">The multiplier map (profilingLevel, multiplier value)</param>
        public void UpdateMultiplier(Hashtable multiplierMap)
        {
            // empty, agent has no constraints in the system
        }
        #endregion
    }
}
