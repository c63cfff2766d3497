/*
 * Names, a default port and local endpoint addresses for the agent service and the update service.
 */
namespace DotNetAgent.BasicTypes
{
  public class ServiceConstants
  {
		public const string CONNECTION_ADDRESS = "net.pipe://localhost/DotNetAgentService";
		public const string CONNECTION_HOST = "http://localhost";

    public const string SERVICE_NAME = "AgentService";
	  public const string SERVICE_PORT = "service.port";
	  public const int SERVICE_PORT_DV = 8000;
		public const string EVENT_LOG_NAME = ".Net_agent_apminsight";
		public const string EVENT_LOG_NAME_LOG = ".Net_agent_apminsight_log";
    public const string WINDOWS_SERVICE_NAME = ".net_agent_service";

		/// <summary>
		/// The update service has its own named-pipe address and an HTTP address with port 8001
		/// written in. That port is separate from SERVICE_PORT_DV (8000).
		/// </summary>
		public const string UPDATE_CONNECTION_ADDRESS = "net.pipe://localhost/DotNetAgentUpdateService";
		public const string UPDATE_CONNECTION_HOST_ADDRESS = "http://localhost:8001/AgentService";
  }
}
