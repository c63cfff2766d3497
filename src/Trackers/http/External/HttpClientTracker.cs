/*
 * Tracks an outgoing HTTP client call as a default tracker, counted as an external component and
 * as a web request. Its display name includes the external URL. Its caller info is built from the
 * additional data attached to the tracker, such as distributed-trace data read from the response.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Generic;
using BT = DotNetAgent.BasicTypes;

namespace DotNetAgent.Trackers.http.External
{    
    public class HttpClientTracker : DefaultTracker
    {
        public HttpClientTracker(ISequence sequence, IJointPointSignature signature, IMetricManager metricManager) :
            base(sequence, signature, metricManager)
        {
        }

        public override string GetFormattedMethodName()
        {
            string formattedMethodName = base.GetFormattedMethodName();
            // The URL is added only when it is known; for example, the name "SendAsync" with URL u
            // becomes "SendAsync [u]".
            if (this.ConnectionInfo != null && !string.IsNullOrEmpty(this.ConnectionInfo.ExternalUrl))
            {
                formattedMethodName += " [" + this.ConnectionInfo.ExternalUrl + "]";
            }
            return formattedMethodName;
        }

        public override object CallerInfo()
        {
            Dictionary<string, object> jsonStoreObject = null;
            try
            {
                // With no additional data, null is returned instead of an empty map.
                if (AdditionalDataList.Count > 0)
                {
                    jsonStoreObject = new Dictionary<string, object>();
                    foreach (BT.Trackers.IAdditionalData data in AdditionalDataList)
                    {
                        // Each entry writes its own keys; a DistributedTraceData adds "dtdata".
                        data.AddJSONObject(jsonStoreObject);
                    }
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
            }
            return jsonStoreObject;
        }

        public override void Finish(ITraceThresholdData traceThresholdData)
        {
            // The count is added before base.Finish, so the base sees the updated threshold data.
            traceThresholdData.ExternalComponentCount += 1;
            base.Finish(traceThresholdData);
        }

        public override void IncrementTrackerCount(ITrackerCountData trackerCountData)
        {
            base.IncrementTrackerCount(trackerCountData);
            trackerCountData.WebRequestCount++;
        }
    }
}
