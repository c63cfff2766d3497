/*
 * A sequence of trackers with current, root and starting trackers and a finished flag. Its calls
 * start, finish, drop, release and remove trackers.
 */
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.StackTraces;
using System;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Exceptions;

namespace DotNetAgent.BasicTypes.Sequences
{
    public interface ISequence
    {
        ITracker CurrentTracker { get; }
        IRootTracker RootTracker { get; }
        ITracker TrackerAtStart { get; }
        Boolean Finished { get; }

        bool Release();

        bool StartTracker(ITracker tracker, ITrackerFactory trackerFactory, IAgent agent, Boolean isBackgroundTransaction);

        void FinishTracker(ITracker tracker, IAgent agent);

        /// <summary>
        /// Overload that also takes an IException for the tracker being finished.
        /// </summary>
        void FinishTracker(ITracker tracker, IException e, IAgent agent);

        /// <summary>
        /// Overload that identifies the tracker by a method name string instead of by object.
        /// </summary>
        void FinishTracker(String trackerMethodName, IAgent agent);

        bool DropSequence(IConfigurationManager configManager);

		void ErroredFinshSequence(ITracker tracker, IAgent agent, IException exception);

		ITracker RemoveTrackerFromCallStack();
        void FinishAndAddToParent(ITracker tracker, IAgent agent);
	}
}
