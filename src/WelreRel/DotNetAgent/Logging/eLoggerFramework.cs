/*
 * Logging framework choice; eInvalid is zero and so the default value.
 */
namespace WelreRel.DotNetAgent.Logging
{
    public enum eLoggerFramework
    {
        eInvalid,
        eCustomLogger,
        eLog4net,
        eNLog
    }
}
