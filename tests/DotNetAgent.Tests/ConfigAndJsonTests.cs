using System;
using System.Collections;
using System.IO;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.Communication;
using DotNetAgent.Communication.Response;
using DotNetAgent.Config;
using Xunit;

namespace AgentTests
{
    /// <summary>
    /// The config job (PropertyFileReader under ConfigurationManager), the reply decoding
    /// (SimpleJSON under the response managers) and the JSON info file, each through its callers. Nothing here connects:
    /// no DotNetAgent.Instance, no HttpSendData.SendData; the reply string is decoded the way
    /// HttpSendData.SendData does it and handed to the response manager as Send does.
    /// </summary>
    [Collection("agent")]
    public class ConfigAndJsonTests : IDisposable
    {
        private readonly AgentFixture fixture;
        private readonly string root = Path.Combine(Path.GetTempPath(), "cfgjson-" + Guid.NewGuid().ToString("N"));
        private readonly string appDir;

        // The agent folder (apminsight.conf, instance info) is the fixture's temporary home.
        public ConfigAndJsonTests(AgentFixture fixture)
        {
            this.fixture = fixture;
            appDir = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private ConfigurationManager ManagerOver(params string[] lines)
        {
            // ConfigurationManager.Initialize joins this one with Path.Combine (no backslash), so
            // the file it opens is <folder>/apmapplication.conf.
            File.WriteAllLines(Path.Combine(appDir, "apmapplication.conf"), lines);
            return new ConfigurationManager(appDir);
        }

        private const string Reply = "{\"result\":true,\"data\":{\"response-code\":910,\"custom_config_info\":{\"apdex.threshold\":0.7}}}";

        [Fact]
        public void AppConfigIsReadFromTheFolderAndABadValueFallsBackToItsDefault()
        {
            var config = ManagerOver("# comment", "apdex.threshold=0.8", "transaction.trace.threshold = 4",
                "agent.polling.interval=2", "tidy.url.pattern=true", "transaction.tracestore.size=abc")
                .GetCurrentConfig<IAPMApplicationConfig>();

            Assert.Equal(800f, config.ApdexT, 3);              // raw values are exposed x1000
            Assert.Equal(4000f, config.STT, 3);
            Assert.Equal(2000f, config.TrackMetricInterval, 3);
            Assert.True(config.TidyUrlPattern);                 // default false
            Assert.Equal(30, config.TransactionStoreBucketSize); // "abc" -> default 30
        }

        [Fact]
        public void PreviousConfigsAreTrueCopiesAndAModifiedUpdaterFileIsReloaded()
        {
            string home = Path.Combine(root, "home");
            Directory.CreateDirectory(Path.Combine(home, "DotNetAgent"));
            ConfigurationManager manager = fixture.ManagerUnderHome(home, appDir);
            bool refreshed = false;
            manager.ConfigRefreshed += (s, e) => refreshed = true;

            // The copy into the previous config keeps the raw interval (1), not the scaled one.
            manager.UpdateMultiplier(new Hashtable { { "bgtransaction.tracking.request.interval", 3 } });
            manager.UpdateConfigFromServer(new Hashtable());
            Assert.Equal(3, manager.GetCurrentConfig<IBackgroundTransactionConfig>().TrackingRequestInterval);
            Assert.Equal(1, manager.GetPrevConfig<IBackgroundTransactionConfig>().TrackingRequestInterval);

            // update.conf in the agent folder, written after the manager was built.
            string update = Path.Combine(home, "DotNetAgent", "update.conf");
            File.WriteAllText(update, "autoupgrade.enabled=true");
            File.SetLastWriteTimeUtc(update, DateTime.UtcNow.AddMinutes(1));
            manager.RefreshConfiguration();
            Assert.True(refreshed);
        }

        [Fact]
        public void CollectorReplyIsDecodedAndItsCodeAndPushedConfigAreActedOn()
        {
            var manager = ManagerOver("apdex.threshold=0.5");
            var protocol = new AgentInstanceCommunicationProtocol(manager, "app", true);
            Assert.IsType<HttpResponseManager>(protocol.ResponseManager);
            ConfigUpdateEventArgs pushed = null;
            protocol.ResponseManager.ConfigUpdated += (s, e) => pushed = e;

            // A connect reply: ConnectionResponse acts on "data" only when "result" is true.
            IResponseCode code = protocol.ResponseManager.ConnectionResponse(JSONAdaptor.JSONFormatter.Instance.ToObject(Reply));

            Assert.Equal(910, code.Code);
            Assert.Equal(ResponseCodeType.UnManageAgent, code.CodeType);
            Assert.False(protocol.AgentInstanceInfo.IsInstanceManaged);
            Assert.Equal(0.7, Convert.ToDouble(pushed.CustomConfigTable["apdex.threshold"]), 6);
            // The protocol's own handler applies the pushed map and writes it back to the file.
            Assert.Equal(700f, manager.GetCurrentConfig<IAPMApplicationConfig>().ApdexT, 3);
            Assert.Contains("apdex.threshold=0.7", File.ReadAllText(manager.GetConfigFile<IAPMApplicationConfig>()));
        }

        [Fact]
        public void MalformedReplyIsHandledWithoutAnExceptionOrAnyChange()
        {
            var manager = ManagerOver("apdex.threshold=0.5");
            var protocol = new AgentInstanceCommunicationProtocol(manager, "app", true);

            // A reply to a data post, as the sending loop hands it over.
            IResponseCode code = protocol.ResponseManager.SendResponse(
                JSONAdaptor.JSONFormatter.Instance.ToObject("<html>502 Bad Gateway</html>"));

            Assert.Equal(ResponseCodeType.NotConnected, code.CodeType);
            Assert.True(protocol.AgentInstanceInfo.IsInstanceManaged);
            Assert.Equal(500f, manager.GetCurrentConfig<IAPMApplicationConfig>().ApdexT, 3);
        }

        [Fact]
        public void ConnectReplyWithoutDataOrWithCollectorInfoIsRead()
        {
            var protocol = new AgentInstanceCommunicationProtocol(ManagerOver("apdex.threshold=0.5"), "app", true);

            IResponseCode code = protocol.ResponseManager.ConnectionResponse(JSONAdaptor.JSONFormatter.Instance.ToObject("{\"result\":true}"));
            protocol.ResponseManager.ConnectionResponse(JSONAdaptor.JSONFormatter.Instance.ToObject(
                "{\"result\":true,\"data\":{\"collector-info\":{\"host\":\"127.0.0.2\",\"port\":8443}}}"));

            Assert.Equal(ResponseCodeType.Normal, code.CodeType);
            Assert.Equal("127.0.0.2", ((IHttpCommunicationProtocol)protocol).CollectorInfo.ApmHost);
            Assert.Equal(8443, ((IHttpCommunicationProtocol)protocol).CollectorInfo.ApmPort);
        }

        [Fact]
        public void ServiceRepliesLeaveTheSharedCodesAloneAndAnUnknownCodeReadsAsNormal()
        {
            var ipc = new IPCResponseManager(null);

            Assert.False(ipc.SendResponse("{\"result\":false,\"response-code\":920}").Result);
            Assert.True(ipc.GetResponseCode(ResponseCodeType.ConfigUpdated).Result);
            Assert.Equal(ResponseCodeType.Normal, ipc.SendResponse("{\"result\":true,\"response-code\":123}").CodeType);
            Assert.Equal(ResponseCodeType.Normal, new MonitoringResponseManager(null).SendResponse(new Hashtable { { "response-code", 123 } }).CodeType);
        }

        [Fact]
        public void InstanceIdsAreSavedToTheJsonFileAndReadBack()
        {
            string path = Path.Combine(root, "agent.info");
            var saved = new AgentInfoReader(path);
            saved.SetInstanceId("app", "id-1");
            var read = new AgentInfoReader(path);

            Assert.True(saved.SaveAgentInfo());
            Assert.True(read.Initialize());
            Assert.Equal("id-1", read.GetInstanceId("app"));
        }
    }
}
