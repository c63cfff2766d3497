/*
 * Default log path and application name used to configure the logger.
 */
namespace WelreRel.DotNetAgent.BasicTypes.Logging
{
    public interface ILoggerConfig
    {
        string LogDefaultPath { get; }
        string ApplicationName { get; }
    }
}
