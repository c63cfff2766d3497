/*
 * Holds the caller-side values parsed from a distributed-trace response header, and writes them
 * back out as a nested "dtdata" object when the tracker's JSON is built.
 */
using DotNetAgent.BasicTypes.DistributedTracing;
using System;
using System.Collections.Generic;

namespace DotNetAgent.Trackers.DistributedTracing
{    
    public class DistributedTraceData : AdditionalData, IDistributedTraceData
    {
        private static readonly DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0);

        public DistributedTraceData(string instanceId, string transactionName, long startTimeInMilliSeconds)
        {
            InstanceId = instanceId;
            TransactionName = transactionName;
            StartTimeInMilliSeconds = startTimeInMilliSeconds;
        }
        
        public string InstanceId { get; private set; }

        public string TransactionName { get; private set; }

        public long StartTimeInMilliSeconds { get; private set; }

        public override void AddJSONObject(IDictionary<string, object> map)
        {
            // Only a concrete Dictionary<string, object> is filled; other IDictionary
            // implementations are skipped. A second "dtdata" entry in the same map makes Add
            // throw.
            if(map != null && map is Dictionary<string, object>)
            {
                Dictionary<string, object> jsonMap = map as Dictionary<string, object>;
                Dictionary<string, object> dataMap = new Dictionary<string, object>();
                // These are the same keys as the response header, so the values keep the names
                // they arrived under.
                dataMap.Add("s_time", this.StartTimeInMilliSeconds);
                dataMap.Add("t_name", this.TransactionName);
                dataMap.Add("instance_id", this.InstanceId);
                jsonMap.Add("dtdata", dataMap);
            }
        }
    }
}
