/*
 * Enums for performance type and stack trace reasons.
 */
using System;

namespace DotNetAgent.BasicTypes
{
    public enum PerformanceTypeEnum
    {
        cputime
    }
    /// <summary>
    /// Flags combine bitwise; for example, CPUThreshold | SQLThreshold is 0x05. None is 0, so
    /// HasFlag(None) is true for any value.
    /// </summary>
    [Flags]
    public enum StackTraceTypes
    {
        None = 0x00,
        CPUThreshold = 0x01,
        ExtThreshold = 0x02,
        SQLThreshold = 0x04,
        RTThreshold = 0x08,
        HandledException = 0x10
    }
}
