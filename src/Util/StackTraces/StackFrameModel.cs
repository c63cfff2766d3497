/*
 * Copies one frame's method, type, assembly, file and line into strings at construction, and
 * exposes them read-only and as a list for JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using DotNetAgent.BasicTypes.StackTraces;

namespace DotNetAgent.Util.StackTraces
{
    /// <summary>
    /// One frame of a System.Diagnostics.StackTrace, named like Namespace.Type.Method().
    /// </summary>
    public class StackFrameModel : IStackFrame
    {
        public StackFrameModel(StackFrame frame)
        {
            // GetMethod can return null; every name then becomes empty, so the method name is just
            // "()".
            MethodBase method = frame.GetMethod();
            RawMethodName = method != null ? method.Name : string.Empty;
            DeclaringType = method != null && method.DeclaringType != null ? method.DeclaringType.FullName : string.Empty;
            AssemblyName = method != null ? method.Module.Assembly.GetName().Name : string.Empty;
            // For example, Run on type App.Worker gives "App.Worker.Run()". A method with no
            // declaring type gives "Run()".
            MethodName = (string.IsNullOrEmpty(DeclaringType) ? string.Empty : DeclaringType + ".") + RawMethodName + "()";
            FileName = frame.GetFileName() ?? string.Empty;
            // Without debug symbols the file name is empty and the line number is 0.
            FileLineNumber = frame.GetFileLineNumber();
            // Frames from this class's own assembly are flagged.
            IsDotNetProfilerFrame = AssemblyName == typeof(StackFrameModel).Assembly.GetName().Name;
        }

        public Boolean IsDotNetProfilerFrame { get; private set; }
        public String MethodName { get; private set; }
        public String RawMethodName { get; private set; }
        public String AssemblyName { get; private set; }
        public String DeclaringType { get; private set; }
        public String FileName { get; private set; }
        public Int32 FileLineNumber { get; private set; }

        public Object GetJsonMap()
        {
            // The order is fixed: type, method, file, line.
            return new List<object> { DeclaringType, RawMethodName, FileName, FileLineNumber };
        }
    }
}
