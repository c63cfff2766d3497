/*
 * Tracks outgoing HTTP calls as trackers in the sequence already current on the calling thread.
 * When distributed tracing is enabled, it also adds tracing headers to the request. Because a send
 * completes asynchronously, the tracker is taken off the call stack as soon as the send method
 * returns. It is finished in a continuation on the returned task, where response tracing data is
 * attached and the tracker is folded into its parent. A call made with no current sequence gets no
 * tracker but still receives the headers if tracing is enabled.
 */
using System;
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes;
using DotNetAgent.Trackers.http.External;
using DotNetAgent.BasicTypes.Trackers.http;
using System.Net.Http;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.Trackers.ConnectionBuilders;
using System.Threading.Tasks;
using DotNetAgent.Trackers.DistributedTracing;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Sequences;
using DotNetAgent.Util.Exceptions;

namespace DotNetAgent.Instrumenter.Factories.Web.External
{
    public class HttpClientTrackerFactory
    {        
        public static void InvokeTracker(object thisObj, object param1, object methodName, object context)
        {
            if (DotNetAgent.Instance.IsAgentEnabled == false)
                return;
            try {                                          
                try
                {
                    // Only an existing sequence is used, so calls made outside a tracked request
                    // produce no tracker.
                    ISequence seq = Sequence.CurrentSequence;
                    if (seq == null)
                        return;

                    IJointPointSignature jointPointSignature = new JointPointSignature(thisObj, methodName.ToString()
                                                               , thisObj.GetType().FullName, context.ToString(), new object[] { param1 });

                    HttpClientTracker tracker = new HttpClientTracker(seq, jointPointSignature, null);
                    tracker.SetConnectionInfoBuilder(new HttpClientConnBuilder(jointPointSignature));
                    seq.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory
                                     ,DotNetAgent.Instance, false);                 
                }
                catch(Exception e)
                {
                    AgentLogger.Instance.Log.CriticalErrorFormat("exception: {0}-{1}",e.Message, e.StackTrace.ToString());
                }
            }
            finally
            {
                // Runs on every path through the try, including the early return and a logged
                // failure, but not when the agent is disabled, because that return comes before
                // the try.
                if (DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().DistributedTracingEnabled)
                    DTHeaderHandler.SetRequestHeader(param1);
            }
        }
        

        
        public static void FinishTracker(object methodName)
        {
            FinishTrackerFactory.FinishTracker(methodName);
        }
        /// <summary>
        /// For asynchronous sends, removal from the call stack happens right away and the finish
        /// waits on the task; a null returnObj does nothing.
        /// </summary>
        public static void FinishTracker(object methodName, object returnObj)
        {
            
            if (returnObj != null)
            {
                Task<HttpResponseMessage> taskObj = returnObj as Task<HttpResponseMessage>;
                ISequence sequence = Sequence.CurrentSequence;
                if (sequence == null)
                    return;
                // Removed now, before the task completes; this captured tracker is the one the
                // continuation later finishes.
                ITracker tracker = sequence.RemoveTrackerFromCallStack();              

                // ExecuteSynchronously asks for the continuation to run, where possible, on the
                // thread that completes the task rather than being queued.
                taskObj.ContinueWith((res) =>
                {
                    
                    try
                    {
                        // Faulted or cancelled sends are finished too; only a completed one has a
                        // response to read, and a faulted one keeps its error.
                        HttpResponseMessage resp = res.Status == TaskStatus.RanToCompletion ? res.Result : null;
                        if (res.IsFaulted)
                            tracker.Exception = new ExceptionModel(res.Exception.InnerException, true);
                        ISequence seq = Sequence.CurrentSequence;
                        if (seq != null)
                        {
                            // A sequence that has already finished by the time the response
                            // arrives does not take the tracker, so the tracker is dropped and the
                            // drop is only logged.
                            if (seq.Finished)  // getting orphaned sequence 
                            {
                                tracker = null; 
                                AgentLogger.Instance.Log.DebugFormat("Orphaned Async Tracker released.");
                                return;
                            }
                            IAdditionalData additionalData = null;
                            // With tracing off, null additional data is passed on; with tracing
                            // on, the data is read from the response, which is null for a
                            // cancelled or faulted send.
                            if (DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().DistributedTracingEnabled)
                                additionalData = DTHeaderHandler.GetAdditionaldata(resp);                                   
                            tracker.AddAdditionalData(additionalData);
                            // Finishes the tracker and attaches it to its parent in the sequence
                            // that is current on the continuation's thread.
                            seq.FinishAndAddToParent(tracker, DotNetAgent.Instance);
                        }                            
                    }
                    catch(Exception e)
                    {
                        AgentLogger.Instance.Log.ErrorFormat("ex: {0}",e.ToString());
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
                
            }
           
           
        }
    }
}
