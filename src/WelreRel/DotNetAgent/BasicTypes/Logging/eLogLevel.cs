/*
 * Names the agent's log levels; each one takes its number from the matching LogConstants level.
 */
using WelreRel.DotNetAgent.Logging;

namespace WelreRel.DotNetAgent.BasicTypes.Logging
{
    public enum eLogLevel
    {
        CRITICAL = LogConstants.CRITICAL_ERROR_LEVEL,
        ERROR = LogConstants.ERROR_LEVEL,
        WARNING = LogConstants.WARN_LEVEL,
        INFO = LogConstants.INFO_LEVEL,
        DEBUG = LogConstants.DEBUG_LEVEL,
        FINE = LogConstants.FINE_LEVEL
    }
}
