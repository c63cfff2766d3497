/*
 * Identifies a metric by a namespace and a name, both of which can still be changed after
 * construction, and serializes the pair under the keys "ns" and "name". Write emits the pair as
 * one standalone JSON object, while AddJSONObject appends it as a dictionary to a list the caller
 * is building.
 */
using DotNetAgent.BasicTypes.Metrics;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace DotNetAgent.Metrics
{
	/// <summary>
	/// A container class with parameters that help uniquely identify any Performance Metric.
	/// </summary>
	public class MetricNameHolder : IMetricNameHolder
	{
		public MetricNameHolder (string nameSpace, string name)
		{
			NameSpace = nameSpace;
			Name = name;
		}

		public string NameSpace
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

        #region "Protocol Methods"

        /// <summary>
        /// Writes Metric to stream in JSON format
        /// </summary>
        /// <param name="writer">Stream where data will be written</param>
        public void Write(TextWriter writer)
        {
            Dictionary<string, string> metricMap = new Dictionary<string, string>();
            metricMap["ns"] = NameSpace;
            metricMap["name"] = Name;
            // Only the formatter call is guarded; a failure there is logged and nothing is
            // written.
            try
            {
                writer.Write(JSONAdaptor.JSONFormatter.Instance.ToJSON(metricMap));
            }
            catch(Exception ex)
            {
                AgentLogger.Instance.Log.Error(ex.Message);
            }
        }

        #endregion

		public override string ToString ()
		{
			// Name comes before the namespace here, the reverse of the constructor's argument
			// order.
			return Name + "," + NameSpace;
		}

        public void AddJSONObject(IList<object> jsonList)
        {
            Dictionary<string, object> metricJsonMap = new Dictionary<string, object>();
            metricJsonMap["ns"] = NameSpace;
            metricJsonMap["name"] = Name;

            jsonList.Add(metricJsonMap);
        }

        public override int GetHashCode()
        {
            // XOR of the two parts' hash codes; a null part throws, and swapping the name and
            // namespace values gives the same hash.
            return NameSpace.GetHashCode() ^ Name.GetHashCode();
        }

        public void ReadJSON(string json)
        {
            JSONAdaptor.JSONFormatter.Instance.ToObject(json);
        }
    }
}
