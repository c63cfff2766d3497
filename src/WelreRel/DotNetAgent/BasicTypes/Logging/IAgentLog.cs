/*
 * Logging contract with level checks, settable enabled and log-thread-alive flags, and shutdown.
 * It has a plain method and a format method for each of five levels, from critical error to debug.
 */
using System;

namespace WelreRel.DotNetAgent.BasicTypes.Logging
{
    public interface IAgentLog
    {
        bool LogEnabled { set; get; }
        bool IsLogThreadAlive { set; get; }
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        void Shutdown();

        void CriticalError(string message);
        /// <summary>
        /// Format variants take params arguments, so callers pass values without building an array.
        /// </summary>
        void CriticalErrorFormat(string message, params Object[] args);
        void Error(string message);
        void ErrorFormat(string message, params Object[] args);
        void Warn(string message);
        void WarnFormat(string message, params Object[] args);
        void Info(string message);
        void InfoFormat(string message, params Object[] args);
        void Debug(string message);
        void DebugFormat(string message, params Object[] args);
    }
}
