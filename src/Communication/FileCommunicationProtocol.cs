/*
 * Transport that sends nothing over the network. Connect, Send and SendThreadProfileData each
 * report success with code 0 and LicenseOk, and Send only writes the payload to the debug log.
 * Send(object) goes through Send(string, object, object) with the "data" operation, and
 * Initialize, Stop and SendConfiguration do nothing.
 */
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.Communication.Response;
using WelreRel.DotNetAgent.Logging;
using System.Collections.Generic;
using System.Net;

namespace DotNetAgent.Communication
{
    public class FileCommunicationProtocol : CommunicationProtocol, IFileCommunicationProtocol
    {
        /// <summary>
        /// Keeps the configuration manager so that GetConnectionInfo can read the agent server port
        /// from the application config.
        /// </summary>
        public FileCommunicationProtocol(IConfigurationManager configManager):base(configManager)
        {
            ConfigManager = configManager;
        }

        public string FileName
        {
            get;
            set;
        }

        public override IResponseManager ResponseManager
        {
            get;
            protected set;
        }
        public override void Initialize(string instanceName)
        {
            return;
        }

        public override ICommunicationStatus Connect(object param)
        {
            AgentLogger.Instance.Log.InfoFormat("Connected to {0}", this.GetType());
            return new CommunicationStatus(new ResponseCode(0, "File: Connect", ResponseCodeType.LicenseOk));
        }

        public override ICommunicationStatus Send(object data)
        {
            return Send("data", data, null);
        }

        /// <summary>
        /// Returns a flat dictionary, not the nested agent_info/environment structure of the HTTP
        /// transport. "application.type" is fixed to ".Net" whatever applicationType is passed, the
        /// host name comes from DNS and the port comes from the application config.
        /// </summary>
        public override object GetConnectionInfo(string applicationName, ApplicationType applicationType)
        {
            Dictionary<string, object> dataToSend = new Dictionary<string, object>();
            dataToSend["application.type"] = ".Net";
            dataToSend["application.name"] = applicationName;
            dataToSend["hostname"] = System.Net.Dns.GetHostName();
            dataToSend["port"] = ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().AgentServerPort;
            return dataToSend;
        }
        /// <summary>
        /// Ignores addnInfo and never calls CreateData, so the log shows the raw data object's
        /// ToString output rather than a JSON payload.
        /// </summary>
        public override ICommunicationStatus Send(string operation, object data, object addnInfo)
        {
            AgentLogger.Instance.Log.DebugFormat("The payload sent from {0} for operation {1} is {2}: ", this.GetType(), operation, data);
            return new CommunicationStatus(new ResponseCode(0, "File: Send", ResponseCodeType.LicenseOk));
        }

        public override void Stop(object param)
        {
            // Do nothing;
        }

        public override void SendConfiguration()
        {
            // Do nothing;
        }

        public IConfigurationManager ConfigManager
        {
            get;
            protected set;
        }

        /// <summary>
        /// Reports the same success code as Send but without the debug log entry.
        /// </summary>
        public override ICommunicationStatus SendThreadProfileData(string operation, object data, object additionalInfo)
        {
            return new CommunicationStatus(new ResponseCode(0, "File: Send", ResponseCodeType.LicenseOk));
        }

    }
}
