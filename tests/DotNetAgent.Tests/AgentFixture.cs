using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.Communication.Response;
using DotNetAgent.Config;
using DotNetAgent.Instrumenter.Factories.Web;
using DotNetAgent.Services;
using DotNetAgent.Util;
using WelreRel.DotNetAgent.Logging;
using Xunit;

namespace AgentTests
{
    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }

    /// <summary>
    /// One agent per process: the home, apminsight.conf and host.info in a temporary folder,
    /// apm.host at the collector stand-in, the application's config files beside the entry
    /// assembly, and one ASP.NET Core host on 127.0.0.1 with the agent's middleware inserted as
    /// the profiler does it. The agent is initialised once and refused by the stand-in.
    /// </summary>
    public class AgentFixture : IDisposable
    {
        public const string LicenseKey = "placeholder-licence-key";

        private readonly Process collector;
        private readonly WebApplication app;
        private readonly ConcurrentDictionary<string, RequestDelegate> handlers = new ConcurrentDictionary<string, RequestDelegate>();
        private readonly List<string> appFiles = new List<string>();

        public string Root { get; private set; }
        public string Home { get; private set; }
        public string Records { get; private set; }
        public int CollectorPort { get; private set; }
        public HttpClient Client { get; private set; }
        public IAgent Agent { get; private set; }

        public AgentFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "agenttests-" + Guid.NewGuid().ToString("N"));
            Home = Path.Combine(Root, "home");
            Records = Path.Combine(Root, "records");
            Directory.CreateDirectory(Path.Combine(Home, "DotNetAgent"));
            Directory.CreateDirectory(Records);
            CollectorPort = FreePort();
            collector = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Collector.dll"), CollectorPort.ToString(), Records },
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            collector.OutputDataReceived += (sender, line) => { };
            collector.BeginOutputReadLine();
            WaitUntil(() => PortOpen(CollectorPort), 20000);

            Environment.SetEnvironmentVariable("CORECLR_EVSAVO_HOME", Home);
            Environment.SetEnvironmentVariable("APMINSIGHT_CLOUD_METADATA_HOST", "127.0.0.1:1");
            File.WriteAllLines(Path.Combine(Home, "DotNetAgent", "apminsight.conf"), new[] {
                "license.key=" + LicenseKey, "apm.host=127.0.0.1:" + CollectorPort, "apm.protocol.https=false", "instrument.native.apps=true" });
            File.WriteAllLines(Path.Combine(Home, "DotNetAgent", "host.info"), new[] { "host.type=WINDOWS", "host.name=test-host" });

            WriteAppFile("apmapplication.conf", "application.name=AgentTests", "agent.polling.interval=1",
                "startup.debug.enabled=true", "apminsight.log.level=DEBUG", "tidy.url.pattern=true",
                "transaction.skip.listening=*.css", "transaction.tracking.request.interval=1", "transaction.trace.threshold=0.2", "apdex.threshold=0.5");
            WriteAppFile("transaction_merge_patterns.conf", "^/orders/[0-9]+$=/orders/*");
            WriteAppFile("transaction_drop_patterns.conf", "^health/");

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            app = builder.Build();
            AspNetCoreHostingTrackerFactory.InvokeTracker(null, null, app, "Configure", null);
            // The app's own exception handler, after the agent's middleware as in a real app.
            app.UseExceptionHandler(error => error.Run(context => context.Response.WriteAsync("error")));
            app.Run(context =>
            {
                RequestDelegate handler;
                if (handlers.TryGetValue(context.Request.Path.Value, out handler))
                    return handler(context);
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            });
            app.StartAsync().GetAwaiter().GetResult();
            Client = new HttpClient { BaseAddress = new Uri(app.Urls.First()) };

            Agent = DotNetAgent.DotNetAgent.Instance;
            // The connect waits two seconds, posts to the stand-in and handles its refusal.
            WaitUntil(() => Agent.CommunicationService.CommunicationStatus != null, 30000);
            Thread.Sleep(1000);
            RefusalCode = Agent.CommunicationService.CommunicationStatus.Status.CodeType;
            EnabledAfterRefusal = Agent.IsAgentEnabled;
            StartedAfterRefusal = Agent.AgentService != null;
            foreach (object handler in ConfigHandlers())
                configFiles[handler] = (string)handler.GetType().GetField("configFilePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler);
        }

        public ResponseCodeType RefusalCode { get; private set; }
        public bool EnabledAfterRefusal { get; private set; }
        public bool StartedAfterRefusal { get; private set; }

        private readonly Dictionary<object, string> configFiles = new Dictionary<object, string>();

        private IEnumerable<object> ConfigHandlers()
        {
            return ((Dictionary<Type, object>)typeof(ConfigurationManager).GetField("configHandlerList", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Agent.ConfigManager)).Values;
        }

        /// <summary>
        /// A stopped agent has closed its log; this configures it again as Initialize does.
        /// </summary>
        public void ReopenLog()
        {
            AgentLoggerBootStrapper.ConfigureLogger(AgentLogger.Instance, AgentLoggerConfig.Instance,
                Agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>());
        }

        /// <summary>
        /// Writes a file beside the entry assembly, where the agent reads the application's
        /// config, and removes it when the fixture ends.
        /// </summary>
        public void WriteAppFile(string name, params string[] lines)
        {
            string path = Path.Combine(AgentUtility.GetApplicationPath(), name);
            File.WriteAllLines(path, lines);
            appFiles.Add(path);
        }

        /// <summary>
        /// A config manager over the folder whose apminsight.conf comes from another home: that
        /// file is read from the agent home while the manager is built.
        /// </summary>
        public ConfigurationManager ManagerUnderHome(string home, string configDir)
        {
            Environment.SetEnvironmentVariable("CORECLR_EVSAVO_HOME", home);
            try
            {
                return new ConfigurationManager(configDir);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CORECLR_EVSAVO_HOME", Home);
            }
        }

        public void Handle(string path, RequestDelegate handler)
        {
            handlers[path] = handler;
        }

        /// <summary>
        /// Leaves the agent as an accepted connect would: the instance id saved and the
        /// connection flag set (the test's own step, by reflection); then starts it through the
        /// product's StartAgent.
        /// </summary>
        public void StartBehindLicenceCheck()
        {
            // A run of an earlier test ends at the stand-in's refusal of its next post.
            Thread sending = (Thread)typeof(DotNetAgent.DotNetAgent).GetField("sendingThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Agent);
            Assert.True(sending == null || sending.Join(60000));
            ReopenLog();
            // A stopped agent has also stopped listening to its config files (their paths cleared);
            // a process starting its agent has them.
            foreach (KeyValuePair<object, string> file in configFiles)
                file.Key.GetType().GetField("configFilePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(file.Key, file.Value);
            IAgentInstanceInfo instanceInfo = ((IHttpCommunicationProtocol)Agent.CommunicationService.CommProtocol).AgentInstanceInfo;
            instanceInfo.InstanceId = "test-instance";
            instanceInfo.IsInstanceManaged = true;
            instanceInfo.SaveAgentInfo();
            typeof(AgentIPCService).GetField("isConnectionSucessful", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(Agent.CommunicationService, true);
            Agent.StartAgent();
            Assert.True(Agent.IsAgentEnabled);
        }

        /// <summary>
        /// Hands a collector reply to the running agent as its Send does with what HttpSendData
        /// returns: decoded, read by the response manager, and the status acted on by the
        /// communication service (its private HandleResponse, by reflection: test only).
        /// </summary>
        public IResponseCode Reply(string json)
        {
            object reply = JSONAdaptor.JSONFormatter.Instance.ToObject(json);
            IResponseCode code = Agent.CommunicationService.CommProtocol.ResponseManager.SendResponse(reply);
            typeof(AgentIPCService).GetMethod("HandleResponse", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Agent.CommunicationService, new object[] { new CommunicationStatus(code, reply) });
            return code;
        }

        public string Get(string path)
        {
            HttpResponseMessage response = Client.GetAsync(path).GetAwaiter().GetResult();
            return ((int)response.StatusCode) + " " + response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The recorded calls of one operation, oldest first, each as {op, query, body}.
        /// </summary>
        public List<JsonElement> RecordsOf(string op)
        {
            return Directory.GetFiles(Records, "*-" + op + ".json").OrderBy(f => f)
                .Select(f => JsonDocument.Parse(File.ReadAllText(f)).RootElement).ToList();
        }

        /// <summary>
        /// Waits for the first call of the operation recorded after the given count whose body
        /// text satisfies the condition.
        /// </summary>
        public JsonElement WaitForRecord(string op, int after, Func<string, bool> condition, int timeoutMs = 60000)
        {
            JsonElement found = default(JsonElement);
            WaitUntil(() =>
            {
                foreach (JsonElement record in RecordsOf(op).Skip(after))
                {
                    if (condition(record.GetProperty("body").GetRawText()))
                    {
                        found = record;
                        return true;
                    }
                }
                return false;
            }, timeoutMs);
            return found;
        }

        public string LogText()
        {
            string logs = Path.Combine(Home, "DotNetAgent", "AgentLogs");
            return string.Join("\n", Directory.GetFiles(logs).Select(f =>
            {
                using (FileStream stream = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }));
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("condition not met in " + timeoutMs + " ms");
                Thread.Sleep(200);
            }
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool PortOpen(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Agent.StopAgent();
            app.StopAsync().GetAwaiter().GetResult();
            collector.Kill();
            collector.WaitForExit();
            foreach (string file in appFiles)
                File.Delete(file);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
