using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using DotNetAgent.BasicTypes;
using DotNetAgent.Sequences;
using Xunit;

namespace AgentTests
{
    /// <summary>
    /// Jobs 2 and 3: requests through the middleware become transactions, and the sending loop
    /// posts them to the collector, whose refusal then stops the agent.
    /// </summary>
    [Collection("agent")]
    public class RequestTests
    {
        private readonly AgentFixture fixture;

        public RequestTests(AgentFixture fixture)
        {
            this.fixture = fixture;
            fixture.Handle("/hello", context => context.Response.WriteAsync("Hello"));
            fixture.Handle("/health/live", context => context.Response.WriteAsync("ok"));
            fixture.Handle("/orders/17", context => context.Response.WriteAsync("order"));
            fixture.Handle("/site.css", context => context.Response.WriteAsync("body{}"));
        }

        /// <summary>
        /// The values and extras of one metric in a data post: [{ns, name}, [values, extras]].
        /// </summary>
        public static JsonElement Metric(JsonElement data, string ns, string name = "apdex")
        {
            return data.GetProperty("body")[2].EnumerateArray().First(m =>
                m[0].GetProperty("ns").GetString() == ns && m[0].GetProperty("name").GetString() == name)[1];
        }

        public static bool HasMetric(JsonElement data, string ns)
        {
            return data.GetProperty("body")[2].EnumerateArray().Any(m => m[0].GetProperty("ns").GetString() == ns);
        }

        [Fact]
        public void RequestsBecomeTransactionsWithTheirStatusCodes()
        {
            int before = fixture.RecordsOf("data").Count;
            fixture.StartBehindLicenceCheck();
            for (int i = 0; i < 3; i++)
                Assert.Equal("200 Hello", fixture.Get("/hello"));
            Assert.StartsWith("404", fixture.Get("/missing"));

            JsonElement data = fixture.WaitForRecord("data", before, body => body.Contains("transaction/http/hello"));
            Assert.Equal(3, Metric(data, "transaction/http/hello")[0][3].GetInt32());
            JsonElement all = Metric(data, "");
            Assert.Equal(4, all[0][3].GetInt32());
            Assert.Equal(1, all[1].GetProperty("httpcode").GetProperty("404").GetInt32());
            Assert.False(Metric(data, "transaction/http/hello")[1].TryGetProperty("httpcode", out _));
        }

        [Fact]
        public void SendingLoopPostsTheIntervalAndTheRefusalStopsTheAgent()
        {
            int before = fixture.RecordsOf("data").Count;
            fixture.StartBehindLicenceCheck();
            fixture.Get("/hello");

            JsonElement data = fixture.WaitForRecord("data", before, body => body.Contains("transaction/http/hello"));
            Assert.Equal("test-instance", data.GetProperty("query").GetProperty("instance_id").GetString());
            Assert.Equal(AgentFixture.LicenseKey, data.GetProperty("query").GetProperty("license.key").GetString());
            Assert.True(data.GetProperty("body")[0].GetInt64() < data.GetProperty("body")[1].GetInt64());
            AgentFixture.WaitUntil(() => !((IThreadAliveReporter)fixture.Agent.AgentService).IsAlive, 30000);
            Assert.False(fixture.Agent.IsAgentEnabled);
        }

        [Fact]
        public void DropMergeAndSkipRulesNameOrLeaveOutTransactions()
        {
            int before = fixture.RecordsOf("data").Count;
            fixture.StartBehindLicenceCheck();
            fixture.Get("/health/live");
            fixture.Get("/orders/17");
            fixture.Get("/site.css");

            JsonElement data = fixture.WaitForRecord("data", before, body => body.Contains("transaction/http/orders"));
            Assert.True(HasMetric(data, "transaction/http/orders/*"));
            Assert.False(HasMetric(data, "transaction/http/orders/17"));
            Assert.DoesNotContain("health", data.GetRawText());
            Assert.DoesNotContain("site", data.GetRawText());
            Assert.Equal(1, Metric(data, "")[0][3].GetInt32());
        }

        [Fact]
        public void ReinitialisedSkipFiltersReplaceTheOldOnes()
        {
            try
            {
                UrlFilter.ReInitialize("*.js");
                Assert.True(UrlFilter.SkipUrl("/app.js"));
                Assert.False(UrlFilter.SkipUrl("/site.css"));
            }
            finally
            {
                UrlFilter.ReInitialize("*.css");
            }
        }
    }
}
