/*
 * Tracker counts by kind: total, SQL, connections, web requests, cache and cloud calls, and
 * exceptions. Other-method and other-exception counts are read-only. It also has a start time, a
 * data flag and Print.
 */
using System;

namespace DotNetAgent.BasicTypes.Trackers.CountStore
{
    public interface ITrackerCountData
    {
        Int32 TotalCount { get; set; }
        Int32 OtherMethodCount { get; }
        Int32 SqlCount { get; set; }
        Int32 SqlConnectionCount { get; set; }
        Int32 WebRequestCount { get; set; }
        Int32 CacheCallCount { get; set; }
        Int32 CloudCallCount { get; set; }
        Int32 SqlExceptionCount { get; set; }
        Int32 TotalExceptionCount { get; set; }
        Int32 OtherExceptionCount { get; }
        DateTime StartTime { get; }
        Boolean HasData { get; }
        void Print();
        void SetStartTime(DateTime startTime);
    }
}
