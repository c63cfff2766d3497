/*
 * Holds a thread profile duration as a long, set through a method.
 */
namespace DotNetAgent.BasicTypes.ThreadProfiling
{
	public interface IThreadProfileConfigData
	{
		long ThreadProfileDuration { get; }

		void SetThreadProfileDuration(long duration);
	}
}
