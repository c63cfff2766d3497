/*
 * Full application-monitoring configuration. It combines the sequence tracking, SQL, log,
 * performance, HTTP and agent settings interfaces with IConfig's update and map members. On top of
 * those it adds tracing, GC, debug, exception, thread-profiling, recursion and loop detection, and
 * distributed tracing settings. Among the members declared here, only AgentInstanceId has a
 * setter.
 */
using WelreRel.DotNetAgent.BasicTypes.Logging;
using DotNetAgent.BasicTypes.Extension;

namespace DotNetAgent.BasicTypes.Config
{
    public interface IAPMApplicationConfig : ISequenceTrackConfig, ISqlConfig, IAgentLogConfig, IAgentPreformanceConfig, IHttpConfig, IAgentSettingsConfig, IConfig
    {
        string[] TracingIncludedPackages { get; }

        int AgentServerPort { get; }

        /// <summary>
        /// This is the one setter declared in this interface, so callers can assign the instance id
        /// through it.
        /// </summary>
        int AgentInstanceId { get; set; }

        bool EnableGCCollect{ get; }

        int GCCollectInterval { get; }

       
        int TransactionTrackingRequestInterval { get; }

        bool IgnoreExceptionTransactions { get; }

        bool TidyUrlPattern { get; }

        bool NormalizeSeqInAppThread { get; }

        string TransactionSkipListening { get; }

        bool EnableErrorTracking { get; }

        bool EnableExternalServerCall { get; }

        bool EnableHttpCodeTracking { get; }

        bool EnableTraceDropping { get; }

        bool DebugModeEnabled { get; }

        long DebugModeInterval { get; }

        int CallStackSize { get;  }

        bool ThreadProfilingEnabled { get; }

        /// <summary>
        /// Both profiling timings are integer seconds, so a value below one second cannot be
        /// expressed.
        /// </summary>
        int ThreadProfilingDurationInSec { get; }

        int ThreadSamplingIntervalInSec { get; }

        int ProfilingStackTraceDepth { get; }

        int ProfilingTopMethodCount { get; }

        bool EnableRecursiveDetection { get; }

        bool EnableLoopDetection { get; }

        int MinimumTrackerDuration { get; }

        bool StartUpDebugEnabled { get; }

        bool EnablePrependMethodType { get; }

        string ExceptionsIgnoreList { get; }

        bool ProtectedDebugMode { get;}

        bool UseRequestUrlEnabled { get; }

        bool WebTransactionRedirectionTrackingEnabled { get; }

        bool EnableAgent { get; }

        bool DistributedTracingEnabled { get; }
    }
}
