/*
 * Counts responses for one status code, which is held as an int and exposed as decimal text
 * through DisplayName. RecordData adds one per call regardless of its argument, and
 * UpdateResponseMetricData replaces the count. Write emits the count as a one-element JSON array.
 */
using System;
using System.Collections.Generic;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Metrics;
using System.IO;

namespace DotNetAgent.Metrics.MetricData
{
    public class ResponseCountMetricData : IResponseCodeMetricData
    {
        

        #region IResponseCodeMetricData Members

        public long ResponseCodeCount { get; private set; }

        public int ResponseCode { get; private set; }

        public void UpdateResponseMetricData(long value)
        {
            this.ResponseCodeCount = value;
        }

        #endregion

        #region IMetricData Members

        public string DisplayName
        {
            get
            {
                return this.ResponseCode+"";
            }
            set
            {
                // Non-numeric text throws FormatException; null gives 0.
                ResponseCode = Convert.ToInt32(value);
            }
        }

        public bool HasData
        {
            get
            {
                return this.ResponseCodeCount > 0;
            }
        }

        public void RecordData(long value)
        {
            // The value passed in is ignored: three calls give a count of 3, whatever they carry.
            ++ResponseCodeCount;
        }

        public void ResetData()
        {
            ResponseCodeCount = 0;
        }

        #endregion

        public void AddJSONObject(IList<object> jsonList)
        {
           
        }

        #region IProtocolWriter Members

        public void Write(TextWriter writer)
        {
            List<Object> list = new List<object>();
            list.Add(ResponseCodeCount);
            // For example, a count of 12 writes [12].
            writer.Write(JSONAdaptor.JSONFormatter.Instance.ToJSON(list));
        }

        #endregion
    }
}
