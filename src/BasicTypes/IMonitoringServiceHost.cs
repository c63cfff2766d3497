/*
 * Hosts a service that starts with arguments and can be stopped. It raises Starting, Started,
 * Stopping and Stopped events. Exceptions arrive as System.IO ErrorEventArgs, alongside status
 * events.
 */
using System;
using System.IO;
using DotNetAgent.BasicTypes.Extension;

namespace DotNetAgent.BasicTypes
{
    public interface IMonitoringServiceHost
    {
        void StartService(string[] args);
        void StopService();

        event EventHandler<EventArgs> Starting;
        event EventHandler<EventArgs> Started;
        event EventHandler<EventArgs> Stopping;
        event EventHandler<EventArgs> Stopped;
        event EventHandler<ErrorEventArgs> ExceptionEvent;
        event EventHandler<StatusEventArgs> StatusEvent;
    }
}
