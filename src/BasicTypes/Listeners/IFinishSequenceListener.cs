/*
 * Callback that receives the processor when a sequence finishes.
 */
using DotNetAgent.BasicTypes.Metrics;

namespace DotNetAgent.BasicTypes.Listeners
{
	public interface IFinishSequenceListener
	{
		void FinishSequence(IProcessor processor);
	}
}
