/*
 * Stack trace with an identifier, a frame list and a retrieval counter. It is filled from a
 * System.Diagnostics.StackTrace and a frame count.
 */
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.StackTraces
{
	public interface IStackTrace
	{
		IStackTraceIdentifier StackTraceID { get; }

		IList<IStackFrame> Frames { get; }

		int RetrivelCount { get; }

		void IncrementRetrievelCount();

		IEnumerable<object> GetJsonMap();

		void FillTrace(System.Diagnostics.StackTrace stackTrace, int frameCount);
	}
}
