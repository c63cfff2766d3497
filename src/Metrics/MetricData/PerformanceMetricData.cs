/*
 * Holds one named long counter that can change in two ways: UpdatePerformanceMetricData sets a
 * reading and RecordData adds to it. HasData is true only for positive values, so a counter at 0
 * or below is left out of reports. DisplayName reads and writes the same Name.
 */
using System.Collections.Generic;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Metrics;
using System.IO;
using DotNetAgent.BasicTypes.Trackers.http;

namespace DotNetAgent.Metrics.MetricData
{
    public class PerformanceMetricData : IPerformanceMetricData
    {
        
        public long Value { get; private set; }

        public string Name { get; private set; }

        public PerformanceMetricData(string name)
        {
            this.Name = name;
            Value = 0;
        }

        /// <summary>
        /// updates performance data with new data.
        /// </summary>
        public void UpdatePerformanceMetricData( long value)
        {
            // Overwrites: updates of 7 then 4 leave 4, while RecordData calls of 7 then 4 give 11.
            this.Value = value;
        }

        #region IPerformanceMetricData Members

        public string DisplayName
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        public bool HasData
        {
            get
            {
                return this.Value > 0;
            }
        }

        public void RecordData(long value)
        {
            Value += value;
        }

        public void ResetData()
        {
            Value = 0;
        }

        #endregion

        public void AddJSONObject(IList<object> jsonList)
        {
           
        }


        public void Write(TextWriter writer)
        {

        }
    }
}
