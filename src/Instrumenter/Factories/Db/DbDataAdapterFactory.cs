/*
 * Records calls on IDbDataAdapter objects as DataAdapterDbTracker entries. These are held as
 * IDbCommandTracker, so they take the same three SQL settings as command trackers. InvokeTracker
 * checks agent state, CanCaptureSql and the target's type, and substitutes empty strings for null
 * names. It then passes a JointPointSignature to StartSequence, which joins the existing sequence.
 * FinishTracker closes the entry through FinishTrackerFactory.
 */
using System;
using System.Data;
using System.Security;
using DotNetAgent.Instrumenter.Factories.Custom;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.Sequences;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.Trackers;
using DotNetAgent.BasicTypes.Trackers.db;
using DotNetAgent.Trackers.db;
using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.Instrumenter.Factories.Db
{
    public class DbDataAdapterFactory
    {
        /// <summary>
        /// A failure at any step is caught and logged as critical, which leaves the adapter call
        /// itself running.
        /// </summary>
        public static void InvokeTracker(object thisObj, object methodName,
                                                     object componentNameObject)
        {
            try
            {
                if (!DotNetAgent.Instance.IsAgentEnabled) return;
                if (DotNetAgent.Instance.AgentManager == null) return;

                if (!DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CanCaptureSql) return;

                // Only IDbDataAdapter targets pass this check. The signature's third constructor
                // argument is an empty string, whereas CustomMethodTrackerFactory passes the
                // target type's full name there.
                if (thisObj as IDbDataAdapter == null) return;

                string componentName = componentNameObject == null ? string.Empty : componentNameObject.ToString();
                string smethodName = methodName == null ? string.Empty : methodName.ToString();

                IJointPointSignature jointPointSignature = new JointPointSignature(thisObj, smethodName, string.Empty, componentName);

                StartSequence(jointPointSignature);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Ex: {0}", e.ToString());
            }
        }


        public static void StartSequence(IJointPointSignature jointPointSignature)
        {
            ISequence currentSequence = Sequence.CurrentSequence;
            // No sequence is created here; without a current one the adapter call is not tracked.
            if (currentSequence == null) { return; }
            var newSequence = false;
            // Uses the same settings as DbCommandFactory: SqlTraceT, CanCaptureSql and
            // TransactionTraceSqlParameterize, each read from the current config.
            IDbCommandTracker tracker = new DataAdapterDbTracker(currentSequence, jointPointSignature, null,
                DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().SqlTraceT,
                DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CanCaptureSql,
                DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().TransactionTraceSqlParameterize);

            if (tracker == null)
            {
                AgentLogger.Instance.Log.Error("tracker is not created. tracker is null");
                return;
            }

            tracker.SetConnectionInfoBuilder(new DatabaseConnBuilder(jointPointSignature, tracker.ConnectionString));

            currentSequence.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory, DotNetAgent.Instance, newSequence);
        }

        /// <summary>
        /// SecuritySafeCritical lets security-transparent code call this method under code access
        /// security.
        /// </summary>
        [SecuritySafeCritical]
        public static void FinishTracker(object methodName)
        {
            FinishTrackerFactory.FinishTracker(methodName);
        }
    }
}
