/*
 * Chooses a root-level decorator for a tracker by checking which tracker interface it implements:
 * exception, HTTP, database command, database connection or custom method. The result is null when
 * no interface matches, and also when a database tracker arrives while background transactions are
 * disabled in config. It is also null when building a decorator throws, in which case the error is
 * logged as critical.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.db;
using DotNetAgent.BasicTypes.Trackers.Exceptions;
using DotNetAgent.BasicTypes.Trackers.http;
using DotNetAgent.Trackers.Decorators;
using System;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Trackers
{
    public class TrackerFactory : ITrackerFactory
    {
        /// <summary>
        /// Creates a root tracker decorator to hold root level tracker information
        /// </summary>
        public IRootTracker CreateRootTracker(ITracker tracker, IConfigurationManager configManager, bool isBackgroundTransaction)
        {
            IRootTracker rootTracker = null;

            try
            {
                // The tests run in this order, so a tracker implementing more than one of these
                // interfaces gets the decorator of the first match, with exception trackers
                // checked first.
                if(tracker is IExceptionTracker)
                {
                    rootTracker = new ExceptionRootTrackerDecorator(tracker as IExceptionTracker, isBackgroundTransaction);
                }
                else if (tracker is IHttpTracker)
                {
                    rootTracker = new HttpRootTrackerDecorator(tracker as IHttpTracker, isBackgroundTransaction);
                }
                else if (tracker is IDbCommandTracker)
                {
                    // Database command and connection trackers become roots only when the
                    // background transaction setting is on; otherwise the result stays null.
                    if(configManager.GetCurrentConfig<IBackgroundTransactionConfig>().BackgroundTransaction)
                    {
                        rootTracker = new DbRootTrackerDecorator(tracker as IDbCommandTracker, isBackgroundTransaction);
                    }
                }
                else if (tracker is IDbConnectionTracker)
                {
                    if(configManager.GetCurrentConfig<IBackgroundTransactionConfig>().BackgroundTransaction)
                    {
                        rootTracker = new DbRootTrackerDecorator(tracker as IDbConnectionTracker, isBackgroundTransaction);
                    }
                }
                else if (tracker is ICustomMethodTracker)
                {
                    rootTracker = new CustomRootTrackerDecorator(tracker as ICustomMethodTracker, isBackgroundTransaction);
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception while creating root tracker decorator. {0}", e.Message);
                AgentLogger.Instance.Log.CriticalErrorFormat("st: {0}", e.StackTrace.ToString());
            }
            return rootTracker;
        }
    }
}
