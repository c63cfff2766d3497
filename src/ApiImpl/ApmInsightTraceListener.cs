/*
 * Turns System.Diagnostics trace calls into agent actions. An Exception object passed to Write is
 * reported as a handled exception. String messages sent to WriteLine or Fail are parsed as JSON
 * into a Hashtable, and ApmInsightTraceReceiver.GetAPIOption maps its "ai" entry to the action.
 * WriteLine acts only on "txn", which renames the current sequence, and Fail acts only on "error",
 * which hands an exception built from the message to the custom tracker factory. A message that
 * fails to parse, or does not cast to a Hashtable, is dropped without an error reaching the
 * caller.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.Sequences;
using DotNetAgent.Util.Exceptions;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections;
using System.Diagnostics;

namespace DotNetAgent.ApiImpl
{
    public class ApmInsightTraceListener : TraceListener
    {
        // Name
        public const string TRACE_LISTENER_NAME = "ApmInsightTraceListener";

        // Overridden from TraceLitener

        public override bool IsThreadSafe
        {
            // Reports thread safety, so the trace system does not take its global lock around
            // calls into this listener.
            get
            {
                return true;
            }
        }

        public override string Name
        {
            get
            {
                return ApmInsightTraceListener.TRACE_LISTENER_NAME;
            }
            // Any assigned value is discarded and the base name is reset to the fixed constant, so
            // the getter and the base name always agree.
            set
            {
                base.Name = ApmInsightTraceListener.TRACE_LISTENER_NAME;
            }
        }

        public override void Write(object data)
        {
            try
            {
                // Only exceptions are acted on and any other object is ignored. A failure inside
                // the handler is swallowed, so this write never throws back into the application.
                if (data is Exception)
                {
                    global::DotNetAgent.Instrumenter.Factories.Web.HandledExceptionTrackerFactory.HandleException(data as Exception);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Plain string writes carry no command and are ignored; only WriteLine and Fail parse
        /// messages.
        /// </summary>
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
            // Every message is logged at debug level before parsing, including messages that are
            // not commands.
            AgentLogger.Instance.Log.Debug(message);
            bool result = false;

            Hashtable responseObj = null;
            try
            {
                // A non-JSON message throws and leaves result false. JSON that yields something
                // other than a Hashtable throws InvalidCastException here and is skipped the same
                // way.
                responseObj = (Hashtable)JSONAdaptor.JSONFormatter.Instance.ToObject(message);
                result = true;
            }
            catch
            {
            }

            if (result)
            {
                // The cast passes null through, so a parse that yields null still sets result and
                // needs this check.
                if (responseObj != null)
                {
                    var option = ApmInsightTraceReceiver.GetAPIOption(responseObj);
                    switch (option)
                    {
                        case APIOption.TxnName:
                            {
                                try
                                {
                                    // Renaming is skipped when the agent is disabled, has no
                                    // manager, or the calling thread has no current sequence. For
                                    // example, {"ai":"txn","value":"Checkout"} on a thread with a
                                    // current sequence sets that sequence's root tracker name to
                                    // "Checkout".
                                    if (!DotNetAgent.Instance.IsAgentEnabled)
                                        return;
                                    if (DotNetAgent.Instance.AgentManager == null)
                                        return;
                                    var transactionName = (string)responseObj["value"];
                                    ISequence currSequence = Sequence.CurrentSequence;
                                    if (currSequence == null)
                                        return;
                                    IRootTracker rootTracker = currSequence.RootTracker;
                                    rootTracker.SetCustomSequenceName(transactionName);
                                }
                                catch
                                {
                                }
                            }
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Only the error option is handled. For example,
        /// {"ai":"error","ex":"TimeoutException","msg":"took too long"} passes an exception model
        /// with that type and message to the tracker factory, together with a join point named
        /// after the type under the HANDLED_EXCEPTIONS component.
        /// </summary>
        public override void Fail(string message)
        {
            bool result = false;

            Hashtable responseObj = null;

            try
            {
                responseObj = (Hashtable)JSONAdaptor.JSONFormatter.Instance.ToObject(message);

                result = true;
            }
            catch
            {
            }

            if (result)
            {
                if (responseObj != null)
                {
                    var option = ApmInsightTraceReceiver.GetAPIOption(responseObj);
                    switch (option)
                    {
                        // The tracker factory is called even when joinpoint or the built exception
                        // is null; CreateException returns null when "ex" or "msg" is not a
                        // string.
                        case APIOption.Error:
                            {
                                // joinpoint stays null if "ex" holds a non-string value. A missing
                                // "ex" gives a signature built from null for every name except the
                                // component.
                                IJointPointSignature joinpoint = null;
                                try
                                {
                                    string exceptionType = (string)responseObj["ex"];
                                    joinpoint = new JointPointSignature(exceptionType, exceptionType, exceptionType, "HANDLED_EXCEPTIONS");
                                }
                                catch
                                {

                                }
                                // The exception tracker is opened and closed around this single
                                // error; the caller's open tracker stays open.
                                global::DotNetAgent.Instrumenter.Factories.Custom.CustomMethodTrackerFactory.InvokeTracker(ApmInsightTraceReceiver.CreateException(responseObj), joinpoint);
                                // handls as error
                            }
                            break;
                    }
                }
            }
        }
    }
}
