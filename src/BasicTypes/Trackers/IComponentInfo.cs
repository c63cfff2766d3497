/*
 * Component name, an external flag and a settable failed flag.
 */
namespace DotNetAgent.BasicTypes.Trackers
{
	public interface IComponentInfo
	{
		string ComponentName { get; }
		bool IsExternal { get; }
		bool IsFailed {get;set;}
	}
}
