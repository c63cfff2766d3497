/*
 * One stack frame's method, assembly, type, file and line, with a profiler-frame flag and an
 * object form for JSON.
 */
using System;

namespace DotNetAgent.BasicTypes.StackTraces
{
	public interface IStackFrame
	{
		Boolean IsDotNetProfilerFrame { get; }
		String MethodName { get; }
		String RawMethodName { get; }
		String AssemblyName { get; }
		String DeclaringType { get; }
		String FileName { get; }
		Int32 FileLineNumber { get; }

		Object GetJsonMap();
	}
}
