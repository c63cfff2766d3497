/*
 * Tracks a custom-instrumented method using the default tracker behavior, and marks its display
 * label with a "[custom] " prefix.
 */
using System;
using DotNetAgent.Trackers;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Managers;

namespace DotNetAgent.Trackers
{
    public class CustomMethodTracker : DefaultTracker, ICustomMethodTracker
    {
        public CustomMethodTracker(ISequence sequence, global::DotNetAgent.BasicTypes.IJointPointSignature signature,
                                        IMetricManager metricManager) : base(sequence, signature, metricManager)
        {
        }

        public override string GetFormattedMethodName()
        {
            // Wraps the base label, so "Run()" becomes "[custom] Run()". Error and recursion or
            // loop suffixes come from the base label.
            return String.Format("[custom] {0}", base.GetFormattedMethodName());
        }
    }
}
