/*
 * Thread profiling service: regular or on-demand runs, the latter in whole seconds. It also
 * registers the current thread, sends methods and resets.
 */
using WelreRel.DotNetAgent.BasicTypes.Config;
using System;

namespace DotNetAgent.BasicTypes.Services
{
    public interface IThreadProfilingService : IService
    {
        void StartRegularProfiling(Object param);
        void StartOnDemandProfiling(Int32 profilingDurationInSec);
        void AddCurrentThread();
        void RemoveCurrentThread();
        void SendThreadMethods();
        void Reset();
    }
}
