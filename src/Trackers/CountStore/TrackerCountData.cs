/*
 * Counters for one set of tracked calls, split by kind, with two further counts derived on every
 * read. The + operator adds the stored counters field by field into a new object so summaries can
 * combine two sets. HasData tells whether any stored counter is positive.
 */
using DotNetAgent.BasicTypes.Trackers.CountStore;
using WelreRel.DotNetAgent.Logging;
using System;

namespace DotNetAgent.Trackers.CountStore
{
    public class TrackerCountData : ITrackerCountData
    {
        public int TotalCount { get; set; }

        public int SqlCount { get; set; }

        public int SqlConnectionCount { get; set; }

        public int WebRequestCount { get; set; }

        public int CacheCallCount { get; set; }

        public int CloudCallCount { get; set; }

        public int TotalExceptionCount { get; set; }

        public int SqlExceptionCount { get; set; }

        /// <summary>
        /// Example: Total 10, Sql 3, Web 2, TotalException 1 and all other counts 0 gives 10 - 6 =
        /// 4. The result is negative when the listed counts add up to more than TotalCount.
        /// </summary>
        public int OtherMethodCount { get { return this.TotalCount - (this.SqlCount + this.SqlConnectionCount + this.WebRequestCount + this.CloudCallCount + this.CacheCallCount + this.TotalExceptionCount); } }

        /// <summary>
        /// Example: 5 exceptions in total with 2 from SQL gives 3.
        /// </summary>
        public int OtherExceptionCount { get { return this.TotalExceptionCount - this.SqlExceptionCount; } }

        /// <summary>
        /// Only stored counters are summed; the derived counts follow from them, and StartTime
        /// stays at its default. Both operands must be non-null.
        /// </summary>
        public static ITrackerCountData operator +(TrackerCountData tc1, TrackerCountData tc2)
        {
            ITrackerCountData tcd = new TrackerCountData();
            tcd.CacheCallCount = tc1.CacheCallCount + tc2.CacheCallCount;
            tcd.CloudCallCount = tc1.CloudCallCount + tc2.CloudCallCount;
            tcd.SqlConnectionCount = tc1.SqlConnectionCount + tc2.SqlConnectionCount;
            tcd.SqlCount = tc1.SqlCount + tc2.SqlCount;
            tcd.SqlExceptionCount = tc1.SqlExceptionCount + tc2.SqlExceptionCount;
            tcd.TotalCount = tc1.TotalCount + tc2.TotalCount;
            tcd.TotalExceptionCount = tc1.TotalExceptionCount + tc2.TotalExceptionCount;
            tcd.WebRequestCount = tc1.WebRequestCount + tc2.WebRequestCount;
            return tcd;
        }

        public void Print()
        {
            // The guard means the message is formatted only when debug logging is enabled.
            if (AgentLogger.Instance.Log.IsDebugEnabled) AgentLogger.Instance.Log.DebugFormat("Method calls {0}, SQL Calls {1}, Remote Calls {2}, Cache Calls {3}, Cloud Calls {4}, SqlExceptions {5}, OtherExceptions {6}", this.TotalCount, this.SqlCount, this.WebRequestCount, this.CacheCallCount, this.CloudCallCount, this.SqlExceptionCount, this.TotalExceptionCount);
        }

        public bool HasData
        {
            // Derived counts are not checked, so any single positive stored counter is enough for
            // true.
            get { return this.TotalCount > 0 || this.SqlCount > 0 || this.SqlConnectionCount > 0 || this.WebRequestCount > 0 || this.CacheCallCount > 0 || this.CloudCallCount > 0 || this.SqlExceptionCount > 0 || this.TotalExceptionCount > 0; }
        }

        /// <summary>
        /// Changed only through SetStartTime; otherwise it keeps the default DateTime value.
        /// </summary>
        public DateTime StartTime { get; private set; }

        public void SetStartTime(DateTime startTime)
        {
            this.StartTime = startTime;
        }

        public TrackerCountData()
        {
        }
    }
}
