/*
 * Each test drives requests or agent calls through the shared fixture and then checks the JSON the
 * collector received for error counts, error classes, messages, stack origins and transaction
 * names. The constructor registers one HTTP handler per scenario on that fixture. Before acting,
 * each test notes how many data and trace records already exist. WaitForRecord then looks only at
 * posts after that count, so output from earlier tests cannot satisfy an assert. Two tests skip
 * HTTP and check a stack-trace model and the written form of a composite metric.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Routing;
using DotNetAgent.Instrumenter.Factories.Web;
using DotNetAgent.Metrics.MetricData;
using DotNetAgent.Sequences;
using DotNetAgent.Util.StackTraces;
using Xunit;

namespace AgentTests
{
    /// <summary>
    /// Its one action sleeps 300 ms before returning, giving the tracker started in the /mvc
    /// handler a span to time.
    /// </summary>
    public class ShopController : Controller
    {
        public string Buy() { Thread.Sleep(300); return "bought"; }
    }

    /// <summary>
    /// Jobs 6, 8 and 9: unhandled and handled exceptions, the trace-listener API, MVC actions and
    /// Azure Functions, each checked in the data and trace posts of one agent cycle.
    /// </summary>
    [Collection("agent")]
    public class ErrorTests
    {
        private readonly AgentFixture fixture;
        /// <summary>
        /// Set by the /parse handler to the method at the top of the UriFormatException's stack,
        /// then used by the first test to build the expected origin text.
        /// </summary>
        private MethodBase thrower;

        public ErrorTests(AgentFixture fixture)
        {
            this.fixture = fixture;
            // The default listener ends the process on Trace.Fail; an app using the API removes it.
            Trace.Listeners.Remove("Default");
            // Left unhandled, so the request ends in a 500 and the agent counts the exception
            // under its type in logmetric.
            fixture.Handle("/boom", context => { throw new InvalidOperationException("boom"); });
            fixture.Handle("/caught", context =>
            {
                try { throw new ArgumentException("bad input"); }
                catch (ArgumentException e) { Trace.Write(e); }
                return context.Response.WriteAsync("caught");
            });
            // Thrown inside Uri, below the catching method: frames of the test assembly (its name
            // holds "DotNetAgent") are skipped by the agent.
            fixture.Handle("/parse", context =>
            {
                try { new Uri("no uri"); }
                catch (UriFormatException e) { thrower = new StackTrace(e).GetFrame(0).GetMethod(); Trace.Write(e); }
                return context.Response.WriteAsync("parsed");
            });
            // Fails once the response has started: the app's exception handler rethrows it.
            fixture.Handle("/late", async context =>
            {
                await context.Response.WriteAsync("partial");
                // Flushing sends the status line and partial body, so the later throw can no
                // longer turn into a clean error response; the client sees a failed request while
                // the agent still counts a 500.
                await context.Response.Body.FlushAsync();
                throw new InvalidOperationException("late");
            });
            fixture.Handle("/api", context =>
            {
                // Error JSON sent through Fail is accepted: it yields MyError with message text on
                // this request.
                Trace.Fail("{\"ai\":\"error\",\"ex\":\"MyError\",\"msg\":\"text\"}");
                // Transaction JSON through WriteLine renames the request, so its metrics and trace
                // appear under transaction/http/Checkout, not /api.
                Trace.WriteLine("{\"ai\":\"txn\",\"value\":\"Checkout\"}");
                // These two lines use the other call for their kind; the third test asserts that
                // neither Wrong name reaches any post.
                Trace.Fail("{\"ai\":\"txn\",\"value\":\"WrongName\"}");
                Trace.WriteLine("{\"ai\":\"error\",\"ex\":\"WrongError\",\"msg\":\"text\"}");
                Trace.WriteLine("Checkout done");
                Trace.Fail("not json");
                return context.Response.WriteAsync("done");
            });
            fixture.Handle("/mvc", context =>
            {
                // The controller context is built by hand with route values and an action
                // descriptor pointing at Buy. This gives the tracker what it needs to name the
                // transaction shop/buy.
                ShopController controller = new ShopController { ControllerContext = new ControllerContext(new ActionContext(context,
                    new RouteData(new RouteValueDictionary { ["controller"] = "Shop", ["action"] = "Buy" }), new ControllerActionDescriptor { MethodInfo = typeof(ShopController).GetMethod("Buy") })) };
                // The tracker brackets the direct call to Buy, as the instrumented pipeline would
                // around a real action.
                MvcExecuteTrackerFactory.InvokeTracker(controller, "Buy", "MVC");
                string result = controller.Buy();
                MvcExecuteTrackerFactory.FinishTracker("Buy");
                return context.Response.WriteAsync(result);
            });
        }

        /// <summary>
        /// Element 2 of the trace body is the array of entries. Each entry's first element carries
        /// t_name, and the first match's object is returned. First throws when no entry has the
        /// name.
        /// </summary>
        public static JsonElement TraceOf(JsonElement trace, string name)
        {
            return trace.GetProperty("body")[2].EnumerateArray().First(t => t[0].GetProperty("t_name").GetString() == name)[0];
        }

        [Fact]
        public void ExceptionsAreRecordedAsErrorsWithTypeAndStack()
        {
            // Counts taken before any request, so every wait below ignores posts from earlier
            // tests.
            int data = fixture.RecordsOf("data").Count, traces = fixture.RecordsOf("trace").Count;
            fixture.StartBehindLicenceCheck();
            // The current minimum is saved so the finally block can put it back for later tests in
            // the collection.
            int duration = fixture.Agent.ConfigManager.GetCurrentConfig<DotNetAgent.BasicTypes.Config.IAPMApplicationConfig>().MinimumTrackerDuration;
            // Every tracker, however short, gets its own item in the trace.
            fixture.Agent.ConfigManager.UpdateConfiguration(new Hashtable { { "minimum.tracker.duration", 0 } });
            try
            {
                Assert.Equal("500 error", fixture.Get("/boom"));
                Assert.Equal("200 caught", fixture.Get("/caught"));
                Assert.Equal("200 parsed", fixture.Get("/parse"));
                // The client sees the aborted response as an exception, not a status string.
                Assert.ThrowsAny<HttpRequestException>(() => fixture.Get("/late"));
                Assert.Equal("200 done", fixture.Get("/api"));
            }
            finally
            {
                fixture.Agent.ConfigManager.UpdateConfiguration(new Hashtable { { "minimum.tracker.duration", duration } });
            }

            // Element 1 of the metric holds the per-status-code and per-exception-type counts.
            JsonElement boom = RequestTests.Metric(fixture.WaitForRecord("data", data, body => body.Contains("transaction/http/boom")), "transaction/http/boom")[1];
            Assert.Equal(1, boom.GetProperty("httpcode").GetProperty("500").GetInt32());
            Assert.Equal(1, boom.GetProperty("logmetric").GetProperty("System.InvalidOperationException").GetInt32());
            // Boom and caught are both looked up in the post that holds caught, so both requests
            // must land in the same trace post.
            JsonElement trace = fixture.WaitForRecord("trace", traces, body => body.Contains("transaction/http/caught"));
            JsonElement unhandled = TraceOf(trace, "transaction/http/boom");
            Assert.Equal(500, unhandled.GetProperty("httpcode").GetInt32());
            Assert.Equal("System.InvalidOperationException", unhandled.GetProperty("loginfo")[0].GetProperty("err_clz").GetString());
            // The top frame's class is ErrorTests' full name with +<>c appended, the nested class
            // holding the non-capturing handler lambdas; this shows the stack starts at the
            // handler.
            Assert.Equal(typeof(ErrorTests).FullName + "+<>c", unhandled.GetProperty("loginfo")[0].GetProperty("st")[0][0].GetString());
            JsonElement handled = TraceOf(trace, "transaction/http/caught").GetProperty("loginfo")[0];
            Assert.Equal("System.ArgumentException", handled.GetProperty("err_clz").GetString());
            Assert.Equal("bad input", handled.GetProperty("str").GetString());
            Assert.Equal(typeof(ErrorTests).FullName + "+<>c", handled.GetProperty("st")[0][0].GetString());
            // The origin is the method that threw, not the one below the catch.
            Assert.Contains("\"" + thrower.DeclaringType.Name + "." + thrower.Name + "() Error: System.UriFormatException\"",
                fixture.WaitForRecord("trace", traces, body => body.Contains("transaction/http/parse")).GetRawText());
            // The API error has no stack; its transaction is traced all the same.
            fixture.WaitForRecord("trace", traces, body => body.Contains("transaction/http/Checkout"));
            // The late request reaches the data post even though the client got no response.
            JsonElement late = RequestTests.Metric(fixture.WaitForRecord("data", data, body => body.Contains("transaction/http/late")), "transaction/http/late")[1];
            Assert.Equal(1, late.GetProperty("httpcode").GetProperty("500").GetInt32());
            Assert.Equal(1, late.GetProperty("logmetric").GetProperty("System.InvalidOperationException").GetInt32());
        }

        [Fact]
        public void ThreadStackTraceLeavesOutFrameworkFrames()
        {
            // Frame 0 must be this test method itself. No kept frame may come from an assembly
            // whose name starts with System.
            ThreadStackTraceModel model = new ThreadStackTraceModel(30, new StackTrace(true));

            Assert.Equal(nameof(ThreadStackTraceLeavesOutFrameworkFrames), model.Frames[0].RawMethodName);
            Assert.DoesNotContain(model.Frames, frame => frame.AssemblyName.StartsWith("System."));
        }

        /// <summary>
        /// The API error is recorded and the request goes on to be renamed afterwards; an error
        /// sent through WriteLine, a rename through Fail and plain text are ignored.
        /// </summary>
        [Fact]
        public void TraceApiMvcActionsAndAzureFunctionsNameTransactions()
        {
            // Anonymous object shaped like a function invocation; the tracker reads
            // ExecutionContext.FunctionName, giving the transaction processorder.
            object call = new { ExecutionContext = new { FunctionName = "ProcessOrder" } };
            // Waits up to 60 s for the agent to be disabled. The call below must then start no
            // sequence.
            AgentFixture.WaitUntil(() => !fixture.Agent.IsAgentEnabled, 60000);
            AzureFunctionTrackerFactory.InvokeTracker(this, null, call, "Run", "AZURE_FUNCTION");
            Assert.Null(Sequence.CurrentSequence);
            int data = fixture.RecordsOf("data").Count, traces = fixture.RecordsOf("trace").Count;
            fixture.StartBehindLicenceCheck();
            Assert.Equal("200 done", fixture.Get("/api"));
            Assert.Equal("200 bought", fixture.Get("/mvc"));
            // The same call with the agent running does start a tracker, closed by FinishTracker
            // under the same method name.
            AzureFunctionTrackerFactory.InvokeTracker(this, null, call, "Run", "AZURE_FUNCTION");
            AzureFunctionTrackerFactory.FinishTracker("Run");

            JsonElement metrics = fixture.WaitForRecord("data", data, body => body.Contains("transaction/http/Checkout"));
            Assert.Equal(1, RequestTests.Metric(metrics, "transaction/http/Checkout")[1].GetProperty("logmetric").GetProperty("MyError").GetInt32());
            Assert.True(RequestTests.HasMetric(metrics, "transaction/http/shop/buy"));
            Assert.True(RequestTests.HasMetric(metrics, "transaction/http/processorder"));
            // Renamed requests must not also report under their original paths.
            Assert.False(RequestTests.HasMetric(metrics, "transaction/http/api") || RequestTests.HasMetric(metrics, "transaction/http/mvc"));
            JsonElement trace = fixture.WaitForRecord("trace", traces, body => body.Contains("transaction/http/Checkout"));
            JsonElement error = TraceOf(trace, "transaction/http/Checkout").GetProperty("loginfo").EnumerateArray().Single();
            Assert.Equal("MyError", error.GetProperty("err_clz").GetString());
            Assert.Equal("text", error.GetProperty("str").GetString());
            Assert.DoesNotContain("Wrong", metrics.GetRawText() + trace.GetRawText());
            Assert.Contains("\"AgentTests.ShopController.Buy()\"", fixture.WaitForRecord("trace", traces, body => body.Contains("transaction/http/shop/buy")).GetRawText());
        }

        [Fact]
        public void ExceptionCountsWithoutALogLevelAreWritten()
        {
            // Both the starting data and the update use an apdex value of 500. The update's extras
            // carry only a logmetric table of 2 TimeoutExceptions and no log level, and element 1
            // of the written output must still hold that count.
            CompositeMetricData transaction = new CompositeMetricData(new ApdexMetricData(500));
            transaction.UpdateMetricData(new ApdexMetricData(500), new Hashtable { { "logmetric", new Hashtable { { "TimeoutException", 2 } } } });
            Assert.Equal(2, RequestTests.Written(transaction)[1].GetProperty("logmetric").GetProperty("TimeoutException").GetInt64());
        }
    }
}
