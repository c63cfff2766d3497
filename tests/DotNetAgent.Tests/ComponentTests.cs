/*
 * Drives the test server through the fixture. Handlers registered in the constructor call the
 * HttpClient and custom-method tracker factories around real sends and a sleep, always in the
 * order InvokeTracker, start the work, FinishTracker. The facts make requests, wait for the data
 * and trace records the agent posts, and search their JSON. Record counts taken before each run
 * mark where the new records begin. The last fact skips the server and merges two composite metric
 * data objects directly, then reads the components they write.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using DotNetAgent.Metrics.MetricData;
using DotNetAgent.Instrumenter.Factories.Custom;
using DotNetAgent.Instrumenter.Factories.Web.External;
using Xunit;

namespace AgentTests
{
    /// <summary>
    /// Jobs 5 and 7: an outgoing HttpClient call and a custom method, hooked as the profiler hooks
    /// them, become components of the request's transaction; a slow one is posted to trace.
    /// </summary>
    [Collection("agent")]
    public class ComponentTests
    {
        /// <summary>
        /// Shared by the facts of the "agent" collection; it gives the test server client, the
        /// agent and the records that agent has posted.
        /// </summary>
        private readonly AgentFixture fixture;
        /// <summary>
        /// Value of the X-EVSAVO-ID header as last received by /called. It is null until a call
        /// arrives, and an empty string when the header was not sent.
        /// </summary>
        private string seenId;

        public ComponentTests(AgentFixture fixture)
        {
            this.fixture = fixture;
            // The handler closes over this instance, so the header it stores is read back by the
            // fact that made the request.
            fixture.Handle("/called", context =>
            {
                seenId = context.Request.Headers["X-EVSAVO-ID"].ToString();
                return context.Response.WriteAsync("called");
            });
            // /outgoing and /fast share a handler; /fast passes no delay query, so its custom
            // method sleeps 0 ms and the request stays fast.
            fixture.Handle("/outgoing", Outgoing);
            fixture.Handle("/fast", Outgoing);
            // A send that fails: nothing listens on port 1.
            fixture.Handle("/unreachable", async context =>
            {
                HttpClient client = new HttpClient();
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:1/none");
                // The tracker is opened before SendAsync starts and finished with the returned
                // task; the failure surfaces only when that task is awaited.
                HttpClientTrackerFactory.InvokeTracker(client, request, "SendAsync", "WEBREQUEST");
                Task<HttpResponseMessage> send = client.SendAsync(request);
                HttpClientTrackerFactory.FinishTracker("SendAsync", send);
                // The send is expected to fault with HttpRequestException; the handler still
                // answers 200 so the fact can check the body.
                await Assert.ThrowsAsync<HttpRequestException>(() => send);
                // The agent finishes the call when the send ends; a request that ends first drops it.
                await Task.Delay(300);
                await context.Response.WriteAsync("unreachable");
            });
        }

        // Sends to /called through HttpClient, then runs a custom method of ?delay= ms.
        private async Task Outgoing(HttpContext context)
        {
            HttpClient client = new HttpClient();
            // The absolute URI points back at the same test server, so the outgoing call produces
            // a second transaction, /called.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, new Uri(fixture.Client.BaseAddress, "/called"));
            HttpClientTrackerFactory.InvokeTracker(client, request, "SendAsync", "WEBREQUEST");
            Task<HttpResponseMessage> send = client.SendAsync(request);
            HttpClientTrackerFactory.FinishTracker("SendAsync", send);
            // Awaiting the send before invoking the custom tracker makes the external call end
            // first, so the two components run one after the other.
            string body = await (await send).Content.ReadAsStringAsync();
            CustomMethodTrackerFactory.InvokeTracker(this, "SlowWork", "CUSTOM");
            // A missing delay reads as "0". For example, ?delay=300 sleeps 300 ms, which makes the
            // transaction slow enough to be posted to trace; a non-numeric value throws from
            // int.Parse.
            Thread.Sleep(int.Parse(context.Request.Query["delay"].FirstOrDefault() ?? "0"));
            CustomMethodTrackerFactory.FinishTracker("SlowWork");
            await context.Response.WriteAsync(body);
        }

        /// <summary>
        /// Finds the first entry in the trace body's [2] array whose [0] object has the given
        /// t_name, and returns it serialized so asserts can match raw JSON fragments. First throws
        /// if nothing matches.
        /// </summary>
        private static string TraceOf(JsonElement trace, string name)
        {
            return JsonSerializer.Serialize(trace.GetProperty("body")[2].EnumerateArray()
                .First(t => t[0].GetProperty("t_name").GetString() == name));
        }

        [Fact]
        public void OutgoingCallAndCustomMethodAreComponentsOfOneTracedTransaction()
        {
            // These counts are handed to WaitForRecord so that only records posted after this
            // point are searched.
            int before = fixture.RecordsOf("data").Count, traces = fixture.RecordsOf("trace").Count;
            fixture.StartBehindLicenceCheck();
            Assert.Equal("200 called", fixture.Get("/outgoing?delay=300"));
            Assert.Equal("200 unreachable", fixture.Get("/unreachable"));
            // A console run: outside any request, with instrument.native.apps=true in apminsight.conf.
            CustomMethodTrackerFactory.InvokeTracker(this, "ConsoleWork", "CUSTOM");
            CustomMethodTrackerFactory.FinishTracker("ConsoleWork");

            JsonElement data = fixture.WaitForRecord("data", before, body => body.Contains("transaction/http/outgoing"));
            JsonElement outgoing = RequestTests.Metric(data, "transaction/http/outgoing");
            // Exactly one /outgoing request was made, so the value at [0][3] is expected to be 1.
            Assert.Equal(1, outgoing[0][3].GetInt32());
            // Single fails on zero or several external components, so the /called send must be the
            // only one.
            JsonElement external = outgoing[1].GetProperty("components").EnumerateArray().Single(c => c.GetProperty("isExt").GetInt32() == 1);
            Assert.Equal("127.0.0.1:" + fixture.Client.BaseAddress.Port, external.GetProperty("ip").GetString() + ":" + external.GetProperty("port").GetInt32());
            Assert.Equal("WEBREQUEST", external.GetProperty("name").GetString());
            // The peer received the last 12 characters of the licence key as its ID header.
            Assert.Equal(AgentFixture.LicenseKey.Substring(AgentFixture.LicenseKey.Length - 12), seenId);
            Assert.Equal(1, RequestTests.Metric(data, "transaction/http/called")[0][3].GetInt32());
            // The console run is recorded as a transaction of its own, under its lower-cased
            // method name.
            Assert.Equal(1, RequestTests.Metric(data, "transaction/http/consolework")[0][3].GetInt32());
            // The failed call is recorded too.
            JsonElement failed = RequestTests.Metric(fixture.WaitForRecord("data", before, body => body.Contains("transaction/http/unreachable")), "transaction/http/unreachable");
            // The unreachable send's component still carries port 1, taken from its request URI.
            Assert.Equal(1, failed[1].GetProperty("components").EnumerateArray().Single(c => c.GetProperty("isExt").GetInt32() == 1).GetProperty("port").GetInt32());

            string trace = TraceOf(fixture.WaitForRecord("trace", traces, body => body.Contains("transaction/http/outgoing")), "transaction/http/outgoing");
            Assert.Contains("\"[custom] SlowWork()\",\"CUSTOM\"", trace);
            // The expected label joins BaseAddress and "called" with no separator, so it relies on
            // BaseAddress ending in a slash.
            Assert.Contains("\"SendAsync() [" + fixture.Client.BaseAddress + "called]\",\"WEBREQUEST\"", trace);
            // The peer's trace data, read back from its response header.
            Assert.Contains("\"t_name\":\"transaction/http/called\",\"instance_id\":\"test-instance\"}", trace);
        }

        [Fact]
        public void FastRequestsAreNotTracedAndHeadersFollowTheDistributedTracingSetting()
        {
            int traces = fixture.RecordsOf("trace").Count;
            fixture.StartBehindLicenceCheck();
            // Applied in memory as a config pushed by the collector is.
            fixture.Agent.ConfigManager.UpdateConfiguration(new Hashtable { { "distributed.tracing.enabled", false } });
            // The try/finally turns tracing back on even if a request throws, since the agent is
            // shared with other facts.
            try
            {
                fixture.Get("/outgoing?delay=300");
                fixture.Get("/fast");
            }
            finally
            {
                fixture.Agent.ConfigManager.UpdateConfiguration(new Hashtable { { "distributed.tracing.enabled", true } });
            }

            // With distributed tracing off the ID header is not sent, so /called read an empty
            // value.
            Assert.Equal("", seenId);
            JsonElement trace = fixture.WaitForRecord("trace", traces, body => body.Contains("transaction/http/outgoing"));
            Assert.Contains("SendAsync() [", TraceOf(trace, "transaction/http/outgoing"));
            // Once headers are off, no dtdata appears anywhere in the trace record.
            Assert.DoesNotContain("dtdata", trace.GetRawText());
            // /fast made the same calls without the 300 ms pause, so it is expected to be absent
            // from the trace.
            Assert.DoesNotContain("transaction/http/fast", trace.GetRawText());
        }

        private static Hashtable Server(string ip, long rt, long ct, int error)
        {
            // Each server is marked external and fixed at port 80, so the servers in a fact differ
            // only in ip and the timing and error values.
            return new Hashtable { { "name", "WEBREQUEST" }, { "rt", rt }, { "ct", ct }, { "isExt", true },
                { "host", "peer" }, { "ip", ip }, { "port", 80 }, { "error", error } };
        }

        [Fact]
        public void MergedComponentsKeepEveryServerWithItsCallsAndErrors()
        {
            CompositeMetricData merged = new CompositeMetricData(new ApdexMetricData(500));
            CompositeMetricData given = new CompositeMetricData(new ApdexMetricData(500));
            merged.UpdateMetricData(new ApdexMetricData(500), new Hashtable { { "components", new ArrayList { Server("10.0.0.1", 10, 1, 0) } } });
            given.UpdateMetricData(new ApdexMetricData(500), new Hashtable { { "components",
                new ArrayList { Server("10.0.0.1", 30, 3, 1), Server("10.0.0.2", 20, 2, 0) } } });
            merged.UpdateMetricData(given);

            // Element [1] of the written form is the detail object that holds the components
            // array.
            JsonElement servers = RequestTests.Written(merged)[1].GetProperty("components");
            Assert.Equal("10.0.0.1 40 4 1, 10.0.0.2 20 2 0", string.Join(", ", servers.EnumerateArray().Select(c =>
                c.GetProperty("ip") + " " + c.GetProperty("rt") + " " + c.GetProperty("ct") + " " + c.GetProperty("error"))));
        }
    }
}
