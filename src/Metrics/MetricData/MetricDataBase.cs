using System;
using System.Collections.Generic;
using System.IO;

using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Trackers.Exceptions;
using DotNetAgent.BasicTypes.JSON;

namespace DotNetAgent.Metrics.MetricData
{
	/// <summary>
	/// This class serves as the base class for all metric data classes. It also implements the 
	/// IMetricData interface. All metric data types should derive from this class.
	/// </summary>
	/// <remarks>This class and all the metric data classes are intended to be public.</remarks>
	public abstract class MetricDataBase : IMetricData
	{
		#region IMetricData Members

		/// <summary>
		/// Writes the metric's value to the given writer; each derived class sets the format.
		/// </summary>
		public abstract void Write(TextWriter writer);

		/// <summary>
		/// Returns the value of the 'HasData flag'.
		/// </summary>
		public abstract bool HasData { get; }

		/// <summary>
		/// Display name of the metric.
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// Default implementation of RecordData method. Derived classes should override this method to provide implementation.
		/// </summary>
		/// <param name="value">Value for which metric data is to be recorded.</param>
		public virtual void RecordData(long value)
		{
			// Metric types that do not take single values keep this default, so calling it on them
			// throws.
			throw new NotSupportedException();
		}
		/// <summary>
		/// Resets the metric data.
		/// </summary>
		public virtual void ResetData()
		{
			
		}

		/// <summary>
		/// Derived classes add their values to the list as JSON-ready objects.
		/// </summary>
		public abstract void AddJSONObject(IList<Object> jsonList);
		#endregion

	}
}
