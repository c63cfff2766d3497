/*
 * Keeps two count sets, captured and uncaptured, plus a per-name tally of external components, and
 * turns the counts into summary text. The count objects are created once and exposed through the
 * interface, so callers update them in place and summaries always read current values. The header
 * sums both sets through TrackerCountData's + operator. The footer reports only the uncaptured
 * set.
 */
using DotNetAgent.BasicTypes.Trackers.CountStore;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DotNetAgent.Trackers.CountStore
{
    public class TrackerCountStore : ITrackerCountStore
    {
        /// <summary>
        /// A concurrent map so RecordExternalComponent can be called from several threads. It is
        /// also exposed as IDictionary, and writes made through that property bypass AddOrUpdate.
        /// </summary>
        private ConcurrentDictionary<string, int> externalCompCountMap = new ConcurrentDictionary<string, int>();
        private TrackerCountData capturedTrackerCountData = new TrackerCountData();
        private TrackerCountData unCapturedTrackerCountData = new TrackerCountData();
        public ITrackerCountData CapturedTrackerCountData { get { return capturedTrackerCountData; } }

        public ITrackerCountData UnCapturedTrackerCountData { get { return unCapturedTrackerCountData; } }

        public IDictionary<string, int> ExternalCompCountMap { get { return externalCompCountMap; } }

        /// <summary>
        /// A plain settable value that is not derived from the map above.
        /// </summary>
        public long ExternalComponentCount { get; set; }

        public void RecordExternalComponent(string componentName)
        {
            // The first call for a name stores 1, and each later call adds one. A null name makes
            // ConcurrentDictionary throw ArgumentNullException.
            externalCompCountMap.AddOrUpdate(componentName, 1, (name, count) => count + 1);
        }

        public string GetHeaderSummary()
        {
            StringBuilder result = new StringBuilder("Call summary:");
            // A new summed object is made on each call, so the stored counts are not changed.
            ITrackerCountData fullCount = this.capturedTrackerCountData + this.unCapturedTrackerCountData;
            if (fullCount.SqlCount > 0) result.AppendFormat(" {0} SQL call(s) +", fullCount.SqlCount);
            if (fullCount.SqlConnectionCount > 0) result.AppendFormat(" {0} SQL connection(s) +", fullCount.SqlConnectionCount);
            if (fullCount.WebRequestCount > 0) result.AppendFormat(" {0} Web request call(s) +", fullCount.WebRequestCount);
            if(fullCount.CloudCallCount > 0) result.AppendFormat(" {0} Cloud call(s) +", fullCount.CloudCallCount);
            if (fullCount.CacheCallCount > 0) result.AppendFormat(" {0} Cache call(s) +", fullCount.CacheCallCount);
            if (fullCount.SqlExceptionCount > 0) result.AppendFormat(" {0} SQL exception(s) +", fullCount.SqlExceptionCount);
            if (fullCount.OtherExceptionCount > 0) result.AppendFormat(" {0} Other exception(s) +", fullCount.OtherExceptionCount);
            if(fullCount.OtherMethodCount > 0) result.AppendFormat(" {0} Other method call(s) +", fullCount.OtherMethodCount);
            // Example: Sql 2, Web 1, Total 5 and nothing else gives 'Call summary: 2 SQL call(s) +
            // 1 Web request call(s) + 2 Other method call(s) '. The last '+' is trimmed but the
            // space before it stays. With all counts zero the result is 'Call summary:'.
            return result.ToString().TrimEnd('+');
        }

        public string GetFooterSummary()
        {
            StringBuilder result = new StringBuilder();
            // Same order and wording as the header, with no prefix and no trimming. All-zero
            // uncaptured counts give an empty string, and any other result ends with ' +'.
            if (this.unCapturedTrackerCountData.SqlCount > 0) result.AppendFormat(" {0} SQL call(s) +", this.unCapturedTrackerCountData.SqlCount);
            if (this.unCapturedTrackerCountData.SqlConnectionCount > 0) result.AppendFormat(" {0} SQL connection(s) +", this.unCapturedTrackerCountData.SqlConnectionCount);
            if (this.unCapturedTrackerCountData.WebRequestCount > 0) result.AppendFormat(" {0} Web request call(s) +", this.unCapturedTrackerCountData.WebRequestCount);
            if (this.unCapturedTrackerCountData.CloudCallCount > 0) result.AppendFormat(" {0} Cloud call(s) +", this.unCapturedTrackerCountData.CloudCallCount);
            if (this.unCapturedTrackerCountData.CacheCallCount > 0) result.AppendFormat(" {0} Cache call(s) +", this.unCapturedTrackerCountData.CacheCallCount);
            if (this.unCapturedTrackerCountData.SqlExceptionCount > 0) result.AppendFormat(" {0} SQL exception(s) +", this.unCapturedTrackerCountData.SqlExceptionCount);
            if (this.unCapturedTrackerCountData.OtherExceptionCount > 0) result.AppendFormat(" {0} Other exception(s) +", this.unCapturedTrackerCountData.OtherExceptionCount);
            if (this.unCapturedTrackerCountData.OtherMethodCount > 0) result.AppendFormat(" {0} Other method call(s) +", this.unCapturedTrackerCountData.OtherMethodCount);
            return result.ToString();
        }
    }
}
