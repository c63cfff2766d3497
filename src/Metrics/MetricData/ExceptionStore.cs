/*
 * Keeps two sets of error counters, one per exception type and one per log level, each created the
 * first time its name is seen. Single errors arrive through GetErrorData, which counts the log
 * level itself and hands back the type's counter for the caller to increment. Batches arrive as a
 * log-metric table through UpdateErrors, or from another store through UpdateStore. Both maps are
 * plain Dictionary instances, and AddJSONObject flattens them into one logmetric map.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Trackers.Exceptions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Metrics.MetricData
{
	/// <summary>
	/// Holds error metrics like no of exceptions, error count etc.
	/// </summary>
	public class ExceptionStore : IExceptionStore
	{
		/// <summary>
		/// Exception type to counter; also receives every key other than fatal and warning from
		/// UpdateErrors.
		/// </summary>
		private readonly Dictionary<string, IErrorMetricData> currExceptionMetricMap = new Dictionary<string, IErrorMetricData>();
		/// <summary>
		/// Log level to counter; filled from GetErrorData and from the fatal and warning keys of
		/// UpdateErrors.
		/// </summary>
		private readonly Dictionary<string, IErrorMetricData> currLogMetricMap = new Dictionary<string, IErrorMetricData>();

		public ExceptionStore()
		{
	   
		}
		/// <summary>
		/// Resets the available data.
		/// </summary>
		public void ResetData()
		{
			// Counters are zeroed before the maps are cleared, so a caller still holding a counter
			// returned by GetErrorData sees zero rather than a stale total.
			foreach (string exceptionCode in currExceptionMetricMap.Keys)
			{
				if (currExceptionMetricMap[exceptionCode]!=null)
					currExceptionMetricMap[exceptionCode].ResetData();
			}
			foreach (string logCode in currLogMetricMap.Keys)
			{
				if (currLogMetricMap[logCode]!=null)
					currLogMetricMap[logCode].ResetData();
			}
			currExceptionMetricMap.Clear();
			currLogMetricMap.Clear();
		}

		public IErrorMetricData GetErrorData(IErrorInfo errorInfo)
		{
			IErrorMetricData err = null;
			try
			{
				// With an empty error type no counter is created and null is returned, yet the log
				// level below is still counted.
				if (!string.IsNullOrEmpty(errorInfo.ErrorType))
				{
					currExceptionMetricMap.TryGetValue(errorInfo.ErrorType, out err);
					if (err == null)
					{
						err = new ErrorMetricData(errorInfo);
						currExceptionMetricMap.Add(errorInfo.ErrorType, err);
					}
				}

				RecordLogMetricData(errorInfo.ErrorLevel);

			}
			catch (Exception e)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception in GetErrorData. {0}, st: {1}", e.Message, e.StackTrace);
			}
			return err;
		}

		/// <summary>
		/// Copies the argument's counts into this store's maps, adding to counters that already
		/// exist here.
		/// </summary>
		public void UpdateStore(IExceptionStore exceptionStore)
		{
			exceptionStore.CopyToErrorMetricData(currExceptionMetricMap);
			exceptionStore.CopyToLogMetricData(currLogMetricMap);
		}

		public void CopyToErrorMetricData(Dictionary<string,IErrorMetricData> errorMetricDest)
		{
			try
			{

				IErrorMetricData errMetricData = null;
				if (currExceptionMetricMap != null)
				{
					foreach (KeyValuePair<string, IErrorMetricData> pair in currExceptionMetricMap)
					{
						errorMetricDest.TryGetValue(pair.Key, out errMetricData);
						if (errMetricData == null)
						{
							errMetricData = new ErrorMetricData(pair.Key);
							errorMetricDest.Add(pair.Key, errMetricData);
						}
						// Adds rather than replaces: if this store counted a type 2 times and the
						// destination already holds 3 for it, the destination ends with 5; a
						// missing name starts from a new zero counter.
						errMetricData.UpdateErrorMetricData(pair.Value.ErrorCount);
					}
				}
			}
			catch (Exception e)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception in CopyToErrorMetricData. {0}", e.Message);
				AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace.ToString());
			}
		}

		public void CopyToLogMetricData(Dictionary<string, IErrorMetricData> logMetricDest)
		{
			try
			{

				IErrorMetricData errMetricData = null;
				if (currLogMetricMap != null)
				{
					foreach (KeyValuePair<string, IErrorMetricData> pair in currLogMetricMap)
					{
						logMetricDest.TryGetValue(pair.Key, out errMetricData);
						if (errMetricData == null)
						{
							errMetricData = new ErrorMetricData(pair.Key);
							logMetricDest.Add(pair.Key, errMetricData);
						}
						errMetricData.UpdateErrorMetricData(pair.Value.ErrorCount);
					}
				}
			}
			catch (Exception e)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception in CopyToLogMetricData. {0}", e.Message);
				AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace.ToString());
			}
		}

		/// <summary>
		/// The fatal and warning entries are moved to the log-level map first and removed from the
		/// given table, so the loop below treats each remaining key as an exception type; the
		/// caller's table is changed by this.
		/// </summary>
		public void UpdateErrors(Hashtable logMetricMap)
		{
			try
			{
				IErrorMetricData data = null;
				if (logMetricMap != null)
				{
					if (logMetricMap.ContainsKey("fatal"))
						UpdateLogMetricMap(logMetricMap, "fatal");
					if (logMetricMap.ContainsKey("warning"))
						UpdateLogMetricMap(logMetricMap, "warning");

					foreach (string key in logMetricMap.Keys)
					{
						currExceptionMetricMap.TryGetValue(key, out data);
						if (data == null)
						{
							data = new ErrorMetricData(key);
							currExceptionMetricMap.Add(key, data);
						}
						data.UpdateErrorMetricData((long)Convert.ToDouble(logMetricMap[key]));
					}
				}
			}
			catch (Exception ex)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception at UpdateErrors method : {0}", ex.Message);
			}
		}

		public void AddJSONObject(IDictionary<string,object> map)
		{
			IDictionary<string,object> exceptions = new Dictionary<string,object>();
			// Written when a log level or an exception type was recorded.
			if (currLogMetricMap.Count > 0 || currExceptionMetricMap.Count > 0)
			{
				foreach (IErrorMetricData err in currLogMetricMap.Values)
				{
					exceptions[err.ErrorType] = err.ErrorCount;
				}
				// Exception types are written after log levels, so a name present in both maps
				// ends up with the exception count.
				foreach (IErrorMetricData err in currExceptionMetricMap.Values)
				{
					exceptions[err.ErrorType] = err.ErrorCount;
				}
				map["logmetric"] = exceptions;
			}
		}

		private void RecordLogMetricData(string errorLevel)
		{
			try
			{
				IErrorMetricData errData = GetLogMetricData(errorLevel);
				if (errData != null)
					errData.RecordError();
			}
			catch (Exception e)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception in RecordLogMetricData. {0}, st: {1}", e.Message, e.StackTrace);
			}
		}

		private void UpdateLogMetricMap(Hashtable map, string logMetricKey)
		{
			if (map.ContainsKey(logMetricKey))
			{
				long count = (long)Convert.ToDouble(map[logMetricKey]);
				UpdateLogMetricData(logMetricKey, count);
				map.Remove(logMetricKey);
			}
		}
		private void UpdateLogMetricData(string errorLevel, long count)
		{
			try
			{
				IErrorMetricData errData = GetLogMetricData(errorLevel);
				if (errData != null)
					errData.UpdateErrorMetricData(count);
			}
			catch (Exception e)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception in RecordLogMetricData. {0}, st: {1}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Creates the counter on first use of a level; an empty or null level yields null, which
		/// both callers treat as nothing to record.
		/// </summary>
		private IErrorMetricData GetLogMetricData(string errorLevel)
		{
			IErrorMetricData data = null;
			try
			{
				if (!string.IsNullOrEmpty(errorLevel))
				{
					currLogMetricMap.TryGetValue(errorLevel, out data);
					if (data == null)
					{
						data = new ErrorMetricData(errorLevel);
						currLogMetricMap.Add(errorLevel, data);
					}
				}
			}
			catch (Exception e)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception in UpdateLogMetricData. {0}, st: {1}", e.Message, e.StackTrace);
			}
			return data;
		}

	}
}
