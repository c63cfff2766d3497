/*
 * Handles SQL errors as exceptions that the base counts as ordinary exceptions and this class also
 * counts in SqlExceptionCount.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers.CountStore;

namespace DotNetAgent.Trackers.Exceptions
{
    public class SqlExceptionTracker: ExceptionTracker
    {
        public SqlExceptionTracker(ISequence sequence, IJointPointSignature signature, IMetricManager metricManager, IException exception)
            : base(sequence, signature, metricManager, exception)
        {

        }

        public override void IncrementTrackerCount(ITrackerCountData trackerCountData)
        {
            base.IncrementTrackerCount(trackerCountData);
            // This is added on top of the TotalExceptionCount increment done by the base call.
            trackerCountData.SqlExceptionCount++;
        }
    }
}
