/*
 * Routes agent log messages by numeric severity to lists of handlers, one list per level, gated by
 * a configured maximum level and two enable flags. Instance lazily builds a shared logger that
 * writes to a time-named file and has a maximum level of 6, and it fills the level description
 * table. Each level method, such as Error or Debug, checks the matching Is...Enabled property and
 * then calls Log, which passes the message to each handler registered for that level. Nothing is
 * written until IsLogThreadAlive is set to true, because LogEnabled needs both flags; Shutdown
 * stops every handler and clears that flag.
 */
using WelreRel.DotNetAgent.BasicTypes.Logging;
using WelreRel.DotNetAgent.Logging.Log.LogEventHandler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security;
using System.Threading;

namespace WelreRel.DotNetAgent.Logging
{
    public class AgentLog : IAgentLog
    {
        /// <summary>
        /// Created by SetDefaults on the first read of Instance.
        /// </summary>
        private static AgentLog instance = null;
        /// <summary>
        /// Highest level number that is accepted, so a message at level L passes only when L &lt;=
        /// levels; OFF_LEVEL (-1) also clears the enable flag.
        /// </summary>
        protected int levels = 0;
        protected LoggerEventHandler defaultHandler = null;

        /// <summary>
        /// Handler lists keyed by level number. Init fills keys 0 through DEBUG_LEVEL with the
        /// default handler; other keys appear only through AddLogEventHandler.
        /// </summary>
        protected Dictionary<int, List<LoggerEventHandler>> loggerEventHandlers = null;

        /// <summary>
        /// Text for each level, indexed by level number. It is static and set only by SetDefaults,
        /// so a logger built through another constructor sends an empty description until Instance
        /// has been read.
        /// </summary>
        protected static String[] logLevelDesc = null;

        private bool isLogEnabled = false;
        /// <summary>
        /// Set only through IsLogThreadAlive. It starts false, so LogEnabled stays false until a
        /// caller sets it to true.
        /// </summary>
        private bool isLogThreadAlive = false;

        public AgentLog() { }

        public AgentLog(int levels, LoggerEventHandler defaultHandler)
        {
            Init(levels, defaultHandler);
        }

        public AgentLog(int levels, string filename)
        {
            // The file handler gets the shared size and count limits from LogConstants, which
            // control when and how far it rotates.
            Init(levels, new BasicFileLogEventHandler(filename, LogConstants.MAX_FILE_SIZE, LogConstants.MAX_FILE_COUNT));
        }

        public AgentLog(int levels)
        {
            // Passes a null default handler, so each list built by Init holds a single null entry.
            Init(levels, null);
        }

        public static AgentLog singleton()
        {
            return Instance;
        }

        public static AgentLog Instance
        {
            get
            {
                if (instance == null)
                {
                    SetDefaults();
                }

                return instance;
            }
        }
        public bool LogEnabled
        {
            get
            {
                // Both the enable flag and the thread flag must be true before any level check can
                // pass.
                return (isLogThreadAlive && isLogEnabled);
            }
            set
            {
                this.isLogEnabled = value;
            }
        }

        public bool IsDebugEnabled
        {
            get
            {
                // A level is enabled when the maximum is at least its number. For example, a
                // maximum of 6 passes all five checks, a maximum of 2 passes only Warn, Error and
                // Fatal, and a maximum of -1 fails all of them because LogEnabled is false.
                return LogEnabled ? (levels < LogConstants.DEBUG_LEVEL ? false : true) : false;
            }
        }

        public bool IsInfoEnabled
        {
            get
            {
                return LogEnabled ? (levels < LogConstants.INFO_LEVEL ? false : true) : false;
            }
        }

        public bool IsWarnEnabled
        {
            get
            {
                return LogEnabled ? (levels < LogConstants.WARN_LEVEL ? false : true) : false;
            }
        }

        public bool IsErrorEnabled
        {
            get
            {
                return LogEnabled ? (levels < LogConstants.ERROR_LEVEL ? false : true) : false;
            }
        }

        public bool IsFatalEnabled
        {
            get
            {
                return LogEnabled ? (levels < LogConstants.CRITICAL_ERROR_LEVEL ? false : true) : false;
            }
        }

