/*
 * Contract for an update view. It exposes its configuration, starts a download, and raises events
 * for completion and for log messages.
 */
using System;
namespace AutoUpdate
{
    public interface IAutoUpdateView
    {
        void DownloadNew();

        AutoUpdateConfig Config { get; }

        event EventHandler UpdateCompleted;

        event EventHandler<LogEventArgs> LogEvent;
    }
}
