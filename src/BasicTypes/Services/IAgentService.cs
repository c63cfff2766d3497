/*
 * Service that registers prepare listeners, then prepares and sends data from a parameter object.
 */
using DotNetAgent.BasicTypes.Listeners;
using System;

namespace DotNetAgent.BasicTypes.Services
{
    public interface IAgentService : IService
    {
        void AddPrepareListener(IPrepareListener prepareListener);
        void PrepareAndSend(Object param);
    }
}
