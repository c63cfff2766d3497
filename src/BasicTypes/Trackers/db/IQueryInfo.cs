/*
 * SQL text, table, operation, normality flags and records affected with its setter, plus a
 * settable external flag for a query.
 */
using System;

namespace DotNetAgent.BasicTypes.Trackers.db
{
    public interface IQueryInfo
    {
        String Sql { get; }
        String Table { get; }
        String Operation { get; }
        Boolean IsQueryNormal { get; }
        Boolean IsLengthNormal { get; }
        Int32 RecordsAffected { get; }
        Boolean IsExternal { get; set; }
        void SetRecordsAffected(Int32 count);
    }
}
