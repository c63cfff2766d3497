/*
 * These tests feed collector replies and config files to the agent and check that settings are
 * applied, written back to apmapplication.conf and followed by the logger. Each test instance
 * works under its own temporary root, which Dispose deletes. Manage and shutdown replies are
 * checked against the agent's enabled state and instance info. Log rotation and logger set-up are
 * exercised directly. The constructor registers the HTTP handlers the tests request through the
 * shared fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using DotNetAgent;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.Communication;
using DotNetAgent.Config;
using DotNetAgent.Config.Rules;
using DotNetAgent.Util;
using WelreRel.DotNetAgent.Logging;
using WelreRel.DotNetAgent.Logging.Log.LogEventHandler;
using Xunit;

namespace AgentTests
{
    /// <summary>
    /// Jobs 10 and 12: config pushed in a collector reply is applied, used and kept in
    /// apmapplication.conf, and the log follows its level; the manage and shutdown codes; the
    /// start-up log level rule; the protocol setting of apminsight.conf.
    /// </summary>
    [Collection("agent")]
    public class PushedConfigTests : IDisposable
    {
        private readonly AgentFixture fixture;
        /// <summary>
        /// A fresh GUID per instance keeps parallel or repeated runs from sharing files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "pushed-" + Guid.NewGuid().ToString("N"));
        private readonly string appDir;

        public PushedConfigTests(AgentFixture fixture)
        {
            this.fixture = fixture;
            appDir = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;
            fixture.Handle("/pushed/slow", async context => { await Task.Delay(150); await context.Response.WriteAsync("slow"); });
            fixture.Handle("/manage/off", context => context.Response.WriteAsync("off"));
            fixture.Handle("/manage/on", context => context.Response.WriteAsync("on"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The part is escaped, so it is counted as literal text; for example, dots match only
        /// dots.
        /// </summary>
        private static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        [Fact]
        public void PushedConfigIsAppliedUsedKeptInTheFileAndSetsTheLogLevel()
        {
            fixture.StartBehindLicenceCheck();
            IConfigurationManager manager = fixture.Agent.ConfigManager;
            // Path of the application config file, read after each reply to check what was kept.
            string path = manager.GetConfigFile<IAPMApplicationConfig>();
            int data = fixture.RecordsOf("data").Count, traces = fixture.RecordsOf("trace").Count;
            // Lines of this kind logged before the push; the count must be unchanged at the end
            // because the request ran while the level was WARNING.
            int codes = Count(fixture.LogText(), "Http response code");
            try
            {
                // Seconds in the reply become milliseconds in the config: apdex 0.03 gives 30 ms
                // and trace threshold 0.1 gives 100 ms. Keys from agent_specific_info are applied
                // as well as custom_config_info.
                fixture.Reply("{\"result\":true,\"data\":{\"response-code\":920,\"custom_config_info\":{\"apdex.threshold\":0.03," +
                    "\"apminsight.log.level\":\"WARNING\",\"last.modified.time\":1700000000000},\"agent_specific_info\":{\"transaction.trace.threshold\":0.1,\"trace.collection.threshold.min\":0}}}");

                // The previous config keeps the values from before the push: 500 ms, 200 ms and
                // DEBUG.
                IAPMApplicationConfig current = manager.GetCurrentConfig<IAPMApplicationConfig>(), prev = manager.GetPrevConfig<IAPMApplicationConfig>();
                Assert.Equal(30f, current.ApdexT, 3);
                Assert.Equal(100f, current.STT, 3);
                Assert.Equal("WARNING", current.LogLevel);
                Assert.Equal(500f, prev.ApdexT, 3);
                Assert.Equal(200f, prev.STT, 3);
                Assert.Equal("DEBUG", prev.LogLevel);
                // The file keeps the pushed keys and also the lines already there, such as the
                // application name and skip pattern.
                string[] file = File.ReadAllLines(path);
                Assert.Contains("apdex.threshold=0.03", file);
                Assert.Contains("transaction.trace.threshold=0.1", file);
                Assert.Contains("apminsight.log.level=WARNING", file);
                Assert.Contains("application.name=AgentTests", file);
                Assert.Contains("transaction.skip.listening=*.css", file);
                Assert.True(AgentLogger.Instance.Log.IsWarnEnabled);
                Assert.False(AgentLogger.Instance.Log.IsInfoEnabled);

                // 150 ms, one tracker: satisfied and untraced under the old 500 / 200 ms / min 1,
                // frustrated and traced now; the trace is kept at the request's end.
                Assert.Equal("200 slow", fixture.Get("/pushed/slow"));
                // The sequence-trace count rising above zero shows the request's trace was kept
                // under the new thresholds.
                AgentFixture.WaitUntil(() => fixture.Agent.AgentManager.SeqeunceTrackManager.STCount > 0, 10000);
            }
            finally
            {
                // The fixture's values, back through the same path while the agent runs (a stopped
                // agent no longer writes the file).
                fixture.Reply("{\"result\":true,\"data\":{\"response-code\":920,\"custom_config_info\":{\"apdex.threshold\":0.5," +
                    "\"transaction.trace.threshold\":0.2,\"apminsight.log.level\":\"DEBUG\",\"trace.collection.threshold.min\":1}}}");
            }
            // The restoring reply has also been written to the file.
            Assert.Contains("apdex.threshold=0.5", File.ReadAllLines(path));
            // Written once the level is back at debug; the request's info line before it was not.
            AgentFixture.WaitUntil(() => fixture.LogText().Contains("Log level modified from WARNING to DEBUG"), 10000);
            Assert.Equal(codes, Count(fixture.LogText(), "Http response code"));

            JsonElement posted = fixture.WaitForRecord("data", data, body => body.Contains("transaction/http/pushed/slow"));
            JsonElement apdex = RequestTests.Metric(posted, "transaction/http/pushed/slow")[0];
            Assert.Equal(1, apdex[3].GetInt32());
            Assert.Equal(1, apdex[7].GetInt32());
            // The pushed trace threshold made the slow request traced, and that trace is posted.
            fixture.WaitForRecord("trace", traces, body => body.Contains("pushed/slow"));
        }

        [Fact]
        public void ManageCodesDisableAndEnableTheAgentAndShutdownStopsIt()
        {
            fixture.StartBehindLicenceCheck();
            // This code disables the agent and stops its service thread, unlike the manage codes
            // below, which leave it running.
            Assert.Equal(ResponseCodeType.AgentShutdown, fixture.Reply("{\"result\":true,\"data\":{\"response-code\":999999}}").CodeType);
            Assert.False(fixture.Agent.IsAgentEnabled);
            Assert.False(((IThreadAliveReporter)fixture.Agent.AgentService).IsAlive);

            fixture.StartBehindLicenceCheck();
            // Instance info is taken once and checked after each reply, so the same object must
            // change state.
            IAgentInstanceInfo instance = ((IHttpCommunicationProtocol)fixture.Agent.CommunicationService.CommProtocol).AgentInstanceInfo;
            int before = fixture.RecordsOf("data").Count;
            // After 910 the agent is disabled and the instance unmanaged. The /manage/off request
            // made in this state must not appear in any data post.
            fixture.Reply("{\"result\":true,\"data\":{\"response-code\":910}}");
            Assert.False(fixture.Agent.IsAgentEnabled);
            Assert.False(instance.IsInstanceManaged);
            fixture.Get("/manage/off");
            // 911 re-enables the agent and marks the instance managed, so /manage/on is recorded.
            fixture.Reply("{\"result\":true,\"data\":{\"response-code\":911}}");
            Assert.True(fixture.Agent.IsAgentEnabled);
            Assert.True(instance.IsInstanceManaged);
            fixture.Get("/manage/on");

            JsonElement data = fixture.WaitForRecord("data", before, body => body.Contains("transaction/http/manage/on"));
            Assert.DoesNotContain("manage/off", data.GetRawText());
        }

        [Fact]
        public void StartupDebugLogGivesWayToTheConfiguredLevelAfterTheFirstCycle()
        {
            string logs = Path.Combine(root, "logs");
            // The log goes to a folder under this test's root so its text can be read back.
            File.WriteAllLines(Path.Combine(appDir, "apmapplication.conf"), new[] { "apminsight.log.level=WARNING", "apminsight.log.dir=" + logs });
            IAPMApplicationConfig config = new ConfigurationManager(appDir).GetCurrentConfig<IAPMApplicationConfig>();
            try
            {
                // As Initialize: the log in apminsight.log.dir, at debug while startup.debug.enabled (default on).
                AgentLoggerBootStrapper.ConfigureLogger(AgentLogger.Instance, AgentLoggerConfig.Instance, config);
                Assert.True(config.StartUpDebugEnabled);
                AgentLogger.Instance.UpdateLogLevel(config, new AgentDebugLogModel());
                LogLevelUpdateRule rule = new LogLevelUpdateRule(config, true);
                rule.ExecuteRule();
                Assert.True(AgentLogger.Instance.Log.IsDebugEnabled);

                // As the sending loop at the end of its first cycle.
                rule.Context["IsDataReceived"] = true;
                rule.ExecuteRule();
                Assert.False(AgentLogger.Instance.Log.IsInfoEnabled);
                Assert.True(AgentLogger.Instance.Log.IsWarnEnabled);
                AgentFixture.WaitUntil(() => Directory.GetFiles(logs).Any(f =>
                {
                    // The logger still holds the file open, so it is read with
                    // FileShare.ReadWrite.
                    using (StreamReader reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        return reader.ReadToEnd().Contains("Updating loglevel from DEBUG to WARNING");
                }), 10000);
            }
            finally
            {
                // Sends logging back to the fixture's own log after it was moved to this test's
                // folder.
                fixture.ReopenLog();
            }
        }

        [Fact]
        public void FallbackLoggerIsConfiguredAndUpdatedWithoutForwardingToItself()
        {
            // Reflection reaches the private static cached logger; its value is saved and restored
            // in the finally block.
            FieldInfo cached = typeof(AgentLogger).GetField("agentLogger", BindingFlags.NonPublic | BindingFlags.Static);
            object logger = cached.GetValue(null);
            IAPMApplicationConfig config = fixture.Agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>();
            try
            {
                // A framework other than the custom logger, chosen before the first Instance.
                cached.SetValue(null, null);
                AgentLoggerBootStrapper.InitializeLogger(eLoggerFramework.eNLog);
                AgentLoggerBootStrapper.ConfigureLogger(AgentLogger.Instance, AgentLoggerConfig.Instance, config);
                AgentLogger.Instance.UpdateLogLevel(config, config);
                Assert.IsType<AgentLogger>(AgentLogger.Instance);
                Assert.True(AgentLogger.Instance.IsLogEnabled);
            }
            finally
            {
                // Both the framework choice and the cached instance are restored for later tests.
                AgentLoggerBootStrapper.InitializeLogger(eLoggerFramework.eCustomLogger);
                cached.SetValue(null, logger);
            }
        }

        [Fact]
        public void AFullLogFileGivesWayToTheOldestOnceTheFileCountIsReached()
        {
            string dir = Directory.CreateDirectory(Path.Combine(root, "rotate")).FullName;
            // With these arguments one line fills a file and at most three files remain, as the
            // asserts check.
            BasicFileLogEventHandler handler = new BasicFileLogEventHandler(Path.Combine(dir, "agent.log"), 1, 3);
            Func<string> text = () => string.Join("\n", Directory.GetFiles(dir).Select(f =>
            {
                using (StreamReader reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }));
            // A file is full after one line; each message is written well after the one before.
            for (int i = 1; i <= 5; i++)
            {
                handler.Log("test", 3, "INFO", "message " + i, 1);
                // Each message must be readable before the next is sent, and the sleep spaces the
                // writes, so each goes to its own file in order.
                AgentFixture.WaitUntil(() => text().Contains("message " + i), 10000);
                Thread.Sleep(50);
            }
            handler.Shutdown();

            Assert.Equal(3, Directory.GetFiles(dir).Length);
            // Five messages go one per file and three files are kept, so the files holding
            // messages 1 and 2 are gone and 3 to 5 remain.
            Assert.Equal(new[] { false, false, true, true, true }, Enumerable.Range(1, 5).Select(i => text().Contains("message " + i)));
        }

        [Fact]
        public void ProtocolSettingGivesTheSchemeAndAFolderThatFailsToLoadIsLogged()
        {
            fixture.ReopenLog();
            string home = Path.Combine(root, "home");
            // The home folder mirrors the layout ManagerUnderHome reads:
            // DotNetAgent/apminsight.conf.
            Directory.CreateDirectory(Path.Combine(home, "DotNetAgent"));
            File.WriteAllLines(Path.Combine(appDir, "apmapplication.conf"), new[] { "application.name=ProtocolTest" });
            foreach (bool https in new[] { true, false })
            {
                File.WriteAllLines(Path.Combine(home, "DotNetAgent", "apminsight.conf"), new[] { "license.key=" + AgentFixture.LicenseKey,
                    "apm.host=127.0.0.1:" + fixture.CollectorPort, "apm.protocol.https=" + (https ? "true" : "false") });
                int connects = fixture.RecordsOf("connect").Count;
                // A new protocol over a manager rooted at this home and app folder makes one
                // connect attempt.
                ICommunicationStatus status = new AgentInstanceCommunicationProtocol(fixture.ManagerUnderHome(home, appDir), "protocol", true).Connect(null);

                // Over https the stand-in (plain http) cannot answer and records nothing.
                Assert.Equal(https ? ResponseCodeType.NotConnected : ResponseCodeType.LicenseExpired, status.Status.CodeType);
                Assert.Equal(connects + (https ? 0 : 1), fixture.RecordsOf("connect").Count);
            }
            // The https pass must have logged its connect URL.
            AgentFixture.WaitUntil(() => fixture.LogText().Contains("Connecting to https://127.0.0.1:" + fixture.CollectorPort + "/arh/connect"), 10000);

            // A config folder that cannot be read is logged, not thrown.
            new ConfigurationManager(Path.Combine(root, "missing"));
            // Building a manager on a folder that does not exist must not throw; the failure
            // appears only in the log.
            AgentFixture.WaitUntil(() => fixture.LogText().Contains("Exception adding to ConfigurationManager for folder"), 10000);
        }
    }
}
