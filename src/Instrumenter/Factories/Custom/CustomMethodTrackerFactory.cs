/*
 * Entry points that instrumented code calls to record custom methods and exceptions as trackers on
 * a sequence. InvokeTracker builds a JointPointSignature from the target object, method name and
 * context, picks a sequence, attaches a CustomConnBuilder and starts a CustomMethodTracker. A
 * later FinishTracker call closes that tracker, either through the sequence's TrackerAtStart or
 * through FinishTrackerFactory. The exception overload starts an ExceptionTracker and finishes it
 * within the same call. Each InvokeTracker overload returns early while the agent is disabled or
 * has no AgentManager.
 */
using System;
using DotNetAgent.BasicTypes;
using DotNetAgent.Trackers;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.Sequences;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.Instrumenter;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.Trackers.Exceptions;
using DotNetAgent.Util.Exceptions;
using DotNetAgent.Instrumenter.Factories.Db;
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.Instrumenter.Factories.Custom
{
    public class CustomMethodTrackerFactory
    {
        /// <summary>
        /// Starts a tracker for one custom method call. thisObj, methodName and context must not be
        /// null: each is dereferenced, and no catch surrounds this body, so a null throws back into
        /// the caller.
        /// </summary>
        public static void InvokeTracker(object thisObj, object methodName, object context)
        {
            if (!DotNetAgent.Instance.IsAgentEnabled) return;
            if (DotNetAgent.Instance.AgentManager == null) return;

            var jp = new JointPointSignature(thisObj, methodName.ToString(), thisObj.GetType().FullName, context.ToString());

            ISequence sequence = null;

            // The InstrumentNativeApps setting decides where the sequence comes from:
            // NewOrCurSequence when it is on, CurrentSequence when it is off. A null from either
            // source ends the call at the check below.
            if (DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAgentConfig>().InstrumentNativeApps)
                sequence = Sequence.NewOrCurSequence;
            else
                sequence = Sequence.CurrentSequence;
            

            if (sequence == null) return;
            

            if (jp == null) return;

            ICustomMethodTracker tracker = new CustomMethodTracker(sequence, jp, null);

            if (tracker == null)
            {
                AgentLogger.Instance.Log.Error("tracker is not created in custom tracker. Tracker is null");
                return;
            }

            tracker.SetConnectionInfoBuilder(new CustomConnBuilder(jp));

            sequence.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory, DotNetAgent.Instance, false);
        }

        /// <summary>
        /// Follows the same steps as the three-argument overload, except that a null requestId
        /// makes it return before the agent is even checked.
        /// </summary>
        public static void InvokeTracker(object thisObj, object methodName, object context, object requestId)
        {

            if (requestId == null) return;
            if (!DotNetAgent.Instance.IsAgentEnabled) return;
            if (DotNetAgent.Instance.AgentManager == null) return;

            var jp = new JointPointSignature(thisObj, methodName.ToString(), thisObj.GetType().FullName, context.ToString());

            ISequence sequence = null;

            if (DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAgentConfig>().InstrumentNativeApps)
                sequence = Sequence.NewOrCurSequence;
            else
                sequence = Sequence.CurrentSequence;


            if (sequence == null) return;


            if (jp == null) return;

            ICustomMethodTracker tracker = new CustomMethodTracker(sequence, jp, null);

            if (tracker == null)
            {
                AgentLogger.Instance.Log.Error("tracker is not created in custom tracker. Tracker is null");
                return;
            }

            tracker.SetConnectionInfoBuilder(new CustomConnBuilder(jp));

            sequence.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory, DotNetAgent.Instance, false);
        }

        /// <summary>
        /// Closes the tracker that the current sequence reports as TrackerAtStart. Without a
        /// current sequence it does nothing.
        /// </summary>
        public static void FinishTracker()
        {
            ISequence sequence = Sequence.CurrentSequence;

            if (sequence != null)
            {
                sequence.FinishTracker(sequence.TrackerAtStart, DotNetAgent.Instance);
            }
        }

        /// <summary>
        /// Finishes by name, handing methodName to FinishTrackerFactory in the same way the Db
        /// factories do.
        /// </summary>
        public static void FinishTracker(object methodName)
        {
            FinishTrackerFactory.FinishTracker(methodName);
        }
        /// <summary>
        /// Records an exception whose joint point is already built. Only an existing
        /// CurrentSequence is used. The ExceptionTracker is started and then finished at once
        /// through FinishTrackerFactory with an empty name, so start and finish both happen within
        /// this one call.
        /// </summary>
        public static void InvokeTracker(IException e, IJointPointSignature jp)
        {
            if (!DotNetAgent.Instance.IsAgentEnabled) return;
            if (DotNetAgent.Instance.AgentManager == null) return;
            if (AgentLogger.Instance.Log.IsDebugEnabled) AgentLogger.Instance.Log.Debug("In custom instrumenter InvokeTracker Exception");
            var sequence = Sequence.CurrentSequence;
            if(sequence != null)
            {
                ExceptionTracker tracker = new ExceptionTracker(sequence, jp, null, e);
                tracker.SetConnectionInfoBuilder(new ExceptionConnBuilder());
                sequence.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory, DotNetAgent.Instance, false);
                FinishTrackerFactory.FinishTracker(string.Empty);
            }
        }
    }
}
