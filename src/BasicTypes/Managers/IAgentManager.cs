/*
 * Gives access to the sequence track manager and the tracker factory, reloads filters from a
 * string, and creates modules.
 */
using DotNetAgent.BasicTypes.Trackers;

namespace DotNetAgent.BasicTypes.Managers
{
	public interface IAgentManager
	{
        ISequenceTrackManager SeqeunceTrackManager { get;}
        ITrackerFactory TrackerFactory { get; }
		void ReInitializeFilters(string filters);

		void CreateModule(object data);
	}
}
