/*
 * Adds an MVC tracker under the request already being tracked, reusing the root HTTP tracker's
 * request data. It renames the root from configuration and drops the whole sequence when
 * configuration says so. The tracker is finished later by method name through
 * FinishTrackerFactory, and failures are logged as critical.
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
using DotNetAgent.Sequences;

namespace DotNetAgent.Instrumenter.Factories.Web
{
    public class MvcExecuteTrackerFactory
    {
        public static void InvokeTracker(object thisObj, object methodName, object context)
        {
            if (DotNetAgent.Instance.IsAgentEnabled == false)
                return;

            try
            {
                IJointPointSignature jointPointSignature = new JointPointSignature(thisObj, methodName.ToString()
                     , thisObj.GetType().FullName, context.ToString());
                // Without a current sequence nothing is tracked, because there is no root request
                // to attach to.
                ISequence seq = Sequence.CurrentSequence;
                if (seq == null)
                    return;

              
                // Stays null when the root is not an HTTP tracker, so CreateHttpRequest gets no
                // request to reuse.
                IHttpRequest httpRequest = null;
                if (seq.RootTracker is IHttpTracker)
                {
                    IHttpTracker httpTracker = seq.RootTracker as IHttpTracker;
                    if (httpTracker != null)
                    {                        
                        httpRequest = httpTracker.HttpRequest;
                    }
                }

                MvcRequestTracker tracker = new MvcRequestTracker(seq, jointPointSignature, null);
                tracker.SetConnectionInfoBuilder(new ConnectionInfoBuilder(jointPointSignature));
                tracker.CreateHttpRequest(httpRequest);

                // The rename happens before the drop check and before the MVC tracker starts.
                if (seq.RootTracker != null)
                    seq.RootTracker.UpdateSequenceName(DotNetAgent.Instance.ConfigManager);

                // A dropped sequence is released and the new tracker is never started, so this
                // path records nothing further for the request.
                if (seq.DropSequence(DotNetAgent.Instance.ConfigManager))
                {
                    AgentLogger.Instance.Log.Debug("Sequence dropped..!");
                    seq.Release();
                    return;
                }

                if (tracker == null )
                {
                    AgentLogger.Instance.Log.Error("tracker is not created. tracker is null");
                    return;
                }

                seq.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory, 
                    DotNetAgent.Instance, false);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("exception: {0}-{1}", e.Message, e.StackTrace.ToString());
            }
        }
        public static void FinishTracker(object methodName)
        {
            FinishTrackerFactory.FinishTracker(methodName);
        }

    }
}
