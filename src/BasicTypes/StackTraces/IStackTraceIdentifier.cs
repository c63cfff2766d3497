/*
 * Identifies a stack trace by its source, first frame, last frame and frame count.
 */
namespace DotNetAgent.BasicTypes.StackTraces
{
	public interface IStackTraceIdentifier
	{
		string Source { get; }
		string FirstFrame { get; }
		string LastFrame { get; }
		int FrameCount { get; }
	}
}
