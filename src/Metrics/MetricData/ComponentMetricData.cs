/*
 * Tracks calls made to one named component: total response time, call count and error count, plus
 * the same figures per remote IP address for external components. Single calls enter through
 * RecordResponseTime and pre-aggregated figures through UpdateComponentData. Both add to the
 * component totals and, when an IP is known, to an ExternalCompMetaData entry created on first
 * use. AddJSONObject emits either one dictionary per IP or a single component-wide dictionary, and
 * ResetData zeroes everything and empties the IP map.
 */
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Protocol;
using WelreRel.DotNetAgent.Logging;
using System.Collections.Generic;
using System.IO;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.Metrics.MetricData.External;

namespace DotNetAgent.Metrics.MetricData
{
    public class ComponentMetricData : MetricDataBase, IComponentMetricData
    {
        

        public ComponentMetricData(IComponentInfo componentInfo):this(componentInfo.ComponentName, componentInfo.IsExternal)
        {
        }
        public ComponentMetricData(string componentName, bool isExternal)
        {
            ComponentName = componentName;
            Initialize(isExternal);
        }

        public string ComponentName { get; protected set; }

        public long ResponseTime { get; protected set; }

        public long ComponentCount { get; protected set; }
        public bool IsExternal { get; protected set; }

        public long ErrCount { get; protected set; }

        public IDictionary<string, IExternalCompMetaData> ExternalServerDataMap { get; protected set; }

        public override void RecordData(long value)
        {
            AgentLogger.Instance.Log.Debug("----------RecordData in ComponentData end----------");
            // ResponseTime is a running sum of all recorded times, not an average; the call count
            // is kept separately in ComponentCount.
            this.ResponseTime = this.ResponseTime + value;
        }


        public override void ResetData()
        {
            base.ResetData();
            ResponseTime = 0;
            ComponentCount = 0;
            ErrCount = 0;
            // The map is created in Initialize, which both constructors run, so it is never null
            // here.
            ExternalServerDataMap.Clear();
        }

        public void RecordResponseTime(long responseTime, IConnectionInfo connectionInfo, bool isFailed)
        {
            string host = string.Empty, ip = string.Empty;
            int port = -1; long errCount = 0;
            if (connectionInfo != null)
            {
                // Endpoint details are taken only for external components with a known host.
                // Otherwise ip stays empty and the call counts only toward the component totals.
                if (IsExternal && connectionInfo.Host != "UnknownHost")
                {
                    host = connectionInfo.Host;
                    ip = connectionInfo.IpAddress;
                    port = connectionInfo.Port;
                }
            }
            // A failed call adds exactly one error.
            if(isFailed)
                errCount = 1;
            RecordResponseTime(responseTime, host, ip, port, errCount);
        }

        public void RecordResponseTime(long responseTime, string host, string ip, int port, long errCount)
        {
            // Each call counts once here, whatever its response time.
            ComponentCount++;
            RecordData(responseTime);
            RecordErrorData(errCount);
            if(!string.IsNullOrEmpty(ip)){
            var extCompData = GetExternalComponentData(host, ip, port);
                if(extCompData != null)
                {
                    extCompData.RecordData(responseTime);
                    extCompData.RecordErrData(errCount);
                }
            }
        }
 
        /// Updates component data and related external call endpoints are updated based on ip address
      
        public void UpdateComponentData(long responseTime, long count, string host, string ip, int port, long errCount)
        {
            // count is a number of calls already aggregated elsewhere, while responseTime is their
            // combined time, added once as a sum.
            ComponentCount += count;
            RecordData(responseTime);            
            if (!string.IsNullOrEmpty(ip))
            {
                var extCompData = GetExternalComponentData(host, ip, port);
                if (extCompData != null)
                {
                    extCompData.UpdateData(responseTime, count);
                    extCompData.RecordErrData(errCount);
                }
            }
            RecordErrorData(errCount);
        }

        public override bool HasData
        {
            get { return true; }
        }

        public override void AddJSONObject(IList<object> jsonList)
        {
            Dictionary<string, object> compDictionary = null;
            // When any IP entry exists, one dictionary per IP is written with that endpoint's own
            // figures and the component-wide totals are not written; otherwise a single dictionary
            // carries the totals. isExt is written as 1 or 0.
            if (ExternalServerDataMap.Count > 0)
            {
                foreach (string ip in ExternalServerDataMap.Keys)
                {
                    compDictionary = new Dictionary<string, object>();
                    IExternalCompMetaData extData = ExternalServerDataMap[ip];
                    compDictionary.Add("name", ComponentName);
                    compDictionary.Add("rt", extData.ResponseTime);
                    compDictionary.Add("ct", extData.Count);
                    compDictionary.Add("isExt", System.Convert.ToInt32(IsExternal));
                    compDictionary.Add("ip", extData.IpAddress);
                    compDictionary.Add("host", extData.Host);
                    compDictionary.Add("port", extData.Port);
                    compDictionary.Add("error", extData.ErrCount);
                    jsonList.Add(compDictionary);

                }
            }
            else
            {
                compDictionary = new Dictionary<string, object>() { { "name", ComponentName }, { "rt", ResponseTime },
                    { "ct", ComponentCount }, { "isExt", System.Convert.ToInt32(IsExternal) }, {"error", ErrCount} };
                jsonList.Add(compDictionary);
            }
        }

        public override void Write(TextWriter writer)
        {
            List<object> obj = new List<object>();
            obj.Add(ResponseTime);
            // Only the total response time is written here.
            writer.Write(JSONAdaptor.JSONFormatter.Instance.ToJSON(obj));
        }
        
        /// Initializes global variables used.
        
        private void Initialize(bool isExternal)
        {
            ExternalServerDataMap = new Dictionary<string, IExternalCompMetaData>();
            ComponentCount = 0;
            IsExternal = isExternal;
        }

        /// Fetches the external server data from the external server data map based on the connection info
        private IExternalCompMetaData GetExternalComponentData(string host, string ip, int port)
        {
            IExternalCompMetaData retVal = null;
            try
            {
                // Entries are keyed by IP alone, so the host and port of the first call to an IP
                // are the ones kept. If the lookup or insert throws, the error is logged and null
                // or the value found so far is returned; callers skip recording on null.
                ExternalServerDataMap.TryGetValue(ip, out retVal);
                if (retVal == null)
                {
                    retVal = new ExternalCompMetaData(host, ip, port);
                    ExternalServerDataMap.Add(ip, retVal);
                }
            }
            catch (System.Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in RecordExternalResponseTime: {0}, st: {1}", e.Message, e.StackTrace);
            }
            return retVal;
        }

        private void RecordErrorData(long errCount)
        {
            ErrCount += errCount;
        }
    }
}
