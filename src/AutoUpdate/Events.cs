/*
 * Event-argument types for the updater and for logging. Each one carries a message string, the log
 * variant adds a severity, and the error variant keeps the exception whose Message became that
 * text.
 */
using System;

namespace AutoUpdate
{
    public class InfoEventArgs : EventArgs
    {
        public string EventMessage { get; private set; }

        public InfoEventArgs(string message = "")
        {
            EventMessage = message;
        }
    }

    public class LogEventArgs : InfoEventArgs
    {
        public EventLogType EventType { get; set; }

        public LogEventArgs(string message, EventLogType type) : base(message)
        {
            EventType = type;
        }
    }

    public class UpdateApplicationErrorEventArgs : InfoEventArgs
    {
        /// <summary>
        /// e must not be null, because its Message is read in the base constructor call before
        /// Error is set.
        /// </summary>
        public UpdateApplicationErrorEventArgs(Exception e):base(e.Message)
        {
            Error = e;
        }
        public Exception Error { get; private set; }
    }

    public class UpdateApplicationEventArgs : InfoEventArgs
    {
        public UpdateApplicationEventArgs(string message):base(message){}
    }
}
