/*
 * Holds one response counter per HTTP status code in a Hashtable keyed by the integer code. Counts
 * grow through GetResponseData, which creates a counter for any code on first use, or are set
 * wholesale from a received table by UpdateResponseData, which accepts only codes defined in
 * HttpStatusCode. AddJSONObject writes the code-to-count map under httpcode.
 */
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Metrics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Metrics.MetricData
{
	public class HttpResponseMetricStore : IResponseMetricStore
	{
		private Hashtable responseCodeMetrics;
		private List<int> validHttpStatusCodes;

		public HttpResponseMetricStore()
		{
			responseCodeMetrics = new Hashtable();
			validHttpStatusCodes = new List<int>();
			Initialize();
		}

		private void Initialize()
		{
			try
			{
				Array values = Enum.GetValues(typeof(HttpStatusCode));
				foreach (int value in values)
				{
					validHttpStatusCodes.Add(value);
				}
			}
			catch (Exception)
			{
				AgentLogger.Instance.Log.Error("Exception while enumerating valid response codes");
			}
		}

		public void ResetData()
		{
			responseCodeMetrics.Clear();
		}

		/// <summary>
		/// Entries from the other store overwrite this store's entries for the same code instead of
		/// being added; a store of another type is ignored.
		/// </summary>
		public void UpdateStore(IResponseMetricStore errCodeStore)
		{
			HttpResponseMetricStore store = errCodeStore as HttpResponseMetricStore;
			if (store != null)
			{
				foreach (object key in store.responseCodeMetrics.Keys)
					responseCodeMetrics[key] = store.responseCodeMetrics[key];
			}
		}

		public void UpdateResponseData(Hashtable errData)
		{
			if (errData != null)
			{
				foreach (object key in errData.Keys)
				{
					if (key == null)
						continue;

					int statusCode;
					// A key that does not parse becomes 0, which is not an HttpStatusCode value,
					// so it is skipped along with the other undefined codes.
					if(!int.TryParse(key.ToString(), out statusCode))
						statusCode = 0;
					
					if(!validHttpStatusCodes.Contains(statusCode))
					{
						continue;
					}
					object value = errData[key];
					if (value != null)
					{
						int resCount;
						int.TryParse(value.ToString(), out resCount);
						// Each accepted entry replaces any counter for that code with a new one
						// holding the received count, so a key 404 with value 3 leaves 404 at 3
						// whatever it was before; a count that does not parse becomes 0.
						ResponseCountMetricData m = new ResponseCountMetricData();
						m.UpdateResponseMetricData(resCount);
						responseCodeMetrics[statusCode] = m;
					}
				}
				AgentLogger.Instance.Log.DebugFormat("Response code metrics JSON : {0}", 
					JSONAdaptor.JSONFormatter.Instance.ToJSON(responseCodeMetrics));
			}
		}

		public IResponseCodeMetricData GetResponseData(int statusCode)
		{
			IResponseCodeMetricData respData = null;
			if (responseCodeMetrics.ContainsKey(statusCode))
			{
				respData = responseCodeMetrics[statusCode] as IResponseCodeMetricData; 
			}
			else
			{
				respData = new ResponseCountMetricData();
				responseCodeMetrics[statusCode] = respData;
			}
			return respData;
		}

		public void AddJSONObject(IDictionary<string, object> map)
		{
			Hashtable respStatus = new Hashtable();
			foreach (object key in responseCodeMetrics.Keys)
			{
				respStatus[key] = (responseCodeMetrics[key] as IResponseCodeMetricData).ResponseCodeCount;
			}
			if (respStatus.Count > 0)
				map["httpcode"] = respStatus;
		}
	}
}
