/*
 * File-backed logger whose Log switches between an AgentLog writing through a
 * BasicFileLogEventHandler and a DummyLog fallback. ConfigureLogger must run first: it records the
 * default directory and application name that CreateDefaultPath later builds the file name from,
 * and when logging is enabled it creates the file handler and the level-filtered AgentLog.
 * UpdateLogLevel then applies configuration changes, first toggling logging through SetLogStatus
 * and then changing the level only when its name differs.
 */
using System;
using System.Linq;
using System.Text;
using WelreRel.DotNetAgent.BasicTypes.Logging;
using WelreRel.DotNetAgent.Logging.Log.LogEventHandler;

namespace WelreRel.DotNetAgent.Logging
{
    public class CustomAgentLogger : IAgentLogger, IUpdateLogger
    {
        /// <summary>
        /// Starts as LoggerConfig.LogDefaultPath and is replaced by the config's LogDir once that
        /// directory exists, so later log files go to the newer directory.
        /// </summary>
        private string logDirectory;
        private string appDomain;
        private DummyLog dummyLog = new DummyLog();

        public CustomAgentLogger()
        {
            // Until ConfigureLogger runs, Log is a parameterless AgentLog from the bootstrapper,
            // not the DummyLog.
            Log = AgentLoggerBootStrapper.CustomAgentLoggerBootStrapper.CreateAgentLog();
        }

        public IAgentLog Log { get; private set; }
        public bool IsLogEnabled { get; private set; }
        /// <summary>
        /// Null while logging is disabled or when the file handler could not be created.
        /// </summary>
        BasicFileLogEventHandler eventHandler = null;

        /// <summary>
        /// loggerConfig is read before config, so its directory and application name are recorded
        /// even when logging stays disabled. With EnableLogs false, or when the handler cannot be
        /// built, Log keeps its previous value while IsLogEnabled still mirrors the config. Any
        /// exception, including one from a null argument, resets Log to the DummyLog.
        /// </summary>
        public void ConfigureLogger(ILoggerConfig loggerConfig, IAgentLogConfig config)
        {
            try
            {
                logDirectory = loggerConfig.LogDefaultPath;
                appDomain = loggerConfig.ApplicationName;
                IsLogEnabled = config.EnableLogs;
                if (config.EnableLogs)
                {
                    eventHandler = GetEventHandler(config);
                    if (eventHandler != null)
                    {
                        int logLevel = GetLogLevel(config);
                        Log = new AgentLog(logLevel, eventHandler);
                        Log.IsLogThreadAlive = true;
                    }
                }
            }
            catch
            {
                Log = dummyLog;
            }
            finally
            {
                if (Log == null)
                {
                    Log = dummyLog;
                }
            }
        }

        /// <summary>
        /// Acts only when Log is an AgentLog, so a DummyLog ignores level changes. "OFF" disables
        /// output but still passes OFF_LEVEL on, while any other name, such as "DEBUG", re-enables
        /// output and sets that level.
        /// </summary>
        public void UpdateLogLevel(string logLevel)
        {
            if (Log is AgentLog)
            {
                int logLevelCode = GetLogLevel(logLevel);
                if (logLevelCode == LogConstants.OFF_LEVEL)
                {
                    (Log as AgentLog).LogEnabled = false;
                }
                else
                {
                    (Log as AgentLog).LogEnabled = true;

                }
                (Log as AgentLog).UpdateLogLevel(logLevelCode);
            }
        }

