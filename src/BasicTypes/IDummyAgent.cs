namespace DotNetAgent.BasicTypes
{
    /// <summary>
    /// Marks the agent that stands in while no real agent is created; it is never connected.
    /// </summary>
    public interface IDummyAgent : IAgent
    {
    }
}
