/*
 * Accumulates response times for one metric and sorts each sample against the threshold ApdexT
 * into satisfied, tolerating and frustrated counts. From those counts it derives an Apdex score
 * between 0 and 1. Response time totals, minimum, maximum and Count come from the base type, and
 * this type adds the three buckets and an error count. Per-cycle data is merged into an aggregate
 * through either UpdateMetricData overload, serialized by Write or AddJSONObject, and zeroed by
 * ResetData.
 */
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.Metrics.MetricData;
using WelreRel.DotNetAgent.Logging;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DotNetAgent.Metrics.MetricData
{
    public class ApdexMetricData : ResponseTimeMetricData , IApdexMetricData
    {
        public ApdexMetricData(float apdexT)
        {
            ApdexT = apdexT;
        }
        public float ApdexT { get; set; }
        public int Satisfied { get; protected set; }
        public int Toleration { get; protected set; }
        public int Frustrated { get; protected set; }
        
        public float Apdex
        {
            get
            {
                // Tolerating samples count half, and the float literal keeps the division
                // fractional. For example, 6 satisfied, 2 tolerating and 2 frustrated out of 10
                // give (6 + 1) / 10 = 0.7. With Count at 0 the division has no meaningful result,
                // which is why the writers below substitute 0.
                return (Satisfied + Toleration / 2f) / Count;
            }
        }

        public long ErrorCount { get; protected set; }

        public override bool HasData => Count > 0;

        public override void RecordData(long value)
        {
            base.RecordData(value);

            // Bounds are inclusive at T and exclusive beyond 4T: with ApdexT 500, a value of 500
            // is satisfied, 2000 is tolerating and 2001 is frustrated.
            if(value <= ApdexT)
            {
                Satisfied++;
            }
            else if(value > 4*ApdexT)
            {
                Frustrated++;
            }
            else
            {
                Toleration++;
            }
            AgentLogger.Instance.Log.DebugFormat("Apdex = {0}, Satisfied = {1}, Frustrated {2}, Toleration {3}", Apdex, Satisfied,
                Frustrated, Toleration);
        }

        public void RecordError()
        {
            ErrorCount++;
        }

        public override void ResetData()
        {
            base.ResetData();
            ErrorCount = 0;
            Toleration = Frustrated = Satisfied = 0;
            Count = 0;
        }

        public override void Write(TextWriter writer)
        {
            List<object> list = new List<object>();
            list.Add(ResponseTime);
            list.Add(MinResponseTime);
            list.Add(MaxResponseTime);
            list.Add(Count);
            list.Add(Count == 0? 0:Apdex);
            list.Add(Satisfied);
            list.Add(Toleration);
            list.Add(Frustrated);
            writer.Write(JSONAdaptor.JSONFormatter.Instance.ToJSON(list));
        }

        public override string  ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("rt: {0}, minrt:{1}, maxrt:{2}, cnt:{3}, apdex:{4},S:{5}, T:{6}, F:{7}", ResponseTime, 
                MinResponseTime, MaxResponseTime, Count, Count == 0 ? 0 : Apdex, Satisfied, Toleration, Frustrated);
            return sb.ToString();
        }

        public override void AddJSONObject(IList<object> jsonList)
        {
            List<object> innerList = new List<object>();

            innerList.Add(ResponseTime);
            innerList.Add(MinResponseTime);
            innerList.Add(MaxResponseTime);
            innerList.Add(Count);
            innerList.Add(Count==0?0:Apdex);
            innerList.Add(Satisfied);
            innerList.Add(Toleration);
            innerList.Add(Frustrated);
            // Same fields as Write plus ErrorCount as a ninth item, appended as one nested list so
            // each metric occupies a single entry of jsonList.
            innerList.Add(ErrorCount);

            jsonList.Add(innerList);
        }

        /// <summary>
        /// Adds pre-aggregated bucket and error counts to the running totals. ApdexT is never
        /// merged, so the threshold of this instance stays in force.
        /// </summary>
        public virtual void UpdateMetricData(int s, int t, int f, float a, long responseTime, long min, long max, long count, long errorCount)
        {
            UpdateMetricData(responseTime, min, max, count);
            Satisfied += s;
            Toleration += t;
            Frustrated += f;
            ErrorCount += errorCount;
        }

        public virtual void UpdateMetricData(IApdexMetricData metricData)
        {
            base.UpdateMetricData(metricData);
            Satisfied += metricData.Satisfied;
            Toleration += metricData.Toleration;
            Frustrated += metricData.Frustrated;
            ErrorCount += metricData.ErrorCount;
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
