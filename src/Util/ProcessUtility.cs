/*
 * Reports whether the current process runs as 64-bit, through Environment.Is64BitProcess.
 */
using System;

namespace DotNetAgent.Util
{
    public static class ProcessUtility
    {
        public static bool Is64BitProcess { get { return Environment.Is64BitProcess; } }
    }
}
