/*
 * Root decorator for transactions that ended in an exception. It reuses the HTTP naming and
 * metrics of its base but marks the transaction as errored from construction. Naming is skipped
 * entirely when error tracking is disabled in the application config, which leaves the sequence
 * fields at their defaults. On exit with an exception, it asks the wrapped tracker for a stack
 * trace before the base exit runs.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using DotNetAgent.BasicTypes.Trackers.Exceptions;
using DotNetAgent.BasicTypes.Trackers.http;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Trackers.Decorators
{
    public class ExceptionRootTrackerDecorator : HttpRootTrackerDecorator, IRootTracker, ITracker, IExceptionTracker, IHttpTracker
    {
        public IErrorInfo ErrorInfo
        {
            get
            {
                // The constructor requires an IExceptionTracker, so the cast succeeds for the
                // tracker passed in.
                return (base.rootTracker as IExceptionTracker).ErrorInfo;
            }
        }

        public ExceptionRootTrackerDecorator(IExceptionTracker rootTracker, bool isBackgroundTransaction) : base(rootTracker, isBackgroundTransaction)
        {
            base.HasError = true;
        }

        public override void SetSequenceName(IConfigurationManager configManager)
        {
            bool enableErrorTracking = configManager.GetCurrentConfig<IAPMApplicationConfig>().EnableErrorTracking;

            if (!enableErrorTracking)
            {
                return;
            }

            base.SetSequenceName(configManager);
        }

        public override void Exit(IException e, ITraceThresholdData traceThresholdData)
        {
            if (e != null)
            {
                AgentLogger.Instance.Log.DebugFormat("Generating StackTrace due to exception. {0}", new object[] { e.ExceptionType });
                base.rootTracker.GenerateStackTrace();
            }

            base.Exit(e, traceThresholdData);
        }
    }
}
