/*
 * Records an exception reported as handled as an exception tracker in the current sequence. The
 * first stack frame outside agent and helper assemblies gives an origin of the form Type.Method,
 * which becomes the tracker's method name. The tracker is started, and then FinishTracker is
 * called with the sequence's TrackerAtStart. Nothing is recorded when there is no current sequence
 * or when the current tracker is already an exception tracker. Any failure is logged rather than
 * thrown.
 */
using System;
using System.Reflection;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.Sequences;
using DotNetAgent.Trackers.DistributedTracing;
using DotNetAgent.Trackers.http;
using System.Diagnostics;
using DotNetAgent.Util.Exceptions;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.Trackers.Exceptions;
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.Instrumenter.Factories.Web
{
    public class HandledExceptionTrackerFactory
    {
        /// <summary>
        /// Label passed to every ExceptionModel built in this class.
        /// </summary>
        private static string FATAL = "fatal";


        /// <summary>
        /// A null exception does nothing.
        /// </summary>
        public static void HandleException(Exception exception)
        {
            try
            {
                ExceptionModel exceptionModel = null;
                string origin = string.Empty;
                if (exception != null)
                {
                    StackFrame frame = GetTopOfStack(exception);
                    if(frame != null)
                    {
                        // For example, a frame in method Save of class OrderService gives
                        // "OrderService.Save"; with no frame the origin stays empty.
                        origin = string.Format("{0}.{1}", frame.GetMethod().DeclaringType.Name, frame.GetMethod().Name);
                    }
                    exceptionModel = new ExceptionModel(exception, FATAL, true);
                    // The exception itself is passed as thisObj, so the signature's class name is
                    // the exception's type full name, for example
                    // System.InvalidOperationException.
                    StartSequence(exception,origin, exceptionModel);
                }
            }
            catch (Exception e)
            {
                // Format index {2} is the number of keys in the failing exception's Data.
                AgentLogger.Instance.Log.CriticalErrorFormat("exception: {0}-{2};\r\nCallstack: {1}", e.Message, e.StackTrace.ToString(), e.Data.Keys.Count);
            }
        }

        /// <summary>
        /// Walks from the first frame, the throw point, toward the catch site and stops at the first
        /// frame not in an agent or helper assembly. If every frame is filtered, the last one
        /// examined is returned anyway.
        /// </summary>
        private static StackFrame GetTopOfStack(Exception lastException)
        {
            StackTrace stackTrace = null;
            if (lastException != null)
                stackTrace = new StackTrace(lastException, true);
            else
                return null;
            StackFrame stackFrame = null;
            // A trace with no frames skips the loop, so null comes back.
            int lastIndx = 0;
            while (lastIndx < stackTrace.GetFrames().Length)
            {
                stackFrame = stackTrace.GetFrames()[lastIndx];
                MethodBase method = stackFrame.GetMethod();
                lastIndx++;
                
                // Each listed substring is checked against the assembly full name; a match moves
                // the walk to the next frame.
                if (method.Module.Assembly.FullName.Contains("DotNetAgent"))
                    continue;
                
                if (method.Module.Assembly.FullName.Contains("Evsavo"))
                    continue;
                if (method.Module.Assembly.FullName.Contains("DotNetCoreAgent"))
                    continue;
                if (method.Module.Assembly.FullName.Contains("Instrumenter"))
                    continue;
                if (method.Module.Assembly.FullName.Contains("JSONAdaptor"))
                    continue;
                if (method.Module.Assembly.FullName.Contains("Hardcodet"))
                    continue;
                break;
            }
            return stackFrame;
        }

        private static void StartSequence(object thisObj,string methodName, IException ex)
        {
            if (ex == null)
                return;
            ISequence sequence = Sequence.CurrentSequence;
            if (sequence == null)
            {
                AgentLogger.Instance.Log.DebugFormat("Sequence is null in exception tracker. Ignoring exception {0}", typeof(HandledExceptionTrackerFactory).FullName);
                return;
            }
            ITracker tracker = sequence.CurrentTracker;
            // When an exception tracker is already current, a second reported exception adds no
            // nested tracker.
            if (tracker != null && tracker is ExceptionTracker)
            {
                return;
            }
            AgentLogger.Instance.Log.DebugFormat("Handled Exception captured. {0}",ex.Message);
            ExceptionTracker exceptionTracker = new ExceptionTracker(sequence, new JointPointSignature(thisObj, Convert.ToString(methodName), thisObj.GetType().FullName), null, ex);
            exceptionTracker.SetConnectionInfoBuilder(new ExceptionConnBuilder());
            sequence.StartTracker(exceptionTracker, DotNetAgent.Instance.AgentManager.TrackerFactory, DotNetAgent.Instance,false);
            sequence.FinishTracker(sequence.TrackerAtStart, DotNetAgent.Instance);
        }
        
    }
}
