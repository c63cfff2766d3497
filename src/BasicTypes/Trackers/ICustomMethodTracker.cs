namespace DotNetAgent.BasicTypes.Trackers
{
    /// <summary>
    /// Marks a tracker of an instrumented custom method.
    /// </summary>
    public interface ICustomMethodTracker : ITracker
    {
    }
}
