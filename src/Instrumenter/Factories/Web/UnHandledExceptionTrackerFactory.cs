/*
 * Records an exception that escaped request handling and finishes the current sequence as errored.
 * The first stack frame outside agent and helper assemblies names an exception tracker, which is
 * started in the sequence. The given status code is then set on a root HTTP tracker, and the
 * current tracker goes to ErroredFinshSequence together with an exception model. The middleware
 * calls this method with 500 for a thrown exception, and with the response status for an error
 * left by the exception-handler middleware.
 */
using WelreRel.DotNetAgent.Logging;
using System;
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes;
using DotNetAgent.Trackers.http;
using DotNetAgent.BasicTypes.Trackers.http;
using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.Instrumenter.Factories;
using DotNetAgent.BasicTypes.Sequences;
using System.Reflection;
using DotNetAgent.Trackers.DistributedTracing;
using DotNetAgent.Sequences;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.Trackers.Exceptions;
using DotNetAgent.Util.Exceptions;
using System.Diagnostics;


namespace DotNetAgent.Instrumenter.Factories.Web
{
    public class UnHandledExceptionTrackerFactory
    {

        /// <summary>
        /// Returns without recording when the agent is disabled, has no manager, gets a null
        /// exception or finds no current sequence; failures inside are logged, never thrown.
        /// </summary>
        public static void CaptureError(Exception exception, int statusCode)
        {
            try
            {
                if (DotNetAgent.Instance.IsAgentEnabled == false)
                    return;

                if (DotNetAgent.Instance.AgentManager == null)
                    return;

                if (exception == null)
                    return;

                ISequence sequence = Sequence.CurrentSequence;
                if (sequence == null)
                    return;

                AgentLogger.Instance.Log.CriticalErrorFormat("Exception captured. An Error occured: {0}", exception.Message);
                StackFrame frame = GetTopOfStack(exception);

                string declaringType = string.Empty;
                string methodName = string.Empty;
                if (frame != null)
                {
                    // With no usable frame, both names stay empty, so the tracker's signature
                    // carries empty strings.
                    declaringType = frame.GetMethod().DeclaringType.Name;
                    methodName = frame.GetMethod().Name;
                }

                ExceptionModel model = new ExceptionModel(exception, true);
                // The declaring type's short name is used as both the object and the class name,
                // and no argument list is given.
                ExceptionTracker exceptionTracker = new ExceptionTracker(sequence, new JointPointSignature(declaringType, methodName, declaringType, string.Empty), null, model);
                sequence.StartTracker(exceptionTracker, DotNetAgent.Instance.AgentManager.TrackerFactory, DotNetAgent.Instance, false);

                // The exception model of the tracker that is current after the start is preferred;
                // a fresh model built from the same exception covers the case where that tracker
                // has none.
                IException exModel = sequence.CurrentTracker.Exception ?? new ExceptionModel(exception, true);
                AgentLogger.Instance.Log.DebugFormat("ContextError with request; Error: {0}", exModel != null ? exModel.ExceptionType : "null");

                // Only an HTTP root takes the status, for example 500 from the middleware's catch.
                if (sequence.RootTracker is IHttpTracker)
                {
                    IHttpTracker httpTracker = sequence.RootTracker as IHttpTracker;
                    if (httpTracker != null)
                    {
                        httpTracker.SetResponseStatus(statusCode);
                    }
                }

                // Runs last, after the status is set, so the root already carries the status when
                // the errored finish happens.
                sequence.ErroredFinshSequence(sequence.CurrentTracker, DotNetAgent.Instance, exModel);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Error event exception: {0}", e.Message);
                AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Returns the first frame, counting from the throw point, whose assembly full name
        /// contains none of the listed substrings. For example, an agent frame followed by an
        /// application frame yields the application frame. When every frame matches, the last frame
        /// is returned; with no frames, the result is null.
        /// </summary>
        private static StackFrame GetTopOfStack(Exception lastException)
        {
            StackTrace stackTrace = null;
            if (lastException != null)
                stackTrace = new StackTrace(lastException, true);
            else
                return null;
            StackFrame stackFrame = null;
            int lastIndx = 0;
            while (lastIndx < stackTrace.GetFrames().Length)
            {
                stackFrame = stackTrace.GetFrames()[lastIndx];
                MethodBase method = stackFrame.GetMethod();
                lastIndx++;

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
    }
}
