/*
 * Every log call does nothing and every Is...Enabled check reports false, so callers that test a
 * level before formatting a message skip that work.
 */
using System;
using WelreRel.DotNetAgent.BasicTypes.Logging;

namespace WelreRel.DotNetAgent.Logging
{
    /// <summary>
    /// A log that writes nothing; it stands in whenever no log file could be set up.
    /// </summary>
    public class DummyLog : IAgentLog
    {
        /// <summary>
        /// LogEnabled and IsLogThreadAlive only keep what is set; nothing in this class reads them.
        /// </summary>
        public bool LogEnabled { set; get; }
        public bool IsLogThreadAlive { set; get; }
        public bool IsDebugEnabled { get { return false; } }
        public bool IsInfoEnabled { get { return false; } }
        public bool IsWarnEnabled { get { return false; } }
        public bool IsErrorEnabled { get { return false; } }
        public bool IsFatalEnabled { get { return false; } }
        /// <summary>
        /// Shutdown has no file or thread to release, so calling it any number of times is
        /// harmless.
        /// </summary>
        public void Shutdown() { }

        public void CriticalError(string message) { }
        public void CriticalErrorFormat(string message, params Object[] args) { }
        public void Error(string message) { }
        public void ErrorFormat(string message, params Object[] args) { }
        public void Warn(string message) { }
        public void WarnFormat(string message, params Object[] args) { }
        public void Info(string message) { }
        public void InfoFormat(string message, params Object[] args) { }
        public void Debug(string message) { }
        public void DebugFormat(string message, params Object[] args) { }
    }
}
