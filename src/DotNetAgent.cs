/*
 * Builds, initializes and runs the process-wide monitoring agent. Instance creates it through
 * AgentSingleton, which sets up logging, makes sure a config file exists and calls Initialize; a
 * NullReferenceException or a failed creation gives callers the shared DummyAgent instead.
 * Initialize resolves the application name, returns early when the config disables the agent or
 * the telemetry profile check rejects the process, and otherwise queues a connection on the thread
 * pool. StartAgent acts only after that connection succeeds: it builds the manager and services,
 * starts the registered services and a background sending thread. StopAgent, on a started agent,
 * disables it and stops and clears the same services list.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.ApiImpl;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Services;
using DotNetAgent.Config;
using DotNetAgent.Sequences;
using DotNetAgent.Services;
using DotNetAgent.Trackers;
using DotNetAgent.Util;
using System.Collections.Generic;

namespace DotNetAgent
{
    public class DotNetAgent : IAgent
    {

        /// <summary>
        /// Created only in StartAgent after a successful connection, so AgentManager returns null
        /// until then.
        /// </summary>
        private IAgentManager dotNetAgentManager = null;
        /// <summary>
        /// Filled by AddService; StartAgent starts the entries in insertion order, and StopAgent
        /// stops and then empties the list, so a restart runs no services unless they are added
        /// again.
        /// </summary>
        private readonly List<IService> services = new List<IService>();
        /// <summary>
        /// Guards StartAgent and StopAgent. It becomes true only after the sending thread has
        /// started, so a StartAgent call that finds no connection, or throws part way, can be made
        /// again.
        /// </summary>
        private bool agentStarted = false;
        /// <summary>
        /// These stay -1 and Guid.Empty when Initialize returns early because the config disables
        /// the agent; otherwise they come from the current process and from the thread running
        /// Initialize.
        /// </summary>
        private int processId = -1;
        private int threadId = -1;
        private Guid agentUniqueId = Guid.Empty;
        private Thread sendingThread = null;

        /// <summary>
        /// Private, so an agent is only made through AgentSingleton.CreateInstance.
        /// </summary>
        private DotNetAgent()
        {
        }

        /// <summary>
        /// Static fields initialize in textual order, so dummyAgent already exists when the
        /// AgentSingleton constructor below passes it to its base class.
        /// </summary>
        private static readonly IAgent dummyAgent = new DummyAgent();

        private static readonly AgentSingleton singleton = new AgentSingleton();

        public static IAgent Instance
        {
            get
            {
                // If reading the singleton throws NullReferenceException, callers get the dummy
                // agent, whose methods do nothing, instead of the exception.
                try
                {
                    return singleton.Instance;
                }
                catch (NullReferenceException)
                {
                    return dummyAgent;
                }
            }
        }

        public int ProcessId
        {
            get
            {
                return processId;
            }
        }

        public int ThreadId
        {
            get
            {
                return threadId;
            }
        }

        public Guid AgentUniqueId
        {
            get
            {
                return agentUniqueId;
            }
        }

        public string ApplicationName
        {
            get;
            private set;
        }

        public ApplicationType ApplicationType
        {
            get;
            private set;
        }

        public string ApplicationPath
        {
            get;
            private set;
        }

        public bool IsAgentEnabled
        {
            get;
            private set;
        }

        public string InstanceId
        {
            get;
            private set;
        }

        public IAgentManager AgentManager
        {
            get
            {
                return dotNetAgentManager;
            }
        }

        public IAgentService AgentService
        {
            get;
            private set;
        }

        public ISequenceTrackService SeqeunceTrackService
        {
            get;
            private set;
        }

        public IMetricDataService TrackMetricDataService
        {
            get;
            private set;
        }

        public IThreadProfilingService ThreadProfilingService
        {
            get;
            private set;
        }

        public IAgentCommunicationService CommunicationService
        {
            get;
            private set;
        }

        public IConfigurationManager ConfigManager
        {
            get;
            private set;
        }

        private string GetCloudApplicationName()
        {
            string appName = null;
            try
            {
                appName = Environment.GetEnvironmentVariable("application.name");
                if (string.IsNullOrEmpty(appName))
                {
                    appName = Environment.GetEnvironmentVariable("WEBSITE_SITE_NAME");
                }
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", ex.ToString());
            }
            return appName;
        }

        /// <summary>
        /// Returns null when reading the configured name throws; the exception is logged and
        /// Initialize then falls back to the app domain name.
        /// </summary>
        private string GetApplicationName()
        {
            string appName = null;
            try
            {
                appName = ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().ApplicationName;
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", ex.ToString());
            }
            return appName;
        }

        /// <summary>
        /// Must run before StartAgent, which relies on ConfigManager and the CommunicationService
        /// created here. Exceptions are logged and not rethrown, so callers never see a failure
        /// from this method.
        /// </summary>
        public void Initialize(Guid agentUniqueId, IConfigurationManager configManager)
        {
            try
            {
                ConfigManager = configManager;
                // The logger is configured first so that every later step, including both early
                // exits, logs with the application's settings.
                AgentLoggerBootStrapper.ConfigureLogger(AgentLogger.Instance, AgentLoggerConfig.Instance, ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
                if(ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().StartUpDebugEnabled) AgentLogger.Instance.UpdateLogLevel(ConfigManager.GetCurrentConfig<IAPMApplicationConfig>(), new AgentDebugLogModel());
                var appName = GetApplicationName();
                // Example: an empty configured name in an app domain named MyApp gives
                // ApplicationName MyApp.
                ApplicationName = string.IsNullOrEmpty(appName) ? GeneralUtility.GetAppDomainName() : appName;
                ApplicationType = ApplicationType.DOTNET_CORE;
                AgentLogger.Instance.Log.DebugFormat("Agent version is {0}", BasicTypesConstants.AGENT_MINOR_VERSION_NUMBER);
                AgentLogger.Instance.Log.DebugFormat("Application name is {0}", ApplicationName);
                AgentLogger.Instance.Log.DebugFormat("ApplicationType is {0}", ApplicationType);
                // A disabled agent returns here, before the application folder, the communication
                // service or the ids are set.
                if (!ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().EnableAgent)
                {
                    AgentLogger.Instance.Log.Warn("Shutting down the agent, since the agent is disabled.");
                    StopAgent();
                    return;
                }

                // Each application gets its own folder under the agent path, named after
                // ApplicationName and created when it is missing.
                var appPath = Path.Combine(AgentUtility.GetDotNetAgentPath(), ApplicationName);
                if (!Directory.Exists(appPath))
                    Directory.CreateDirectory(appPath);

                // Created before Connect queues its Connect method and before StartAgent reads its
                // IsConnectionSucessful flag.
                CommunicationService = new AgentIPCService(this);
                processId = Process.GetCurrentProcess().Id;
                // Records the thread that runs Initialize, not any later agent thread.
                threadId = Thread.CurrentThread.ManagedThreadId;
                this.agentUniqueId = agentUniqueId;
                AgentLogger.Instance.Log.InfoFormat("Agent id: {0}", AgentUniqueId.ToString());
                // Checked after the ids are recorded, so an agent rejected here still reports its
                // real process and thread ids.
                if(!IsValidApplication())
				{
                    AgentLogger.Instance.Log.Warn("Shutting down the agent, since it is a telemetry app service.");
                    StopAgent();
                    return;
				}
                // The connection runs asynchronously, so Initialize returns before its result is
                // known.
                Connect();
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception while initializing agent: {0}", ex.Message);
                AgentLogger.Instance.Log.CriticalErrorFormat("st: {0}", ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Rejects the process only when DOTNET_CLI_TELEMETRY_PROFILE, lowercased, equals the value
        /// checked below; an unset or empty variable, any other value, or an error while reading it
        /// keeps the application valid.
        /// </summary>
        private bool IsValidApplication()
        {
            bool isValidApp = true;
            try
            {
                var profile = Environment.GetEnvironmentVariable("DOTNET_CLI_TELEMETRY_PROFILE");
                if (!string.IsNullOrEmpty(profile))
                {
                    if (profile.ToLower() == "azurekudu")
                    {
                        isValidApp = false;
                    }
                }
            }
            catch
            { }
            return isValidApp;
        }

        public void Connect()
        {
            // Passes this agent as the work item state, so CommunicationService.Connect receives
            // the agent on a thread-pool thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(CommunicationService.Connect), this);
        }

        /// <summary>
        /// Starts services in the order they were added; an exception from one ends the loop and
        /// reaches StartAgent's catch.
        /// </summary>
        private void StartService()
        {
            services.ForEach(service => service.Start(this));
        }

        private void ShutDownAgent(string applicationName)
        {
            try
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Application {0} is skipped. Add this application name in appfilter.conf to monitor.", applicationName);
                StopAgent();
                AgentLogger.Instance.Log.CriticalError("Shutting down the agent.");
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Duplicates are kept and are started and stopped once per entry; a service added after
        /// StartAgent has run is not started by it.
        /// </summary>
        public void AddService(IService service)
        {
            services.Add(service);
        }

        /// <summary>
        /// Does nothing when the agent is already started or the connection has not succeeded,
        /// leaving agentStarted false so a later call can try again.
        /// </summary>
        public void StartAgent()
        {
            try
            {
                if (!agentStarted)
                {
                    DateTime t1 = DateTime.Now;
                    if (CommunicationService.IsConnectionSucessful)
                    {
                        EnableAgent();
                        // The manager is built before the services because SequenceTrackService
                        // takes its SeqeunceTrackManager, and the manager's constructor reads the
                        // ConfigManager set in Initialize.
                        dotNetAgentManager = new DotNetAgentManager(this);
                        AgentService = new AgentService(this, 15000);
                        TrackMetricDataService = new TrackMetricDataService(this);
                        SeqeunceTrackService = new SequenceTrackService(this, dotNetAgentManager.SeqeunceTrackManager);
                        // Registered services start before the sending thread, which receives this
                        // agent as its start argument.
                        StartService();
                        sendingThread = new Thread(AgentService.PrepareAndSend);
                        // A background thread does not keep the process alive when the application
                        // exits.
                        sendingThread.IsBackground = true;
                        sendingThread.Name = "AgentSendingThread";
                        sendingThread.Start(this);

                        AgentLogger.Instance.Log.Info("Agent started..!");
                        // Set only after every step above has succeeded; an exception earlier
                        // leaves it false, possibly with some services already started.
                        agentStarted = true;
                        AddTraceListeners();
                        DateTime t2 = DateTime.Now;
                        AgentLogger.Instance.Log.DebugFormat("Time taken in start agent, {0}", (t2 - t1).TotalMilliseconds);
                    }
                }
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception while start the agent. Please contact support. {0}", ex.Message);
            }
        }

        /// <summary>
        /// Matches the listener type exactly, so at most one ApmInsightTraceListener is added
        /// however many times the agent starts, and a subclass of it does not count as present.
        /// </summary>
        private void AddTraceListeners()
        {
            AgentLogger.Instance.Log.InfoFormat("TraceListeners count: {0}", Trace.Listeners.Count);
            bool isExists = false;
            foreach (var traceListener in Trace.Listeners)
            {
                AgentLogger.Instance.Log.InfoFormat("TraceListener type: {0}", traceListener.GetType().ToString());
                if (traceListener.GetType() == typeof(ApmInsightTraceListener))
                {
                    isExists  = true;
                    break;
                }
            }
            if(!isExists)
            {
                Trace.Listeners.Add(new ApmInsightTraceListener());
                AgentLogger.Instance.Log.Info("ApmInsightTraceListener added..");
            }
        }

        /// <summary>
        /// Acts only on a started agent. It clears IsAgentEnabled before the services stop, then
        /// empties the list and shuts down the logger.
        /// </summary>
        public void StopAgent()
        {
            if (agentStarted)
            {
                DisableAgent();
                services.ForEach(service => service.Stop(this));
                services.Clear();
                AgentLogger.Instance.Log.Shutdown();
                agentStarted = false;
            }
        }

        public void EnableAgent()
        {
            IsAgentEnabled = true;
        }

        public void DisableAgent()
        {
            IsAgentEnabled = false;
        }

        public void CreateModule(object data)
        {
            try
            {
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception while creating module. {0}", ex.Message);
                AgentLogger.Instance.Log.ErrorFormat("st: {0}", ex.StackTrace.ToString());
            }
        }
        
        /// <summary>
        /// Stores the value as given, without any check for null or empty.
        /// </summary>
        public void UpdateInstanceId(string instanceId)
        {
            InstanceId = instanceId;
            AgentLogger.Instance.Log.InfoFormat("InstanceId updated.. {0}", InstanceId);
        }

        private sealed class AgentSingleton : Singleton<IAgent>
        {
            public AgentSingleton() : base(dummyAgent)
            {
            }
            /// <summary>
            /// The custom logger is set up before anything else so that the agent and the config
            /// manager can log. Initialize catches its own exceptions, so the real agent is
            /// returned even when its initialization failed; only failures in logger setup,
            /// construction or config manager creation give the dummy agent.
            /// </summary>
            protected override IAgent CreateInstance()
            {
                IAgent agent = null;
                try
                {
                    AgentLoggerBootStrapper.InitializeLogger(eLoggerFramework.eCustomLogger);
                    agent = new DotNetAgent();
                    var configManager = CreateConfigManager();
                    agent.Initialize(Guid.NewGuid(), configManager);
                    return agent;
                }
                catch (Exception ex)
                {
                    // Logging can itself throw here, so the inner catch still falls back to the
                    // dummy agent.
                    try
                    {
                        AgentLogger.Instance.Log.CriticalErrorFormat("Exception while creating agent. {0}", ex.Message);
                        AgentLogger.Instance.Log.CriticalErrorFormat("st:. {0}", ex.StackTrace.ToString());
                        agent = dummyAgent;
                    }
                    catch
                    {
                        agent = dummyAgent;
                    }
                }
                return agent;
            }

            /// <summary>
            /// Seeds a missing apmapplication.conf with the app domain name before the
            /// ConfigurationManager is created for that directory. Example: with no file and an app
            /// domain named MyApp, the file is written with the single line application.name=MyApp.
            /// An existing file is left alone, and errors are logged while a manager is still
            /// returned.
            /// </summary>
            private IConfigurationManager CreateConfigManager()
            {
                string configDirectory = AgentUtility.GetApplicationPath();
                try
                {
                    string configfilePath = Path.Combine(configDirectory, "apmapplication.conf");
                    if (!File.Exists(configfilePath))
                    {
                        string appName = GeneralUtility.GetAppDomainName();
                        if (!string.IsNullOrEmpty(appName))
                            UpdateApplicationName(configfilePath, appName);
                    }
                }
                catch (Exception ex)
                {
                    AgentLogger.Instance.Log.CriticalErrorFormat("ex: {0}", ex.ToString());
                }
                return new ConfigurationManager(configDirectory);
            }

            /// <summary>
            /// Replaces the whole file with one key=value line; it is only called when the file
            /// does not exist.
            /// </summary>
            private void UpdateApplicationName(string configFilePath, string applicationName)
            {
                try
                {
                    StringBuilder configContent = new StringBuilder(100);
                    configContent.AppendLine(string.Format("{0}={1}", "application.name", applicationName));
                    File.WriteAllText(configFilePath, configContent.ToString());
                }
                catch (Exception ex)
                {
                    AgentLogger.Instance.Log.CriticalErrorFormat("Ex: {0}", ex.ToString());
                }
            }
        }
    }
}
