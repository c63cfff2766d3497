namespace DotNetAgent.BasicTypes.Managers
{
    /// <summary>
    /// Holds the current sequence.
    /// </summary>
    public interface ISequenceManager
    {
    }
}
