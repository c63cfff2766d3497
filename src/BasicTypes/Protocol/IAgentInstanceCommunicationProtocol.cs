namespace DotNetAgent.BasicTypes.Protocol
{
    /// <summary>
    /// Marks the protocol that connects one agent instance to the collector.
    /// </summary>
    public interface IAgentInstanceCommunicationProtocol : IHttpCommunicationProtocol
    {
    }
}
