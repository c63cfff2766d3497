/*
 * Counts occurrences of one error type or log level: RecordError adds one, UpdateErrorMetricData
 * adds a whole batch such as a count merged from another store, and ResetData sets the count back
 * to zero. Write emits the count as a one-element JSON list, and HasData is true even when the
 * count is zero.
 */
using System;
using System.IO;
using DotNetAgent.BasicTypes.Metrics;
using System.Collections.Generic;
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Trackers.Exceptions;

namespace DotNetAgent.Metrics.MetricData
{
	public class ErrorMetricData : IErrorMetricData
	{
		public ErrorMetricData(IErrorInfo errorInfo):this(errorInfo.ErrorType)
		{

		}

		public ErrorMetricData(string errorType)
		{
			ErrorType = errorType;
		}

		#region IErrorMetricData Members

		public long ErrorCount{get;private set;}
		/// <summary>
		/// Records an error.
		/// </summary>
		public void RecordError()
		{
			ErrorCount++;
		}

		#endregion

		#region IMetricData Members

		public string DisplayName{get;set;}

		public bool HasData
		{
			get { return true; }
		}

		public void RecordData(long value)
		{
			
		}

		public void ResetData()
		{
			ErrorCount = 0;
		}

		public void AddJSONObject(IList<object> jsonList)
		{
			
		}

		public void Write(TextWriter writer)
		{
			List<Object> jsonValues = new List<Object>();
			jsonValues.Add(ErrorCount);
			writer.Write(JSONAdaptor.JSONFormatter.Instance.ToJSON(jsonValues));
		}

		public string ErrorType
		{
			get;
			set;
		}
		#endregion
		#region IErrorMetricData Members


		public void UpdateErrorMetricData(long count)
		{
			ErrorCount += count;
		}
		#endregion
	}
}
