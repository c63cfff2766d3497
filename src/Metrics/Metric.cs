/*
 * Pairs a metric name with its data and serializes the two together. Write renders each part into
 * its own string and emits both strings as one JSON list. AddJSONObject appends both parts'
 * objects into one nested list for a caller that is building a larger JSON tree.
 */
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Protocol;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace DotNetAgent.Metrics
{
    /// <summary>
    /// Basic Metric class which has a MetricName and MetricData
    /// </summary>
    public class Metric : IMetric
    {
        #region Public Methods
                
        public Metric(IMetricNameHolder metricName, IMetricData metricData)
        {
            MetricName = metricName;
            MetricData = metricData;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Metric Name 
        /// </summary>
        public IMetricNameHolder MetricName
        {
            get;
            // The setter is reachable only from this class and subclasses, so outside code cannot
            // swap the name after construction.
            protected set;
        }

        /// <summary>
        /// Metric Data
        /// </summary>
        public IMetricData MetricData
        {
            get;
            protected set;
        }

        #endregion

        #region IJsonWriter Members

        public void Write(TextWriter writer)
        {
            try
            {
                // Both parts render into local StringWriters first, so an exception from either
                // part or from the formatter is only logged and nothing reaches writer.
                StringWriter nameWriter = new StringWriter();
                MetricName.Write(nameWriter);
                StringWriter metricDataWriter = new StringWriter();
                MetricData.Write(metricDataWriter);

                // The name string comes first, then the data string.
                writer.Write(JSONAdaptor.JSONFormatter.Instance.ToJSON(new List<string>{nameWriter.ToString(), metricDataWriter.ToString()}));
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.Error(ex.Message);
            }
        }

        public void AddJSONObject(IList<object> jsonList)
        {
            List<object> metricJsonMap = new List<object>();

            MetricName.AddJSONObject(metricJsonMap);
            MetricData.AddJSONObject(metricJsonMap);

            // The name's object lands before the data's, and the pair joins jsonList as a single
            // element.
            jsonList.Add(metricJsonMap);
        }

        #endregion
    }
}
