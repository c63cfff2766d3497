/*
 * Specialises the HTTP protocol for one agent instance. Initialize makes a per-instance directory,
 * points the instance info at a file inside it and subscribes to config updates from the response
 * manager. When the server sends new config, the handler applies it to the config manager and then
 * recomputes the log level from the application config before and after. CreateData builds the
 * request body, with a fixed empty-payload form for an empty string.
 */
using DotNetAgent.Util;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Generic;
using System.IO;

using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Config;
using WelreRel.DotNetAgent.BasicTypes;

namespace DotNetAgent.Communication
{
    public class AgentInstanceCommunicationProtocol : HttpCommunicationProtocol, IAgentInstanceCommunicationProtocol
    {
        public AgentInstanceCommunicationProtocol(IConfigurationManager configManager,string instanceName,bool autoInitilize) : base(configManager)
        {
            // With autoInitilize false, no directory is made and no config handler is attached
            // here until Initialize is called.
            if(autoInitilize)
            {
                Initialize(instanceName);
            }
        }


        #region CommunicationProtocol members
        public override void Initialize(string instanceName)
        {
            string infoDir=AgentUtility.GetDotNetAgentPath()+AgentUtility.PATHSEPERATOR+instanceName;
            if(!Directory.Exists(infoDir))
            {
                Directory.CreateDirectory(infoDir);
            }

            string infoFilePath = Path.Combine(infoDir, "apminsight.net.info");

            // The instance id starts empty. The info file is only named here, not read or written.
            AgentInstanceInfo = new AgentInstanceInfo(string.Empty,infoFilePath);
            ResponseManager.ConfigUpdated += new EventHandler<ConfigUpdateEventArgs>(ResponseManager_ConfigUpdated);
        }

        private void ResponseManager_ConfigUpdated(object sender, ConfigUpdateEventArgs e)
        {
            ConfigManager.UpdateConfigFromServer(e.CustomConfigTable);

            // The log level is compared using the configs from before and after the server update
            // applied just above, so the update must run first.
            AgentLogger.Instance.UpdateLogLevel(ConfigManager.GetPrevConfig<IAPMApplicationConfig>(), ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
        }

        public override string CreateData(string operation, object data)
        {
            string createdData = string.Empty;
            if (data != null)
            {
                // An empty string yields a JSON array of last reported time, current milliseconds
                // and an empty list. A list of protocol writers goes to the base class. Any other
                // data, including a non-empty string, leaves the result empty.
                if((data is string) && string.IsNullOrEmpty(data.ToString()))
                {
                    createdData = JSONAdaptor.JSONFormatter.Instance.ToJSON(new List<object>() { LastReportedTime, CurrMilliSeconds, new System.Collections.ArrayList() });
                }
                else if (data is List<IProtocolWriter>)
                {
                    createdData = base.CreateData(operation, data);
                }
                // The body is logged only when debug logging and the protected debug mode are both
                // on.
                if(AgentLogger.Instance.Log.IsDebugEnabled && ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().ProtectedDebugMode)
                    AgentLogger.Instance.Log.DebugFormat("Operation: {0}, Data: {1}", operation, createdData);
            }
            return createdData;
        }
        #endregion
    }
}
