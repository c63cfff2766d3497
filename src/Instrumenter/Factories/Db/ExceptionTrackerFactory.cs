/*
 * Turns a SqlException seen in instrumented code into a SqlExceptionTracker on the current
 * sequence. InvokeTracker drops anything that is not a SqlException or whose severity Class is
 * below 11. It wraps the exception in a SqlExceptionModel, fills the model's stack trace from the
 * current call stack, then starts the tracker and finishes it at once through
 * FinishTrackerFactory. Nothing is recorded when there is no current sequence, or when the current
 * tracker is already an ExceptionTracker. FinishTracker has an empty body.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.Sequences;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.Trackers.Exceptions;
using DotNetAgent.Util.Exceptions;
using System;
using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.Instrumenter.Factories.Custom;
using System.Diagnostics;
using System.Data.SqlClient;

namespace DotNetAgent.Instrumenter.Factories.Db
{
    public class ExceptionTrackerFactory
    {
        /// <summary>
        /// The agent check sits outside the try; every later step, including the cast and the
        /// tracker calls, is covered by the catch below.
        /// </summary>
        public static void InvokeTracker(object thisObj, object sqlException, object methodName, object context)
        {
            if (!DotNetAgent.Instance.IsAgentEnabled) return;
            try
            {

                SqlException sqlEx = sqlException as SqlException;
                if (sqlEx == null) return;

                var fillStackTrace = true;

                var reportError = false;

                // SQL Server severities of 10 and below are informational messages rather than
                // errors. For example, a Class of 10 is logged at debug and dropped, while a Class
                // of 16 goes on to be tracked.
                if (sqlEx.Class < 11)
                {
                    AgentLogger.Instance.Log.DebugFormat("Non error, Sql Exception captured. Class: {0}\r\n{1}", sqlEx.Class, sqlEx.Message);
                    return;
                }

                var sqlExm = new SqlExceptionModel(sqlEx, fillStackTrace);

                ISequence sequence = Sequence.CurrentSequence;

                if (fillStackTrace)
                {
                    // StackTrace(true) captures the current frames with file and line information
                    // where symbols are available. FillTrace receives MAX_STACK_FRAME_COUNT as its
                    // frame limit.
                    StackTrace stackTrace = new StackTrace(true);

                    if (sqlExm.StackTraceModel != null)
                        sqlExm.StackTraceModel.FillTrace(stackTrace, BasicTypesConstants.MAX_STACK_FRAME_COUNT);
                }

                if (sequence == null)
                {
                    AgentLogger.Instance.Log.DebugFormat("Sequence is null in exception tracker. Ignoring exception in {0}",
                        typeof(ExceptionTrackerFactory).FullName);
                    return;
                }

                // When an ExceptionTracker is already current, no second exception entry is
                // started under it.
                ITracker currentTracker = sequence.CurrentTracker;
                if (currentTracker != null && currentTracker is ExceptionTracker)
                {
                    return;
                }  
                // The exception itself is the joint point's object, so the entry is not folded into
                // the DB call it sits in as a repeat of that call.
                ExceptionTracker tracker = new SqlExceptionTracker(sequence,
                                                        new JointPointSignature(sqlEx, Convert.ToString(methodName), thisObj.GetType().FullName), null
                                                        , sqlExm);
                tracker.SetConnectionInfoBuilder(new ExceptionConnBuilder());
                tracker.CanDropTracker = reportError;
                sequence.StartTracker(tracker, DotNetAgent.Instance.AgentManager.TrackerFactory, DotNetAgent.Instance, false);
                // The tracker is finished straight after it starts, using the same methodName, so
                // the exception becomes a single closed entry.
                FinishTrackerFactory.FinishTracker(methodName);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("exception: {0}-{2};\r\nCallstack: {1}",
                    e.Message, e.StackTrace.ToString(), e.Data.Keys.Count);
            }
        }


        public static void FinishTracker(object methodName)
        {
        }
    }
}