        /// <summary>
        /// Does nothing unless both configs are given. SetLogStatus runs first so that enabling
        /// builds the AgentLog before the level change is applied to it. Going from "INFO" to
        /// "DEBUG" applies DEBUG and logs the change; a failure restores INFO and logs the
        /// exception.
        /// </summary>
        public void UpdateLogLevel(IAgentLogConfig prevConfig, IAgentLogConfig currentConfig)
        {
            if (prevConfig != null && currentConfig != null)
            {

                SetLogStatus(currentConfig);
                if (prevConfig.LogLevel != currentConfig.LogLevel)
                {
                    try
                    {
                        UpdateLogLevel(currentConfig.LogLevel);
                        Log.InfoFormat("Log level modified from {0} to {1}...", prevConfig.LogLevel, currentConfig.LogLevel);
                    }
                    catch (Exception e)
                    {
                        UpdateLogLevel(prevConfig.LogLevel);
                        Log.ErrorFormat("Exception while changing log level. Message - {0}.", e.Message);
                        Log.ErrorFormat("st: {0}", e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when EnableLogs differs from the current flag. Enabling reuses an existing
        /// handler, or else builds a new handler and a fresh AgentLog, falling back to the
        /// DummyLog. Disabling shuts down both and drops the handler, so the next enable creates a
        /// new file path carrying that day's date.
        /// </summary>
        private void SetLogStatus(IAgentLogConfig config)
        {
            if (config == null)
                return;
            if (IsLogEnabled == config.EnableLogs)
            {
                // No need to set..
            }
            else
            {
                IsLogEnabled = config.EnableLogs;
                if (config.EnableLogs)
                {
                    if (eventHandler != null)
                    {
                        eventHandler.Start();
                    }
                    else
                    {
                        eventHandler = GetEventHandler(config);
                        if (eventHandler != null)
                        {
                            int logLevel = GetLogLevel(config);
                            Log = new AgentLog(logLevel, eventHandler);
                            
                        }
                        else
                        {
                            Log = dummyLog;
                        }
                    }
                    Log.IsLogThreadAlive = true;
                }
                else
                {
                    Log.Shutdown();
                    if (eventHandler != null)
                        eventHandler.Shutdown();
                    eventHandler = null;
                }
            }
        }

        /// <summary>
        /// Returns null for a null config or when building the path or the handler throws, so
        /// callers read null as having no file log.
        /// </summary>
        private BasicFileLogEventHandler GetEventHandler(IAgentLogConfig config)
        {
            BasicFileLogEventHandler eventhandler = null;
            if (config == null)
                return eventhandler;
            try
            {
                string path = CreateDefaultPath(config);
                eventhandler = new BasicFileLogEventHandler(path, LogConstants.MAX_FILE_SIZE, LogConstants.MAX_FILE_COUNT);
            }
            catch
            {
                eventhandler = null;
            }
            return eventhandler;
        }

        /// <summary>
        /// Names must match exactly in upper case; null, empty or unrecognised names such as
        /// "debug" all map to INFO. "OFF" maps to LogConstants.OFF_LEVEL, not to an eLogLevel
        /// member.
        /// </summary>
        private int GetLogLevel(string logLevelConfig)
        {
            int logLevel = (int)WelreRel.DotNetAgent.BasicTypes.Logging.eLogLevel.INFO;
            if (string.IsNullOrEmpty(logLevelConfig))
                logLevelConfig = "INFO";

            switch (logLevelConfig)
            {
                case "CRITICAL":
                    logLevel = (int)WelreRel.DotNetAgent.BasicTypes.Logging.eLogLevel.CRITICAL;
                    break;
                case "ERROR":
                    logLevel = (int)WelreRel.DotNetAgent.BasicTypes.Logging.eLogLevel.ERROR;
                    break;
                case "WARNING":
                    logLevel = (int)WelreRel.DotNetAgent.BasicTypes.Logging.eLogLevel.WARNING;
                    break;
                case "INFO":
                    logLevel = (int)WelreRel.DotNetAgent.BasicTypes.Logging.eLogLevel.INFO;
                    break;
                case "DEBUG":
                    logLevel = (int)WelreRel.DotNetAgent.BasicTypes.Logging.eLogLevel.DEBUG;
                    break;
                case "FINE":
                    logLevel = (int)WelreRel.DotNetAgent.BasicTypes.Logging.eLogLevel.FINE;
                    break;
                case "OFF":
                    logLevel = LogConstants.OFF_LEVEL;
                    break;
                default:
                    logLevel = (int)WelreRel.DotNetAgent.BasicTypes.Logging.eLogLevel.INFO;
                    break;
            }
            return logLevel;
        }

        private int GetLogLevel(IAgentLogConfig logConfig)
        {
            return GetLogLevel(logConfig.LogLevel);
        }

        /// <summary>
        /// Creates the configured LogDir and adopts it as logDirectory, or else ensures the default
        /// directory exists. On any failure the default folder is created in the catch, and an
        /// exception thrown there reaches GetEventHandler. With directory Logs, application Web,
        /// process MyApp and id 1234, the result is
        /// Logs/DotNetAgentManaged.Web.MyApp.1234-dd-MM-yyyy.log, using the platform separator and
        /// the current day-first date.
        /// </summary>
        private string CreateDefaultPath(IAgentLogConfig config)
        {
            System.Text.StringBuilder path = new StringBuilder();
            try
            {
                if (!string.IsNullOrEmpty(config.LogDir))
                {
                    if (!System.IO.Directory.Exists(config.LogDir))
                    {
                        System.IO.Directory.CreateDirectory(config.LogDir);
                    }
                    this.logDirectory = config.LogDir;
                }
                else
                {
                    LoggingUtility.CreateFolder(logDirectory);
                }
            }
            catch
            {
                LoggingUtility.CreateFolder(logDirectory);
            }
            path.Append(logDirectory);
            
            string extension = ".log";
            
            string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            string processId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();

            // The replacement is stored in the field, so Default also appears in later file names.
            if (string.IsNullOrEmpty(appDomain))
                appDomain = "Default";

            string formatedDateTime = System.DateTime.Now.ToString("dd-MM-yyyy");
            path.Append(System.IO.Path.DirectorySeparatorChar).Append("DotNetAgentManaged").Append(".").Append(appDomain).Append(".").
                            Append(processName).Append(".").Append(processId).Append("-").Append(formatedDateTime).
                            Append(extension);
            return path.ToString();
        }

    }
}