        private static void SetDefaults()
        {
            // The current local time text has '/', '\' and ':' turned into '-' so it forms a legal
            // file name. The name is relative, so the file is opened in the current directory.
            String fileToLog = System.DateTime.Now.ToString().Replace("/", "-").Replace("\\", "-").Replace(":", "-") + ".log";
            // A maximum of 6 is above every named level, so messages from CRITICAL through FINE
            // all pass the level comparison.
            instance = new AgentLog(6, fileToLog);

            // Indices match the level constants: index 0 is CRITICAL_ERROR_LEVEL and index 4 is
            // DEBUG_LEVEL.
            logLevelDesc = new String[6];

            logLevelDesc[0] = "V_CRITICAL";
            logLevelDesc[1] = "V_ERROR";
            logLevelDesc[2] = "V_WARN";
            logLevelDesc[3] = "V_INFO";
            logLevelDesc[4] = "V_DEBUG";
            logLevelDesc[5] = "V_ALL";
        }


        private void Init(int levels, LoggerEventHandler defaultHandler)
        {
            this.levels = levels;
            this.defaultHandler = defaultHandler;
            // Any level other than OFF_LEVEL turns the enable flag on.
            LogEnabled = ((levels == LogConstants.OFF_LEVEL) ? false : true);
            loggerEventHandlers = new Dictionary<int, List<LoggerEventHandler>>();

            // Only keys 0 through DEBUG_LEVEL get lists here. With the maximum of 6 from
            // SetDefaults, FINE_LEVEL (5) has no key, so Log drops those messages until a handler
            // is added for that level.
            for (int i = 0; i <= LogConstants.DEBUG_LEVEL; i++)
            {
                loggerEventHandlers[i] = new List<LoggerEventHandler>() { defaultHandler };
            }
        }

        /// <summary>
        /// Changes the accepted maximum and the enable flag but leaves the handler lists as they
        /// are, so a level raised above DEBUG_LEVEL gets no handlers from this call.
        /// </summary>
        public void UpdateLogLevel(int levels)
        {
            if (!(this.levels.Equals(levels)))
            {
                this.levels = levels;
                LogEnabled = (levels == LogConstants.OFF_LEVEL ? false : true);
            }
        }

        public LoggerEventHandler DefaultLoggerEventHandler
        {
            get
            {
                return defaultHandler;
            }
        }

        /// <summary>
        /// Adds the handler to every level from 0 up to the current maximum and ignores null. With
        /// a maximum of 6, this also creates the lists for keys 5 and 6.
        /// </summary>
        public void AddLogEventHandlerToAllLevels(LoggerEventHandler handler)
        {
            if (handler != null)
                for (int i = 0; i <= this.levels; i++)
                {
                    this.AddLogEventHandler(i, handler);
                }
        }

        public void AddLogEventHandler(int level, LoggerEventHandler handler)
        {

            // Levels above the current maximum are ignored without any error.
            if (level > levels)
            {
                return;
            }

            if (loggerEventHandlers.ContainsKey(level) && loggerEventHandlers[level] != null)
            {
                loggerEventHandlers[level].Add(handler);
            }
            else
            {
                // A missing key or a null list is replaced by a new list that holds only this
                // handler.
                loggerEventHandlers[level] = new List<LoggerEventHandler>() { handler };
            }
        }

        public void AddLogEventHandler(int level, String filename)
        {
            this.AddLogEventHandler(level, new BasicFileLogEventHandler(filename, LogConstants.MAX_FILE_SIZE, LogConstants.MAX_FILE_COUNT));
        }

