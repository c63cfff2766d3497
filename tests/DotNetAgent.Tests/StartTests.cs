using System;
using System.IO;
using System.Text.Json;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.Communication;
using Xunit;

namespace AgentTests
{
    /// <summary>
    /// Job 1: the agent reads its config, connects to the collector stand-in, is refused its
    /// licence, logs it and stays disabled; without a licence key nothing is sent.
    /// </summary>
    [Collection("agent")]
    public class StartTests
    {
        private readonly AgentFixture fixture;

        public StartTests(AgentFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void AgentConnectsIsRefusedItsLicenceAndStops()
        {
            // The first connect record is the one made when the fixture started.
            JsonElement connect = fixture.RecordsOf("connect")[0];
            Assert.Equal(AgentFixture.LicenseKey, connect.GetProperty("query").GetProperty("license.key").GetString());
            JsonElement agentInfo = connect.GetProperty("body").GetProperty("agent_info");
            Assert.Equal("AgentTests", agentInfo.GetProperty("application.name").GetString());
            Assert.Equal("test-host", agentInfo.GetProperty("hostname").GetString());
            Assert.Equal("WINDOWS", agentInfo.GetProperty("host.type").GetString());
            Assert.True(connect.GetProperty("body").TryGetProperty("environment", out _));

            Assert.Equal(ResponseCodeType.LicenseExpired, fixture.RefusalCode);
            Assert.False(fixture.EnabledAfterRefusal);
            Assert.False(fixture.StartedAfterRefusal);
            string log = fixture.LogText();
            Assert.Contains("License expired", log);
            Assert.Contains("Agent shutdown.", log);
        }

        [Fact]
        public void WithoutLicenceKeyTheConnectSendsNothing()
        {
            string home = Path.Combine(fixture.Root, "nokey");
            Directory.CreateDirectory(Path.Combine(home, "DotNetAgent"));
            // The config gives only the collector's host and protocol, with no licence key.
            File.WriteAllLines(Path.Combine(home, "DotNetAgent", "apminsight.conf"), new[] {
                "apm.host=127.0.0.1:" + fixture.CollectorPort, "apm.protocol.https=false" });
            int recorded = Directory.GetFiles(fixture.Records).Length;
            fixture.ReopenLog();

            var status = new AgentInstanceCommunicationProtocol(fixture.ManagerUnderHome(home, home), "nokey", true).Connect(null);

            Assert.Equal(ResponseCodeType.NotConnected, status.Status.CodeType);
            Assert.Equal(recorded, Directory.GetFiles(fixture.Records).Length);
            Assert.Contains("License key is missing", fixture.LogText());
        }
    }
}
