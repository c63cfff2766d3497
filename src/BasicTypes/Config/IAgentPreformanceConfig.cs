/*
 * Throttling and sizing settings for collection. It covers metric and trace thresholds with their
 * rest intervals, an optimisation switch, bucket sizes for four metric stores, a finish-sequence
 * switch and a minimum trace threshold.
 */
namespace DotNetAgent.BasicTypes.Config
{
    public interface IAgentPreformanceConfig
    {

        int MetricCollectionThreshold { get; }

        int MetricCollectionRestInterval { get; }

        int TraceCollectionThreshold { get; }

        int TraceCollectionRestInterval { get; }

        bool EnableMetricTraceCollectionOptimisation { get; }

        int MetricStoreBucketSize { get; }

        int BgMetricStoreBucketSize { get; }

        int DbMetricStoreBucketSize { get; }

        int TransactionStoreBucketSize { get; }

        bool DisableFinishSequence { get; }

        int TraceCollectionThresholdMin { get; }
    }
}
