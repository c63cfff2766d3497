/*
 * Tracks an outbound cloud call as an HTTP request tracker. It is counted as an external component
 * when it finishes, and as a cloud call in the tracker counts.
 */
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Trackers.CountStore;

namespace DotNetAgent.Trackers.http.Cloud
{    
    public class AmazonTracker : HttpRequestTracker
    {
        public AmazonTracker(ISequence sequence, IJointPointSignature signature, IMetricManager metricManager) 
            : base(sequence, signature, metricManager)
        {

        }

        public override void Finish(ITraceThresholdData traceThresholdData)
        {
            // The count is added before base.Finish, so the base works with the updated threshold
            // data.
            traceThresholdData.ExternalComponentCount += 1;
            base.Finish(traceThresholdData);
        }

        public override void IncrementTrackerCount(ITrackerCountData trackerCountData)
        {
            base.IncrementTrackerCount(trackerCountData);
            // This is added on top of the base counts.
            trackerCountData.CloudCallCount++;
        }
    }
}
