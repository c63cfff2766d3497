// A short ASP.NET Core app that shows the agent at work. It does the native profiler's part and
// no more: it hands its IApplicationBuilder to AspNetCoreHostingTrackerFactory.InvokeTracker, which
// inserts the agent's middleware, and calls the factories around the work it really does, as the
// rewritten methods would.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using DotNetAgent.Instrumenter.Factories.Web;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
WebApplication app = builder.Build();

AspNetCoreHostingTrackerFactory.InvokeTracker(null, null, app, "Configure", null);

app.MapGet("/hello", () => "Hello");

app.Run(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
