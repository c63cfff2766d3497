/*
 * Bundles one apdex metric with a component, exception, performance, HTTP response and
 * application-parameter store, and routes work to them. Single events come in through the Record
 * methods, each of which asks the matching store for the entry keyed by that event and records on
 * it. Batches come in through the two UpdateMetricData overloads, either from another composite or
 * from a received hashtable. ResetData and AddJSONObject fan out to every store, and most members
 * that read apdex data fall back to false, zero or no output when no apdex metric was given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;

using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.Util;
using DotNetAgent.BasicTypes.Trackers.Exceptions;
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes.JSON;

namespace DotNetAgent.Metrics.MetricData
{
	public class CompositeMetricData : ICompositeMetricData, IAppParameterCompositeMetricData
	{
		/// <summary>
		/// May be null; HasData, RecordData, ResetData, ErrorCount, RecordError, Write and
		/// AddJSONObject check it, and AddJSONObject writes nothing at all without it.
		/// </summary>
		private IApdexMetricData apdexMetricData = null;

		private IComponentStore componentStore = null;
		private IExceptionStore exceptionStore = null;
		private IPerformanceMetricStore performanceStore = null;
		private IResponseMetricStore responseMetricStore = null;
		private IAppParameterStore appParameterStore = null;

		/// <summary>
		/// Every store is created fresh here, so the only outside state a new instance holds is the
		/// apdex metric passed in.
		/// </summary>
		public CompositeMetricData(IApdexMetricData _apdexMetricData)
		{
			apdexMetricData = _apdexMetricData;
			componentStore = new ComponentStore();
			exceptionStore = new ExceptionStore();
			performanceStore = new PerformaceMetricStore();
			responseMetricStore = new HttpResponseMetricStore();
			appParameterStore = new AppParameterStore();
		}

		public IApdexMetricData ApdexMetricData
		{
			get { return apdexMetricData; }
		}

		public IComponentStore ComponentStore
		{
			get { return componentStore; }
		}

		public IExceptionStore ExceptionStore
		{
			get { return exceptionStore; }
		}

		public IPerformanceMetricStore PerformanceStore
		{
			get { return performanceStore; }
		}

		public IResponseMetricStore ResponseStore
		{
			get { return responseMetricStore; }
		}

		public IAppParameterStore AppParameterStore
		{
			get { return appParameterStore; }
		}

		#region IMetricData Members

		public string DisplayName { get; set; }

		/// <summary>
		/// Only the apdex metric decides this; data held in the stores alone does not count.
		/// </summary>
		public bool HasData
		{
			get { if (apdexMetricData != null) return apdexMetricData.HasData; return false; }
		}

		public void RecordData(long value)
		{
			if (apdexMetricData != null) apdexMetricData.RecordData(value);
		}

		/// <summary>
		/// Each part is reset in turn inside one try, so an exception from one store is logged and
		/// the stores after it are left unreset.
		/// </summary>
		public void ResetData()
		{
			try
			{
				if (apdexMetricData != null)
					apdexMetricData.ResetData();
				if (componentStore != null)
					componentStore.ResetData();
				if (exceptionStore != null)
					exceptionStore.ResetData();
				if (performanceStore != null)
					performanceStore.ResetData();
				if (responseMetricStore != null)
					responseMetricStore.ResetData();
				if (appParameterStore != null)
					appParameterStore.ResetData();
			}
			catch (Exception ex)
			{
				AgentLogger.Instance.Log.ErrorFormat("ex: {0}",ex.ToString());
			}


		}

		public void AddJSONObject(IList<object> jsonList)
		{
			try
			{
				
			
			if (apdexMetricData != null)
			{
				List<Object> jsonValues = new List<Object>();
				apdexMetricData.AddJSONObject(jsonValues);

				// Every store writes into this one dictionary under its own key, such as
				// components, logmetric or httpcode, and each store skips writing when it holds
				// nothing.
				Dictionary<string, object> compositeMetricJson = new Dictionary<string, object>();

				componentStore.AddJSONObject(compositeMetricJson);
				exceptionStore.AddJSONObject(compositeMetricJson);
				if(performanceStore!=null)
					performanceStore.AddJSONObject(compositeMetricJson);

				if (responseMetricStore != null)	
					responseMetricStore.AddJSONObject(compositeMetricJson);
				// The store map is added only when some store wrote a key, so the JSON becomes
				// either [apdex...] or [apdex..., {stores}], followed by the application
				// parameters when there are any.
				if(compositeMetricJson.Count > 0)
					 jsonValues.Add(compositeMetricJson);
				if (appParameterStore != null && appParameterStore.HasData)
					appParameterStore.AddJSONObject(jsonValues);

				jsonList.Add(jsonValues);
			}
			}
			catch (Exception ex)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception in CompositeMetric Data AddJSONObject. {0}", ex.Message);
				AgentLogger.Instance.Log.ErrorFormat("st: {0}", ex.StackTrace.ToString());
			}
		}

		public void Write(TextWriter writer)
		{
			if (apdexMetricData != null)
				apdexMetricData.Write(writer);
		}
		#endregion

		#region ICompositeMetricData Members

		/// <summary>
		/// Pulls the argument's data into this instance: each store's UpdateStore asks the
		/// argument's matching store to copy into this store's collections. The application
		/// parameters are merged only when the argument also implements
		/// IAppParameterCompositeMetricData.
		/// </summary>
		public void UpdateMetricData(ICompositeMetricData compositeMetricData)
		{
			apdexMetricData.UpdateMetricData(compositeMetricData.ApdexMetricData);
			componentStore.UpdateStore(compositeMetricData.ComponentStore);

			exceptionStore.UpdateStore(compositeMetricData.ExceptionStore);
			performanceStore.UpdateStore(compositeMetricData.PerformanceStore);
			responseMetricStore.UpdateStore(compositeMetricData.ResponseStore);
			if (compositeMetricData is IAppParameterCompositeMetricData)
				appParameterStore.UpdateStore((compositeMetricData as IAppParameterCompositeMetricData).AppParameterStore);
		}

		/// <summary>
		/// Reads a received table by the same keys the stores use when writing JSON: components,
		/// logmetric and httpcode. The performance store is given the whole table to pick its own
		/// entries from. A missing key leaves that store unchanged, and a value of the wrong type
		/// reaches the store as null.
		/// </summary>
		public void UpdateMetricData(IApdexMetricData apdexMetric, Hashtable componentMetricDataList)
		{

			apdexMetricData.UpdateMetricData(apdexMetric);

            if (componentMetricDataList != null)
			{
				if (componentMetricDataList.ContainsKey("components"))
				{
					ArrayList components = componentMetricDataList["components"] as ArrayList;
					componentStore.UpdateComponents(components);
				}
				if (componentMetricDataList.ContainsKey("logmetric"))
				{
					Hashtable logHashtable = componentMetricDataList["logmetric"] as Hashtable;
					exceptionStore.UpdateErrors(logHashtable);
				}
				performanceStore.UpdatePerformanceData(componentMetricDataList);
					
				if (componentMetricDataList.ContainsKey("httpcode"))
				{
					Hashtable errDataHashtable = componentMetricDataList["httpcode"] as Hashtable;
					responseMetricStore.UpdateResponseData(errDataHashtable);
				}
			}
		}

		/// <summary>
		/// GetComponentData creates the entry on first use of a component name and returns null
		/// when the name is empty, in which case nothing is recorded.
		/// </summary>
		public void RecordCompMetricData(long respTime, IComponentInfo componentInfo, IConnectionInfo connectionInfo)
		{
			IComponentMetricData compData = componentStore.GetComponentData(componentInfo);
			if (compData != null)
			{
				compData.RecordResponseTime(respTime,connectionInfo,componentInfo.IsFailed);
			}
		}
		
		/// <summary>
		/// The exception store counts the error's log level while looking up the entry, and
		/// RecordError then counts the error type, so one call raises both counts by one.
		/// </summary>
		public void RecordErrorMetricData(IErrorInfo errorInfo)
		{
			AgentLogger.Instance.Log.Debug("Recording Error..");
			IErrorMetricData data = exceptionStore.GetErrorData(errorInfo);
			if (data != null)
				data.RecordError();
		}

		public void RecordPerformanceData(PerformanceTypeEnum perfType,long value)
		{
			IPerformanceMetricData data = performanceStore.GetPerformanceData(perfType);
			if (data != null)
				data.RecordData(value);
		}

		/// <summary>
		/// The entry is created on demand for any status code, even one that UpdateResponseData
		/// would skip as not a defined HttpStatusCode.
		/// </summary>
		public void RecordHttpResponseData(int statusCode)
		{
			IResponseCodeMetricData data = responseMetricStore.GetResponseData(statusCode);
			if (data != null)
				data.RecordData(statusCode);
		}

		public void RecordAppParameter(IAppParamData appParamData)
		{
			IAppParameterMetricData paramMetricData = appParameterStore.GetAppParamMetricData(appParamData);
			if (paramMetricData != null)
				paramMetricData.RecordData(appParamData);
		}

		public long ErrorCount
		{
			get { return apdexMetricData != null?apdexMetricData.ErrorCount:0; }
		}

		public string ErrorType { get; set; }


		#endregion
		#region IErrorMetricData Members

		public void RecordError()
		{
			if (apdexMetricData != null)
				apdexMetricData.RecordError();
		}

		public void UpdateErrorMetricData(long count)
		{
			
		}

		#endregion
	}
}
