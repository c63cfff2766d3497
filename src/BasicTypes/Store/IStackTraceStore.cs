/*
 * Stores stack traces and returns them by identifier, with two clearing methods.
 */
using DotNetAgent.BasicTypes.StackTraces;

namespace DotNetAgent.BasicTypes.Store
{
	public interface IStackTraceStore
	{
		void StoreTrace(IStackTrace st);

		IStackTrace GetStackTrace(IStackTraceIdentifier stId);

		void ClearAll();

		void Clear();
	}
}
