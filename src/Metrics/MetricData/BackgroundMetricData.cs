/*
 * Holds response-time totals and an error count for a background metric while satisfying
 * IApdexMetricData, whose apdex members are fixed at zero here. It merges through the same
 * UpdateMetricData overloads as the apdex type, so the manager can handle both through one
 * interface. It serializes without any apdex fields.
 */
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.Metrics.MetricData;
using WelreRel.DotNetAgent.Logging;
using System.Collections.Generic;

namespace DotNetAgent.Metrics.MetricData
{
    public class BackgroundMetricData : ResponseTimeMetricData, IApdexMetricData
    {
        public long ErrorCount { get; protected set; }

        public int Satisfied { get { return 0; } }

        public int Toleration { get { return 0; } }

        public int Frustrated { get { return 0; } }

        public float Apdex { get { return 0f; } }

        public override void RecordData(long value)
        {
            base.RecordData(value);
        }

        public void RecordError()
        {
            ErrorCount++;
        }

        public override void ResetData()
        {
            base.ResetData();
            ErrorCount = 0;
        }

        public void UpdateMetricData(int s, int t, int f, float a, long responseTime, long min, long max, long count, long errorCount)
        {
            // The bucket counts and the score are ignored; only the response-time part and the
            // error count are merged.
            UpdateMetricData(responseTime, min, max, count);
            ErrorCount += errorCount;
        }

        public void UpdateMetricData(IApdexMetricData metricData)
        {
            base.UpdateMetricData(metricData);
            ErrorCount += metricData.ErrorCount;
        }

        public override void AddJSONObject(IList<object> jsonList)
        {
            IList<object> innerList = new List<object>();

            innerList.Add(ResponseTime);
            innerList.Add(MinResponseTime);
            innerList.Add(MaxResponseTime);
            innerList.Add(Count);
            // Five items: total, minimum, maximum, count and error count, with no apdex or bucket
            // values, unlike the nine-item apdex layout.
            innerList.Add(ErrorCount);
            // serialize metric part
            jsonList.Add(innerList);
        }

        public string ErrorType
        {
            get;
            protected set;
        }

        public void UpdateErrorMetricData(long count)
        {
            
        }
    }
}
