// A short ASP.NET Core app that shows the agent at work. It does the native profiler's part and
// no more: it hands its IApplicationBuilder to AspNetCoreHostingTrackerFactory.InvokeTracker, which
// inserts the agent's middleware, and calls the factories around the work it really does, as the
// rewritten methods would.
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using DotNetAgent.Instrumenter.Factories.Custom;
using DotNetAgent.Instrumenter.Factories.Db;
using DotNetAgent.Instrumenter.Factories.Web;
using DotNetAgent.Instrumenter.Factories.Web.External;

// "custom": a console run of the custom method, outside any request (a worker app).
if (args.Length > 0 && args[0] == "custom")
{
    for (int i = 0; i < 3; i++)
        Console.WriteLine(new Worker().Run(1000));
    return;
}

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
WebApplication app = builder.Build();
HttpClient client = new HttpClient();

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

// An in-memory SQLite database that lives while `keeper` is open. The agent takes its data source
// for the database host, so it is named after this machine's own.
const string Db = "Data Source=localhost;Mode=Memory;Cache=Shared";
SqliteConnection keeper = new SqliteConnection(Db);
keeper.Open();
new SqliteCommand("CREATE TABLE orders (id INTEGER, item TEXT)", keeper).ExecuteNonQuery();

// An insert and a select, each between the factory calls the profiler puts around it.
app.MapGet("/orders/{id}", (int id) =>
{
    using SqliteConnection connection = new SqliteConnection(Db);
    connection.Open();
    SqliteCommand insert = new SqliteCommand("INSERT INTO orders (id, item) VALUES (@id, 'book')", connection);
    insert.Parameters.AddWithValue("@id", id);
    DbCommandFactory.InvokeTracker(insert, "Microsoft.Data.Sqlite.SqliteCommand.ExecuteNonQuery", "SQLITE");
    insert.ExecuteNonQuery();
    DbCommandFactory.FinishTracker("Microsoft.Data.Sqlite.SqliteCommand.ExecuteNonQuery");
    SqliteCommand select = new SqliteCommand("SELECT count(*) FROM orders WHERE id = @id", connection);
    select.Parameters.AddWithValue("@id", id);
    ExecuteReaderTrackerFactory.InvokeTracker(select, "Microsoft.Data.Sqlite.SqliteCommand.ExecuteScalar", "SQLITE");
    object count = select.ExecuteScalar();
    ExecuteReaderTrackerFactory.FinishTracker("Microsoft.Data.Sqlite.SqliteCommand.ExecuteScalar");
    return "order " + id + ": " + count + " row(s)";
});

// Calls /hello of this app through HttpClient, then runs the custom method for ?delay= ms.
app.MapGet("/outgoing", async (HttpContext context, int? delay) =>
{
    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{context.Request.Scheme}://{context.Request.Host}/hello");
    HttpClientTrackerFactory.InvokeTracker(client, request, "SendAsync", "WEBREQUEST");
    Task<HttpResponseMessage> send = client.SendAsync(request);
    HttpClientTrackerFactory.FinishTracker("SendAsync", send);
    string hello = await (await send).Content.ReadAsStringAsync();
    return hello + ", " + new Worker().Run(delay ?? 0);
});

app.Run(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");

class Worker
{
    public string Run(int delayMs)
    {
        CustomMethodTrackerFactory.InvokeTracker(this, "Run", "CUSTOM");
        Thread.Sleep(delayMs);
        CustomMethodTrackerFactory.FinishTracker("Run");
        return "worked " + delayMs + " ms";
    }
}
