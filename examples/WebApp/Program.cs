// A short ASP.NET Core app that shows the agent at work. It does the native profiler's part and
// no more: it hands its IApplicationBuilder to AspNetCoreHostingTrackerFactory.InvokeTracker, which
// inserts the agent's middleware, and calls the factories around the work it really does, as the
// rewritten methods would.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using DotNetAgent.Instrumenter.Factories.Db;
using DotNetAgent.Instrumenter.Factories.Web;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
WebApplication app = builder.Build();

AspNetCoreHostingTrackerFactory.InvokeTracker(null, null, app, "Configure", null);

app.MapGet("/hello", () => "Hello");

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

app.Run(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
