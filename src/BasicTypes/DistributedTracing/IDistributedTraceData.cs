/*
 * Carries an instance id, a transaction name and a start time in milliseconds for distributed
 * tracing.
 */
namespace DotNetAgent.BasicTypes.DistributedTracing
{
    public interface IDistributedTraceData
    {
        string InstanceId { get; }

        string TransactionName { get; }

        long StartTimeInMilliSeconds { get; } 
    }
}
