/*
 * Sampler that runs for a duration at an interval, both in seconds. It tracks threads added as
 * Thread objects and removed by id, and can be stopped, reset or reconfigured.
 */
using DotNetAgent.BasicTypes.Config;
using System.Threading;

namespace DotNetAgent.BasicTypes.ThreadProfiling
{
    public interface IThreadProfilingSampler : IAgentCommunicator
    {
        bool IsRunning { get; }
        void Run(IConfigurationManager configManager, int durationInSec, int samplingIntervalInSec);

        void Stop();
        void Reset();

        void AddCurrentThread(Thread currentThread);

        void RemoveCurrentThread(int threadId);

        void ResetConfiguration(int durationInSec, int samplingIntervalInSec);
    }
}
