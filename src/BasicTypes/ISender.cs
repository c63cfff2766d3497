/*
 * Sends a communicator's data, with a separate call for thread profile data.
 */
namespace DotNetAgent.BasicTypes
{
    public interface ISender
    {
        void Send(IAgentCommunicator agentCommunicator, object addnInfo);

        void SendThreadProfileData(IAgentCommunicator agentCommunicator, object addnInfo);
    }
}
