/*
 * Closes trackers in the sequence that is current on the calling thread, either by method name or,
 * when no name is given, through the sequence's TrackerAtStart. A missing sequence is ignored and
 * exceptions are logged as critical, so callers never see them.
 */
using System;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.Sequences;

namespace DotNetAgent.Instrumenter
{
    class FinishTrackerFactory
    {
        public static void FinishTracker()
        {
            try
            {
                ISequence sequence = Sequence.CurrentSequence;
                if (sequence != null) 
                    sequence.FinishTracker(sequence.TrackerAtStart, DotNetAgent.Instance);
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("exception while finishing tracker : {0}", e);
            }
        }


        public static void FinishTracker(object methodName)
        {
            try
            {
                ISequence sequence = Sequence.CurrentSequence;
                if (sequence != null)
                {
                    // null becomes "" first, so a null name and an empty name both take the
                    // parameterless path.
                    string methodNameS = Convert.ToString(methodName??"");
                    if (string.IsNullOrEmpty(methodNameS))
                        FinishTracker();
                    else
                        sequence.FinishTracker(methodNameS, DotNetAgent.Instance);
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("exception while finishing tracker with mehtodName: {0}", e);
            }
        }

    }
}
