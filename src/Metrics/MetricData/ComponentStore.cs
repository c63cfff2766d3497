using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Trackers;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Metrics.MetricData
{
	/// <summary>
	/// Holds component metrics.
	/// </summary>
	public class ComponentStore : IComponentStore
	{
		/// <summary>
		/// Keyed by component name; one entry holds the merged data for every call to that
		/// component in the current interval.
		/// </summary>
		readonly ConcurrentDictionary<string, IComponentMetricData> currCompMetricDataDict = new ConcurrentDictionary<string, IComponentMetricData>();

		public ComponentStore()
		{
	   
		}
		/// <summary>
		/// Resets the available data.
		/// </summary>
		public void ResetData()
		{
			// Each entry is reset before the dictionary is cleared, so any caller still holding an
			// entry from GetComponentData sees zeroed data.
			foreach (string compName in currCompMetricDataDict.Keys)
			{
				if (currCompMetricDataDict[compName] != null)
					currCompMetricDataDict[compName].ResetData();
			}
			currCompMetricDataDict.Clear();
		}

		public void UpdateStore(IComponentStore componentStore)
		{
			// The source store writes into this store's dictionary, so merging goes from the other
			// store into this one.
			componentStore.CopyToMetricData(currCompMetricDataDict);
		}

		public void UpdateComponents(ArrayList components)
		{
			try
			{
				
			
			IComponentMetricData compMetricData = null;
			if (components != null)
			{
				
				// Each entry must carry "name", "rt", "ct" and "isExt"; a missing name throws, and
				// the catch below drops the rest of the list.
				foreach (Hashtable componentHashtable in components)
				{
					string name = componentHashtable["name"].ToString();
					// Values may arrive as doubles, so they are converted through double and the
					// fraction is cut off, e.g. 12.9 becomes 12.
					long responseTime = (long) Convert.ToDouble(componentHashtable["rt"]);
					long callCount = (long) Convert.ToDouble(componentHashtable["ct"]);
					bool isExternal = Convert.ToBoolean(componentHashtable["isExt"]);
					int errorCount = 0;
					string host = string.Empty;
					string ip = string.Empty;
					int port = 0;
					if(componentHashtable["host"]!=null)
						host = componentHashtable["host"].ToString();
					if (componentHashtable["ip"] != null)
						ip = componentHashtable["ip"].ToString();
					if (componentHashtable["port"] != null)
						port = Convert.ToInt32(componentHashtable["port"]);
					if (componentHashtable["error"] != null)
						errorCount = Convert.ToInt32(componentHashtable["error"]);
					// A new entry is added only when the name is absent; the data is then updated
					// on the stored instance.
					currCompMetricDataDict.TryGetValue(name, out compMetricData);
					if (compMetricData == null)
					{
						compMetricData = new ComponentMetricData(name,isExternal);
						// If another thread adds the same name first, GetOrAdd returns that entry.
						compMetricData = currCompMetricDataDict.GetOrAdd(name, compMetricData);
					}
					compMetricData.UpdateComponentData(responseTime, callCount, host, ip, port, errorCount);
				}
			}
			}
			catch (Exception ex)
			{
				AgentLogger.Instance.Log.ErrorFormat( "Exception at UpdateComponents method : {0}", ex.Message);
			}
		}

		public void CopyToMetricData(ConcurrentDictionary<string, IComponentMetricData> compMetricDict)
		{
			try
			{
				
				if (currCompMetricDataDict != null)
				{
					foreach (KeyValuePair<string, IComponentMetricData> pair in currCompMetricDataDict)
					{
						// Names the destination already has are merged into its entry.
						string host = string.Empty;
						string ip = string.Empty;
						int port = -1;
						long errorCount = pair.Value.ErrCount;
						// One record is made per external server, each with that server's host,
						// address, port, time, call count and error count, all under the same name.
						if (pair.Value.ExternalServerDataMap.Count > 0)
						{
							foreach (string key in pair.Value.ExternalServerDataMap.Keys)
							{
								IExternalCompMetaData comp = pair.Value.ExternalServerDataMap[key];
								host = comp.Host;
								ip = comp.IpAddress;
								port = comp.Port;
								errorCount = comp.ErrCount;
								RecordComponentMetric(comp.ResponseTime, comp.Count, pair.Key,host,ip,port, pair.Value.IsExternal, compMetricDict,errorCount);
							}
						}
						else
						{
							// With no external servers the port stays -1 and the time, call count
							// and error count are the component's own.
							RecordComponentMetric(pair.Value.ResponseTime, pair.Value.ComponentCount, pair.Key,host,ip,port, pair.Value.IsExternal, compMetricDict,errorCount);
						}
					}
				}
			}
			catch (Exception e)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception in CopyMetricData. {0}", e.Message);
				AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace.ToString());
			}
		}

		private void RecordComponentMetric(long respTime, long count, string compName, string host, string ip, int port, bool isExternal, ConcurrentDictionary<string, IComponentMetricData> compMetricDict, long errCount)
		{
			
			IComponentMetricData compData = new ComponentMetricData(compName,isExternal);
			// The stored instance is updated, whether it was just added or already there.
			compData = compMetricDict.GetOrAdd(compName, compData);
			compData.UpdateComponentData(respTime, count, host, ip, port, errCount);
		}

		public IComponentMetricData GetComponentData(IComponentInfo componentInfo)
		{
			IComponentMetricData compData = null;
			try
			{
				// An empty or null name returns null, and callers skip the recording.
				if (!string.IsNullOrEmpty(componentInfo.ComponentName))
				{
					currCompMetricDataDict.TryGetValue(componentInfo.ComponentName, out compData);
					if (compData == null)
					{
						compData = new ComponentMetricData(componentInfo);
						compData = currCompMetricDataDict.GetOrAdd(componentInfo.ComponentName, compData);
					}
				}
			}
			catch (Exception e)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception in GetComponentData. {0}", e.Message);
				AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace.ToString());
			}
			return compData;
		}


		public void AddJSONObject(IDictionary<string, object> map)
		{
			List<Object> componentList = new List<object>();
			AddComponentMetricDetails(componentList);
			// The list is filled first but attached only when at least one component exists, so an
			// empty store adds no "components" key.
			if (currCompMetricDataDict.Count > 0)
			{
				map["components"] = componentList;
			}
		}

		private void AddComponentMetricDetails(List<Object> components)
		{
			foreach (KeyValuePair<string, IComponentMetricData> entry in currCompMetricDataDict)
			{
				entry.Value.AddJSONObject(components);
			}
		}
	}
}
