/*
 * A single settable integer count.
 */
namespace DotNetAgent.BasicTypes
{
	public interface ICounter
	{
		int Count { get; set; }
	}
}