        public void Log(int level, String tag, String message, int threadId)
        {
            // Any exception is swallowed. A handler that throws ends delivery of this message to
            // the rest of that level's list.
            try
            {
                if (!LogEnabled)
                {
                    return;
                }

                if (!loggerEventHandlers.ContainsKey(level))
                {
                    return;
                }

                // Levels below OFF_LEVEL or above the maximum are dropped. The key check above
                // keeps the indexer from throwing.
                if (level >= LogConstants.OFF_LEVEL && level <= levels && loggerEventHandlers[level] != null)
                {
                    foreach (LoggerEventHandler handler in loggerEventHandlers[level])
                    {
                        String logLevelText = ((logLevelDesc != null && level < logLevelDesc.Length) ? logLevelDesc[level] : String.Empty);
                        handler.Log(tag, level, logLevelText, message, threadId);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shuts down each handler in each list. A handler shared by several levels is called
        /// again, and those later calls return at once because its alive flag is already false.
        /// Clearing IsLogThreadAlive afterwards makes LogEnabled false.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                if (loggerEventHandlers != null)
                {
                    foreach (int i in loggerEventHandlers.Keys)
                    {
                        if (loggerEventHandlers[i] == null) continue;

                        foreach (LoggerEventHandler handler in loggerEventHandlers[i])
                        {
                            if (handler != null) handler.Shutdown();
                        }
                    }
                }
                IsLogThreadAlive = false;
            }
            catch
            {
                //Consering  Null-Pointers as Shutdown
            }
        }

        /// <summary>
        /// Each level method checks its enabled flag first, so formatting and the thread lookup are
        /// skipped when the level is off.
        /// </summary>
        public void CriticalError(string message)
        {
            if (IsFatalEnabled)
                this.Log(LogConstants.CRITICAL_ERROR_LEVEL, LogConstants.CRITICAL_ERROR, message, Thread.CurrentThread.ManagedThreadId);
        }

        public void CriticalErrorFormat(String message, params object[] args)
        {
            // String.Format runs before Log, outside Log's catch, so a format error throws to the
            // caller.
            if (IsFatalEnabled)
                this.Log(LogConstants.CRITICAL_ERROR_LEVEL, LogConstants.CRITICAL_ERROR, String.Format(message, args), Thread.CurrentThread.ManagedThreadId);
        }

        public void Error(string message)
        {
            if (IsErrorEnabled)
                this.Log(LogConstants.ERROR_LEVEL, LogConstants.ERROR, message, Thread.CurrentThread.ManagedThreadId);
        }

        public void ErrorFormat(String message, params object[] args)
        {
            if (IsErrorEnabled)
                this.Log(LogConstants.ERROR_LEVEL, LogConstants.ERROR, String.Format(message, args), Thread.CurrentThread.ManagedThreadId);
        }

        public void Warn(string message)
        {
            if (IsWarnEnabled)
                this.Log(LogConstants.WARN_LEVEL, LogConstants.WARN, message, Thread.CurrentThread.ManagedThreadId);
        }

        public void WarnFormat(String message, params object[] args)
        {
            if (IsWarnEnabled)
                this.Log(LogConstants.WARN_LEVEL, LogConstants.WARN, String.Format(message, args), Thread.CurrentThread.ManagedThreadId);
        }

        public void Info(string message)
        {
            // Info and Debug prefix the current thread's name, which is empty for an unnamed
            // thread. For example, Debug("x") on a thread named Worker sends "[TName: Worker]x".
            if (IsInfoEnabled)
                this.Log(LogConstants.INFO_LEVEL, LogConstants.INFO, "[TName: "+Thread.CurrentThread.Name + "]" + message, Thread.CurrentThread.ManagedThreadId);
        }

        public void InfoFormat(String message, params object[] args)
        {
            if (IsInfoEnabled)
                this.Log(LogConstants.INFO_LEVEL, LogConstants.INFO, "[TName: "+Thread.CurrentThread.Name + "]" + String.Format(message, args), Thread.CurrentThread.ManagedThreadId);
        }


        public void Debug(string message)
        {
            if (IsDebugEnabled)
                this.Log(LogConstants.DEBUG_LEVEL, LogConstants.DEBUG, "[TName: "+Thread.CurrentThread.Name + "]" + message, Thread.CurrentThread.ManagedThreadId);
        }

        public void DebugFormat(String message, params object[] args)
        {
            if (IsDebugEnabled)
                this.Log(LogConstants.DEBUG_LEVEL, LogConstants.DEBUG, "[TName: "+Thread.CurrentThread.Name + "]" + String.Format(message, args), Thread.CurrentThread.ManagedThreadId);
        }
        /// <summary>
        /// The caller must set this to true before anything is written; Shutdown sets it back to
        /// false.
        /// </summary>
        public bool IsLogThreadAlive
        {
            get
            {
                return isLogThreadAlive;
            }
            set
            {
                isLogThreadAlive = value;
            }
        }
    }
}
