/*
 * Records calls on IDbConnection objects as DbConnectionTracker entries, in the same way
 * DbCommandFactory does for commands. InvokeTracker checks agent state, CanCaptureSql and the
 * target's type, and substitutes empty strings for null names. StartSequence then starts the
 * tracker on the current sequence with a DatabaseConnBuilder, and FinishTracker closes it through
 * FinishTrackerFactory.
 */
using System;
using System.Data;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.Sequences;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.Trackers;
using DotNetAgent.BasicTypes.Trackers.db;
using DotNetAgent.Trackers.db;
using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.Instrumenter.Factories.Custom;
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.Instrumenter.Factories.Db
{
    public class DbConnectionFactory
    {
        /// <summary>
        /// Connection tracking is also gated by CanCaptureSql, so with that setting off nothing is
        /// recorded. Exceptions are logged and not rethrown.
        /// </summary>
        public static void InvokeTracker(object thisObj, object methodName,
                                                     object componentNameObject)
        {
            try
            {
                if (!DotNetAgent.Instance.IsAgentEnabled) return;
                if (DotNetAgent.Instance.AgentManager == null) return;

                if (!DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CanCaptureSql) return;

                if (thisObj as IDbConnection == null) return;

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
            // Without a current sequence the connection call goes untracked; no sequence is
            // created here.
            if (currentSequence == null) { return; }
            var newSequence = false;
            // Unlike the command tracker, this tracker takes no SQL trace settings, only the
            // sequence and the signature.
            IDbConnectionTracker tracker = new DbConnectionTracker(currentSequence, jointPointSignature, null);

            if (tracker == null)
            {
                AgentLogger.Instance.Log.Error("tracker is not created. tracker is null");
                return;
            }

            // Connection details come from the tracker's ConnectionString, which is read after the
            // tracker is built.
            tracker.SetConnectionInfoBuilder(new DatabaseConnBuilder(jointPointSignature, tracker.ConnectionString));

            currentSequence.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory, DotNetAgent.Instance, newSequence);
        }

        public static void FinishTracker(object methodName)
        {
            FinishTrackerFactory.FinishTracker(methodName);
        }
    }
}
