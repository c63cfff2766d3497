// A short ASP.NET Core app that shows the agent at work. It does the native profiler's part and
// no more: it hands its IApplicationBuilder to AspNetCoreHostingTrackerFactory.InvokeTracker, which
// inserts the agent's middleware, and calls the factories around the work it really does, as the
// rewritten methods would.
using System;
using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using DotNetAgent.Instrumenter.Factories.Web;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
WebApplication app = builder.Build();

AspNetCoreHostingTrackerFactory.InvokeTracker(null, null, app, "Configure", null);
app.UseExceptionHandler("/error");
// The default trace listener would end the process on Trace.Fail; the agent adds its own listener.
Trace.Listeners.Remove("Default");

app.MapGet("/hello", () => "Hello");
app.MapGet("/error", () => "Something went wrong");
app.MapGet("/boom", () => { throw new InvalidOperationException("boom"); });
// The agent's API: renames the transaction and records an error in it.
app.MapGet("/checkout", () =>
{
    Trace.WriteLine("{\"ai\":\"txn\",\"value\":\"Checkout\"}");
    Trace.Fail("{\"ai\":\"error\",\"ex\":\"PaymentDeclined\",\"msg\":\"card declined\"}");
    return "Checked out";
});

app.Run(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
