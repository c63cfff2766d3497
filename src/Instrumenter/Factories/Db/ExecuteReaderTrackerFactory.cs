/*
 * Starts a database tracker for an instrumented call when the target is an IDbCommand or an
 * IDbDataAdapter, and chooses the tracker type from the target. InvokeTracker checks agent state
 * and CanCaptureSql, builds a JointPointSignature, joins the current sequence and attaches a
 * DatabaseConnBuilder. Any other target is only logged at debug. FinishTracker closes the entry
 * through FinishTrackerFactory.
 */
using System;
using System.Data;
using DotNetAgent.Trackers;
using DotNetAgent.Trackers.db;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.Sequences;
using DotNetAgent.BasicTypes.Trackers.db;
using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Instrumenter.Factories.Custom;

namespace DotNetAgent.Instrumenter.Factories.Db
{
    public class ExecuteReaderTrackerFactory
    {
        /// <summary>
        /// Any exception inside is caught and logged as critical together with its stack trace.
        /// </summary>
        public static void InvokeTracker(object thisObj, object methodName, object context)
        {
            try
            {
                if (!DotNetAgent.Instance.IsAgentEnabled) return;
                if (DotNetAgent.Instance.AgentManager == null) return;

                if (!DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CanCaptureSql) return;

                // The third argument here is thisObj.ToString() rather than the type name. If
                // thisObj, methodName or context is null, the call throws into the catch below and
                // is only logged.
                var jp = new JointPointSignature(thisObj, methodName.ToString(), thisObj.ToString(), context.ToString());

                var sequence = Sequence.CurrentSequence;

                // No sequence is created here, so without a current one the call goes untracked.
                if (sequence == null) return;

                bool newSeq = false;

                // IDbCommand is tested first, so an object that implements both interfaces gets a
                // DbCommandTracker, not a DataAdapterDbTracker.
                if (jp.ThisObject is IDbCommand || jp.ThisObject is IDbDataAdapter)
                {
                    IDbCommandTracker tracker = null;

                    if (jp.ThisObject is IDbCommand)
                    {
                        tracker = new DbCommandTracker(sequence, jp, null,
                                    DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().SqlTraceT,
                                    DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CanCaptureSql,
                                    DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().TransactionTraceSqlParameterize);
                    }
                    else if (jp.ThisObject is IDbDataAdapter)
                    {
                        tracker = new DataAdapterDbTracker(sequence, jp, null,
                            DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().SqlTraceT,
                            DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CanCaptureSql,
                            DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().TransactionTraceSqlParameterize);
                    }
                    if (tracker == null)
                    {
                        AgentLogger.Instance.Log.Error("tracker is not created. tracker is null");
                        return;
                    }

                    // The connection builder reads the ConnectionString of whichever tracker was
                    // chosen above.
                    tracker.SetConnectionInfoBuilder(new DatabaseConnBuilder(jp, tracker.ConnectionString));

                    sequence.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory, DotNetAgent.Instance, newSeq);
                }
                else
                {
                    AgentLogger.Instance.Log.Debug("Object is neither dbcommand nor dbdataadaptor.");
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("exception: {0}-{1}", e.Message, e.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Finishes the tracker by name through FinishTrackerFactory.
        /// </summary>
        public static void FinishTracker(object methodName)
        {
            FinishTrackerFactory.FinishTracker(methodName);
        }
    }
}
