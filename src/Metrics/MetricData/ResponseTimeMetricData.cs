/*
 * Accumulates response-time samples as a total time, a minimum, a maximum and a sample count.
 * Single samples come in through RecordData, and pre-aggregated batches through either
 * UpdateMetricData overload. Each path treats the minimum as a real value only once this store
 * holds at least one sample. Write and AddJSONObject emit the same four values in the order total,
 * min, max, count.
 */
using System;
using System.Collections.Generic;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Metrics;
using WelreRel.DotNetAgent.Util;
using WelreRel.DotNetAgent.Logging;
using System.IO;


namespace DotNetAgent.Metrics.MetricData
{
    public class ResponseTimeMetricData : MetricDataBase, IResponseTimeMetricData
    {
        public ResponseTimeMetricData()
        {
            Count = 0;
        }

        #region IResponseTimeMetricData Members

        public long ResponseTime { get; protected set; }

        public long MinResponseTime { get; protected set; }

        public long MaxResponseTime { get; protected set; }

        public long Count { get; protected set; }
        

        #endregion

        /// <summary>
        /// True even when no samples have been recorded.
        /// </summary>
        public override bool HasData
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Separate from Count; it advances only when ActualCount is read.
        /// </summary>
        AtomicInteger actualCount = new AtomicInteger();
        /// <summary>
        /// Each read raises the counter and returns the new value: the first read gives 1, the
        /// second 2.
        /// </summary>
        public int ActualCount {
            get
            {
                 return this.actualCount.IncrementAndGet();
            }
        }

        public override  void  RecordData(long value)
        {
           
            // With no samples yet, the value becomes the minimum directly, because the stored 0 is
            // only a placeholder. Samples 30 then 10 give min 10, max 30, count 2 and total 40.
            MinResponseTime = Count > 0 ? Math.Min(value, MinResponseTime) : value;
            // After a reset the maximum is compared against 0.
            MaxResponseTime = Math.Max(value, MaxResponseTime);
            Count++;
            AgentLogger.Instance.Log.Debug("----------RecordData in ResponseTimeMetricData end----------");
            
            RecordResponseTime(value);
        }


        public override void ResetData()
        {
            // The base data is reset first, then this class's four fields.
            base.ResetData();
            ResponseTime = 0;
            MinResponseTime = 0;
            MaxResponseTime = 0;
            Count = 0;
        }

        public void RecordResponseTime(long responseTime)
        {
            ResponseTime += responseTime;
            AgentLogger.Instance.Log.DebugFormat("Response time= {0}", ResponseTime);          
        }

        private void IncrementCount(long count)
        {
            this.Count += count;
        }

        public override void Write(TextWriter writer)
        {
            List<Object> list = new List<object>();
            list.Add(ResponseTime);
            list.Add(MinResponseTime);
            list.Add(MaxResponseTime);
            // For the samples 30 and 10, this writes [40,10,30,2].
            list.Add(Count);
            writer.Write(JSONAdaptor.JSONFormatter.Instance.ToJSON(list));
        }

        public override string ToString()
        {
            
            
            return base.ToString();
        }


        public override void AddJSONObject(IList<object> jsonList)
        {
            List<Object> list = new List<object>();
            list.Add(ResponseTime);
            list.Add(MinResponseTime);
            list.Add(MaxResponseTime);
            list.Add(Count);
            jsonList.Add(list);
        }

        /// <summary>
        /// Batch merge into a store that may be empty. With no samples yet, min is taken as given:
        /// (100, 20, 50, 3) into an empty store gives total 100, min 20, max 50 and count 3.
        /// </summary>
        public void UpdateMetricData(long responseTime, long min, long max, long count)
        {
            MinResponseTime = Count > 0 ? Math.Min(min, MinResponseTime) : min;
            MaxResponseTime = Math.Max(max, MaxResponseTime);
            IncrementCount(count);
            RecordResponseTime(responseTime);
        }

        public void UpdateMetricData(IResponseTimeMetricData metricData)
        {
            // A source with no samples keeps this minimum, since its 0 is only a placeholder.
            if (metricData.Count > 0)
                MinResponseTime = Count > 0 ? Math.Min(metricData.MinResponseTime, MinResponseTime) : metricData.MinResponseTime;
            MaxResponseTime = Math.Max(metricData.MaxResponseTime, MaxResponseTime);
            // Count rises by the source's count, not by one.
            IncrementCount(metricData.Count);
            RecordResponseTime(metricData.ResponseTime);
        }
    }
}
