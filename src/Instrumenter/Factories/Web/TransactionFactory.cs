/*
 * Opens and closes the root HTTP tracker of an ASP.NET Core request. StartTransaction creates the
 * tracker under the fixed name "MiddleWarePipeline.Invoke", in the current sequence or a new one.
 * EndTransaction sets the response status and finishes the tracker by that same name, so the two
 * methods must use the same name. A sequence that configuration marks for dropping is released
 * right after the start.
 */
using WelreRel.DotNetAgent.Logging;
using System;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes.Trackers.http;
using DotNetAgent.Trackers.http;
using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.Sequences;

namespace DotNetAgent.Instrumenter.Factories.Web
{
    public class TransactionFactory
    {

        /// <summary>
        /// context is only placed in the signature's argument list; it is not read here. Failures
        /// are logged rather than thrown.
        /// </summary>
        public static void StartTransaction(object context)
        {
            try
            {
                if (DotNetAgent.Instance.IsAgentEnabled == false)
                    return;
                IJointPointSignature jointPointSignature = new JointPointSignature("MiddleWarePipeline"
                      , "MiddleWarePipeline.Invoke", "MiddleWarePipeline", "ASPNET_CORE", new object[] { context });
                ISequence seq = Sequence.NewOrCurSequence;
               
                IHttpTracker tracker = null;

                bool sequenceModified = false;
                                              
                tracker = new HttpRequestTracker(seq, jointPointSignature, null);
                
                if (tracker == null)
                {
                    AgentLogger.Instance.Log.Error("tracker is not created. tracker is null");
                    return;
                }
                
                tracker.SetConnectionInfoBuilder(new HttpRequestConnBuilder(jointPointSignature));
                tracker.CreateHttpRequest();
               
                // sequenceModified is always false here.
                seq.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory,
                     DotNetAgent.Instance, sequenceModified);

               

                // The drop check runs after the tracker has started, so a dropped request still
                // goes through StartTracker before Release.
                if (seq.DropSequence(DotNetAgent.Instance.ConfigManager))
                {
                    AgentLogger.Instance.Log.Debug("Sequence dropped..!");
                    seq.Release();
                    return;
                }
                
                
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex : {0}", e.ToString());
            }
        }

        /// <summary>
        /// Hands the response's status code to the root HTTP tracker, then finishes it.
        /// </summary>
        public static void EndTransaction(int statusCode)
        {
            // With no sequence, or with a root that is not an HTTP tracker, the status stays
            // unset, but the finish is still attempted.
            IHttpTracker httpTracker = Sequence.CurrentSequence?.RootTracker as IHttpTracker;
            if (httpTracker != null)
                httpTracker.SetResponseStatus(statusCode);
            // This name must equal the method name given in StartTransaction's signature; with no
            // current sequence the finish does nothing.
            FinishTrackerFactory.FinishTracker("MiddleWarePipeline.Invoke");            
        }
    }
}
