/*
 * Database command tracker exposing command text, connection string, a db-root flag, a
 * SqlCommandType and query info.
 */
using DotNetAgent.Trackers.db;
using System;

namespace DotNetAgent.BasicTypes.Trackers.db
{
    public interface IDbCommandTracker : ITracker
    {
        String CommandText { get; }
        String ConnectionString { get; }
        Boolean IsDbRootTracker { get; }
        SqlCommandType CommandType { get; }
        IQueryInfo QueryInfo { get; }
    }
}
