/*
 * Starts an HTTP-style tracker when an instrumented function entry point is invoked, joining the
 * current sequence or opening a new one. The tracker is finished later by method name through
 * FinishTrackerFactory. Setup failures are logged as critical and never reach the function.
 */
using System;
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes;
using DotNetAgent.Trackers.http;
using DotNetAgent.BasicTypes.Trackers.http;
using WelreRel.DotNetAgent.Logging;


using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.Instrumenter.Factories;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.Trackers.http.Cloud;
using DotNetAgent.Trackers;
using DotNetAgent.Sequences;

namespace DotNetAgent.Instrumenter.Factories.Web
{
    public class AzureFunctionTrackerFactory
    {
        public static void InvokeTracker(object thisObj, object param1, object param2
            , object methodName, object context)
        {
            if (DotNetAgent.Instance.IsAgentEnabled == false)
                return;
            // param2 is the only call argument that the tracker's signature carries.
            IJointPointSignature jointPointSignature = new JointPointSignature(thisObj, methodName.ToString()
                 , thisObj.GetType().FullName, context.ToString(), new object[] { param2 });
            // Unlike the outgoing HTTP client path, this may create a sequence, so a function call
            // with no surrounding request still gets one; null means none could be obtained.
            ISequence seq = Sequence.NewOrCurSequence;
            if (seq == null)
                return;
            AzureFunctionTracker tracker = new AzureFunctionTracker(seq, jointPointSignature, null);
            InvokeTrackerPrivate(tracker, seq, jointPointSignature);
        }
        private static void InvokeTrackerPrivate(IHttpTracker tracker, ISequence sequence, IJointPointSignature jointPointSignature)
        {
            try
            {
                tracker.SetConnectionInfoBuilder(new AzureFunctionConnBuilder(jointPointSignature));
                tracker.CreateHttpRequest();
                sequence.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory,
                    DotNetAgent.Instance, false);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("exception: {0}-{1}", e.Message, e.StackTrace.ToString());
            }
        }
        /// <summary>
        /// Closes the tracker in the current sequence whose name matches methodName, or goes
        /// through the sequence's TrackerAtStart when the name is null or empty.
        /// </summary>
        public static void FinishTracker(object methodName)
        {
            FinishTrackerFactory.FinishTracker(methodName);
        }
    }
}
