/*
 * Starts a DbCommandTracker when instrumented code reports a call on an IDbCommand. InvokeTracker
 * filters on agent state, the CanCaptureSql setting and the target's type, and turns null name
 * arguments into empty strings. It then hands a JointPointSignature to StartSequence, which
 * attaches the tracker to the existing sequence with a DatabaseConnBuilder. FinishTracker passes
 * the method name to FinishTrackerFactory to close the entry.
 */
using System;
using System.Data;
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
    public class DbCommandFactory
    {
        /// <summary>
        /// Any exception from the checks or from StartSequence is caught and logged as critical, so
        /// the instrumented database call continues unaffected.
        /// </summary>
        public static void InvokeTracker(object thisObj, object methodName,
                                                     object componentNameObject)
        {
            try
            {
                if (!DotNetAgent.Instance.IsAgentEnabled) return;
                if (DotNetAgent.Instance.AgentManager == null) return;

                if (!DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CanCaptureSql) return;

                // Targets that are not an IDbCommand, including null, are skipped, because the
                // as-cast yields null for both.
                if (thisObj as IDbCommand == null) return;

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


        /// <summary>
        /// Joins only a sequence that already exists; it never creates one, since newSequence stays
        /// false. The SqlTraceT, CanCaptureSql and TransactionTraceSqlParameterize settings are
        /// read from the current config and passed to the tracker.
        /// </summary>
        public static void StartSequence(IJointPointSignature jointPointSignature)
        {
            ISequence currentSequence = Sequence.CurrentSequence;
            if (currentSequence == null) { return; }
            var newSequence = false;
            IDbCommandTracker tracker = new DbCommandTracker(currentSequence, jointPointSignature, null,
                DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().SqlTraceT,
                DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CanCaptureSql,
                DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().TransactionTraceSqlParameterize);

            if (tracker == null)
            {
                AgentLogger.Instance.Log.Error("tracker is not created. tracker is null");
                return;
            }

            // The builder receives the ConnectionString that the tracker exposes, so this step has
            // to come after the tracker is constructed.
            tracker.SetConnectionInfoBuilder(new DatabaseConnBuilder(jointPointSignature, tracker.ConnectionString));

            currentSequence.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory,DotNetAgent.Instance, newSequence);
        }


        public static void FinishTracker(object methodName)
        {
            FinishTrackerFactory.FinishTracker(methodName);
        }


    }
}
