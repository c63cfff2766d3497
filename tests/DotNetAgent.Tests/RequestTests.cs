/*
 * Drives HTTP requests through the shared agent fixture and checks the data posts it records, then
 * checks the metric classes directly. Each fixture test first counts the data records already
 * present, so WaitForRecord only matches posts made after its own requests. Metric and HasMetric
 * pick entries out of body[2] of a recorded post. Written turns one metric into the JSON it would
 * post, using AddJSONObject and the JSON formatter. Tests that change static state, such as the
 * local-collector flag and the URL skip filters, put the old values back in finally blocks so
 * later tests see them unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.Communication;
using DotNetAgent.Util;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.Metrics;
using DotNetAgent.Metrics.MetricData;
using DotNetAgent.Sequences;
using DotNetAgent.Trackers;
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
            // xUnit creates a new instance for each test, so these routes are handed to the shared
            // fixture on every construction.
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
            // body[2] is the list of metrics. Each entry is matched on namespace and name, and its
            // second element is returned. First throws if no entry matches.
            return data.GetProperty("body")[2].EnumerateArray().First(m =>
                m[0].GetProperty("ns").GetString() == ns && m[0].GetProperty("name").GetString() == name)[1];
        }

        public static bool HasMetric(JsonElement data, string ns)
        {
            // Matches on namespace alone, so any metric name under that namespace counts.
            return data.GetProperty("body")[2].EnumerateArray().Any(m => m[0].GetProperty("ns").GetString() == ns);
        }

        [Fact]
        public void RequestsBecomeTransactionsWithTheirStatusCodes()
        {
            // Records posted by earlier tests are older than this count and are not matched by the
            // wait below.
            int before = fixture.RecordsOf("data").Count;
            fixture.StartBehindLicenceCheck();
            for (int i = 0; i < 3; i++)
                Assert.Equal("200 Hello", fixture.Get("/hello"));
            // No route is registered for /missing, so the request ends in a 404.
            Assert.StartsWith("404", fixture.Get("/missing"));

            JsonElement data = fixture.WaitForRecord("data", before, body => body.Contains("transaction/http/hello"));
            // Index 3 of the values holds the request count: three calls to /hello give 3.
            Assert.Equal(3, Metric(data, "transaction/http/hello")[0][3].GetInt32());
            // The empty namespace is the application-wide total.
            JsonElement all = Metric(data, "");
            // 4 is the three /hello requests plus the one /missing request.
            Assert.Equal(4, all[0][3].GetInt32());
            Assert.Equal(1, all[1].GetProperty("httpcode").GetProperty("404").GetInt32());
            // The status-code map is kept on the total only, not on each transaction.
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
            // body[0] and body[1] are the start and end of the posted interval, so the start must
            // come first.
            Assert.True(data.GetProperty("body")[0].GetInt64() < data.GetProperty("body")[1].GetInt64());
            // Once the post is made, the refusal stops the agent's service thread. The test polls
            // for up to 30000 ms.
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
            // Only the merged /orders request counts toward the total; dropped and skipped
            // requests add nothing.
            Assert.Equal(1, Metric(data, "")[0][3].GetInt32());
        }

        [Fact]
        public void HttpsPostToALocalCollectorWithAnUntrustedCertificateFails()
        {
            using RSA key = RSA.Create(2048);
            using X509Certificate2 certificate = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            // Port 0 lets Kestrel pick a free port, and collector.Urls then reports the real one
            // after start.
            builder.WebHost.UseUrls("https://127.0.0.1:0").ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
            using WebApplication collector = builder.Build();
            collector.Run(context => context.Response.WriteAsync("{\"result\":true}"));
            collector.StartAsync().GetAwaiter().GetResult();
            // The agent's licence key marks a local collector (the cached value, set for the test).
            FieldInfo local = typeof(AgentUtility).GetField("isLocalCollector", BindingFlags.NonPublic | BindingFlags.Static);
            // The cached value is saved so the finally block can restore it for later tests.
            object before = local.GetValue(null);
            local.SetValue(null, true);
            try
            {
                // The client does not trust the self-signed certificate, so SendData throws
                // NoConnectionException.
                Assert.Throws<NoConnectionException>(() => HttpSendData.SendData(collector.Urls.First() + "/arh/data", "[]", true, null));
            }
            finally
            {
                local.SetValue(null, before);
                collector.StopAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void ReinitialisedSkipFiltersReplaceTheOldOnes()
        {
            try
            {
                // After ReInitialize, only *.js is skipped, so /site.css is no longer filtered.
                UrlFilter.ReInitialize("*.js");
                Assert.True(UrlFilter.SkipUrl("/app.js"));
                Assert.False(UrlFilter.SkipUrl("/site.css"));
            }
            finally
            {
                // Restores the *.css filter, which DropMergeAndSkipRules depends on to leave out
                // /site.css.
                UrlFilter.ReInitialize("*.css");
            }
        }

        /// <summary>
        /// What a transaction metric writes into a data post: [[values], {stores}, [[params]]].
        /// </summary>
        public static JsonElement Written(IMetricData metricData)
        {
            List<object> json = new List<object>();
            metricData.AddJSONObject(json);
            // AddJSONObject appends one entry to the list, so element 0 is this metric.
            return JsonDocument.Parse(JSONAdaptor.JSONFormatter.Instance.ToJSON(json)).RootElement[0];
        }

        private static AppParamData Param(string type, string key, params double[] values)
        {
            AppParamData param = new AppParamData(type, key);
            foreach (double value in values)
                param.AddValue(value);
            return param;
        }

        [Fact]
        public void MergedTransactionMetricsAddTheGivenPerformanceDataAndAppParameters()
        {
            CompositeMetricData merged = new CompositeMetricData(new ApdexMetricData(500));
            CompositeMetricData given = new CompositeMetricData(new ApdexMetricData(500));
            merged.RecordPerformanceData(PerformanceTypeEnum.cputime, 3);
            given.RecordPerformanceData(PerformanceTypeEnum.cputime, 5);
            given.RecordAppParameter(Param("avg", "load", 2, 4));
            given.RecordAppParameter(Param("sum", "orders", 2));
            given.RecordAppParameter(Param("count", "orders", 3));
            // merged has no app parameters of its own, so its written parameters come only from
            // given.
            merged.UpdateMetricData(given);

            // given keeps its own 5 after the merge, while merged ends with 3 + 5 = 8.
            Assert.Equal(5, Written(given)[1].GetProperty("cputime").GetInt64());
            JsonElement written = Written(merged);
            Assert.Equal(8, written[1].GetProperty("cputime").GetInt64());
            // orders is 5, the 2 of the sum parameter plus the 3 of the count one. In load, 6 is 2
            // + 4, followed by 2 and 4 and a count of 2 values.
            Assert.Equal("[[{\"load\":[6,2,4,2,0]},{\"orders\":5}]]", written[2].GetRawText());
        }

        [Fact]
        public void ResetClearsErrorsEndpointsAndAppParametersOfTheInterval()
        {
            ComponentMetricData component = new ComponentMetricData("WEBREQUEST", true);
            component.RecordResponseTime(20, "peer", "10.0.0.1", 80, 1);
            BackgroundMetricData background = new BackgroundMetricData();
            background.RecordError();
            CompositeMetricData transaction = new CompositeMetricData(new ApdexMetricData(500));
            transaction.RecordAppParameter(Param("avg", "load", 2));
            // Each reset comes after data was recorded, so the assertions show that the earlier
            // interval's data is gone.
            component.ResetData();
            background.ResetData();
            transaction.ResetData();
            transaction.RecordData(300);
            transaction.RecordAppParameter(Param("avg", "load", 4));

            Assert.Equal(0, component.ErrCount);
            Assert.Empty(component.ExternalServerDataMap);
            Assert.Equal(0, background.ErrorCount);
            // With no performance data, the parameters sit at index 1. Only the value 4 recorded
            // after the reset remains; the earlier 2 is gone.
            Assert.Equal("[[{\"load\":[4,4,4,1,0]}]]", Written(transaction)[1].GetRawText());
        }

        [Fact]
        public void ThreadsRecordingAtOnceShareOneStoredMetricPerName()
        {
            IAPMApplicationConfig config = fixture.Agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>();
            // Each of the 50 rounds uses a fresh manager, so every round races on an empty store.
            MetricsManager[] managers = Enumerable.Range(0, 50).Select(r => new MetricsManager()).ToArray();
            IMetric[,,] got = new IMetric[50, 4, 150];
            // All four threads wait at the barrier before each round, so they ask for the same
            // names at the same moment.
            Barrier start = new Barrier(4);
            Thread[] threads = Enumerable.Range(0, 4).Select(t => new Thread(() =>
            {
                for (int r = 0; r < 50; r++)
                {
                    start.SignalAndWait();
                    for (int i = 0; i < 150; i++)
                        got[r, t, i] = managers[r].GetMetric("db/" + i, "time", new ResponseTimeMetricData(), config);
                }
            })).ToArray();
            foreach (Thread thread in threads)
                thread.Start();
            foreach (Thread thread in threads)
                thread.Join();

            for (int r = 0; r < 50; r++)
            {
                // Four threads requesting the same 150 names must still leave exactly 150 stored
                // metrics.
                Assert.Equal(150, managers[r].MetricsCount);
                IList<IMetric> stored = managers[r].Metrics;
                for (int i = 0; i < 150; i++)
                    for (int t = 0; t < 4; t++)
                        Assert.Same(stored.First(m => m.MetricName.NameSpace == "db/" + i), got[r, t, i]);
            }
        }
    }
}
