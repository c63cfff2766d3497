/*
 * A monitoring service with config, communication and an alive flag, plus initialise, start, stop
 * and record calls.
 */
using DotNetAgent.BasicTypes.Services;

namespace DotNetAgent.BasicTypes
{
    public interface IMonitoringService : IThreadAliveReporter
    {
        IMonitoringServiceConfig Config { get; }
        IMonitoringCommunicationService Communication { get; }

        bool Initialize();
        bool Start();
        void Stop();
        bool Record();
    }
}
