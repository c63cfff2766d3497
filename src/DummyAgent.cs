/*
 * Implements IAgent as a null object that DotNetAgent.Instance and AgentSingleton hand out when
 * the real agent cannot be read or created. Every method does nothing. The properties return fixed
 * values: int.MinValue ids, Guid.Empty, false for IsAgentEnabled, null for the manager, the
 * configuration and every service, Dummy as the name, and empty strings for the instance id and
 * path. ApplicationType, never assigned, keeps its enum default.
 */
using System;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Services;

namespace DotNetAgent
{
    /// <summary>
    /// Can be used in case of any error in agent initialization.
    /// We can have the dummy implementations for all the methods, it helps to avoid unwanted error in customer application.
    /// </summary>
    public class DummyAgent : IAgent, IDummyAgent
    {
        /// <summary>
        /// int.MinValue cannot be a real process or managed thread id, so callers can tell the
        /// dummy apart from a real agent.
        /// </summary>
        public int ProcessId
        {
            get
            {
                return int.MinValue;
            }
        }

        public int ThreadId
        {
            get
            {
                return int.MinValue;
            }
        }

        public Guid AgentUniqueId
        {
            get
            {
                return Guid.Empty;
            }
        }

        public bool IsAgentEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Callers must check the manager, the configuration and the services for null before use,
        /// since the dummy returns null for all of them.
        /// </summary>
        public IAgentManager AgentManager
        {
            get
            {
                return null;
            }
        }

        public IConfigurationManager ConfigManager
        {
            get
            {
                return null;
            }
        }

        public IAgentService AgentService
        {
            get
            {
                return null;
            }
        }

        public ISequenceTrackService SeqeunceTrackService
        {
            get
            {
                return null;
            }
        }

        public IMetricDataService TrackMetricDataService
        {
            get
            {
                return null;
            }
        }

        public IAgentCommunicationService CommunicationService
        {
            get
            {
                return null;
            }
        }

        public string ApplicationName
        {
            get
            {
                return "Dummy";
            }
        }

        public ApplicationType ApplicationType
        {
            get; private set;
        }

        public void Initialize(Guid agentUniqueId, IConfigurationManager ConfigManager)
        {
        }

        public void AddService(IService service)
        {
        }

        public void StartAgent()
        {
        }

        public void StopAgent()
        {
        }

        public void DisableAgent()
        {
        }

        public void EnableAgent()
        {
        }

        public void Connect()
        {
        }

        /// <summary>
        /// The join point hooks accept any data and ignore it, so instrumented code keeps running
        /// with the dummy.
        /// </summary>
        public void OnBeginJoinPoint(object data)
        {
        }

        public void OnEndJoinPoint(object data)
        {
        }

        public void CreateModule(object data)
        {
        }

        public string InstanceId
        {
            get
            {
                return string.Empty;
            }
        }

        public void UpdateInstanceId(string instanceId)
        {
        }

        public string ApplicationPath
        {
            get
            {
                return string.Empty;
            }
        }

        public IThreadProfilingService ThreadProfilingService
        {
            get
            {
                return null;
            }
        }
    }
}
