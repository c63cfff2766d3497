/*
 * Builds a stack trace model from a given StackTrace, dropping frames whose assembly or method
 * name matches a fixed list. FillTrace calls IsIgnoreFrame for each frame, and skipped frames do
 * not count toward frameCount.
 */
using DotNetAgent.BasicTypes.StackTraces;
using System.Diagnostics;

namespace DotNetAgent.Util.StackTraces
{
    public class ThreadStackTraceModel : StackTraceModel
    {

        public ThreadStackTraceModel(int frameCount, StackTrace st) : base(frameCount, st)
        {
        }

        protected override bool IsIgnoreFrame(IStackFrame frame)
        {
            if (frame == null) return false;

            var assm = frame.AssemblyName;
            var methodname = frame.RawMethodName;

            // Skips frameworks and helper assemblies by prefix or exact name, along with
            // constructors, static constructors, Dispose, property accessors, lambda_method and
            // names containing "<" such as "<Main>b__0_0". A null AssemblyName or RawMethodName
            // throws here, and FillTrace's catch then ends filling with the frames added so far.
            if (assm.StartsWith("Instrumenter")
                || assm.StartsWith("JSONAdaptor")
                || assm.StartsWith("System.")
                || assm.Equals("System")
                || assm.Equals("mscorlib")
                || assm.StartsWith("Microsoft.")
                || methodname.Equals(".ctor")
                || methodname.Equals(".cctor")
                || methodname.Equals("Dispose")
                || methodname.Contains("<")
                || methodname.StartsWith("get_")
                || methodname.StartsWith("set_")
                || methodname.Equals("lambda_method"))
                return true;

            return false;
        }
    }
}
