/*
 * Tracker exposing a database connection string.
 */
namespace DotNetAgent.BasicTypes.Trackers.db
{
    public interface IDbConnectionTracker:ITracker{
        string ConnectionString { get; }
    }
}
