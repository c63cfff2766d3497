/*
 * Runs SQLite commands inside test-server handlers, each wrapped in a Db factory
 * InvokeTracker/FinishTracker pair keyed by the same method name. It also builds a SQL Server
 * exception by reflection to feed the exception factory. The facts change settings through the
 * agent's ConfigManager, put them back afterwards, then read the data and trace records the agent
 * posts. Two facts skip the server and call QueryInfo and DatabaseConnBuilder directly, over
 * tables of inputs and expected results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using DotNetAgent;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.Instrumenter.Factories.Db;
using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.Trackers.db;
using Xunit;

// System.Data.SqlClient's SqlException is the one the product reads; the package marks it obsolete.
#pragma warning disable CS0618

namespace AgentTests
{
    /// <summary>
    /// Job 4: database calls through the Db factories become DB components of the request's
    /// transaction, with the SQL in its trace; SQL exceptions become errors of it.
    /// </summary>
    [Collection("agent")]
    public class DbTests
    {
        /// <summary>
        /// These method names serve as tracker keys: each FinishTracker call passes the same string
        /// as the InvokeTracker it closes.
        /// </summary>
        private const string Reader = "Microsoft.Data.Sqlite.SqliteCommand.ExecuteReader";
        private const string NonQuery = "Microsoft.Data.Sqlite.SqliteCommand.ExecuteNonQuery";
        private readonly AgentFixture fixture;

        public DbTests(AgentFixture fixture)
        {
            this.fixture = fixture;
            // Three paths share one handler, so each config stage of the first fact yields its own
            // transaction name.
            fixture.Handle("/db/orders", Orders);
            fixture.Handle("/db/raw", Orders);
            fixture.Handle("/db/off", Orders);
            // An adapter with only a delete command leaves its tracker without a command.
            fixture.Handle("/db/adapter", context =>
            {
                var adapter = new SqlDataAdapter { DeleteCommand = new SqlCommand("DELETE FROM orders") };
                // Fill is only tracked, never executed, so the response body still comes from
                // Orders.
                DbDataAdapterFactory.InvokeTracker(adapter, "Fill", "MSSQL");
                DbDataAdapterFactory.FinishTracker("Fill");
                return Orders(context);
            });
            // Classes 16 and 10 fall on either side of what the second fact checks: 16 is expected
            // to be an error of the transaction, 10 not.
            fixture.Handle("/db/error", context => Failing(context, 16));
            fixture.Handle("/db/info", context => Failing(context, 10));
        }

        /// <summary>
        /// An in-memory SQLite database: its connection string names a server and port the way a
        /// SQL Server one does.
        /// </summary>
        private static SqliteConnection Open()
        {
            // With Mode=Memory and Cache=Shared, the data source names a shared in-memory
            // database, so connections opened with this string in the process see the same tables
            // while one stays open.
            var connection = new SqliteConnection("Data Source=tcp:localhost,1433;Mode=Memory;Cache=Shared");
            // Open is wrapped so that the agent can read the host and port from the connection
            // string.
            DbConnectionFactory.InvokeTracker(connection, "Microsoft.Data.Sqlite.SqliteConnection.Open", "SQLITE");
            connection.Open();
            DbConnectionFactory.FinishTracker("Microsoft.Data.Sqlite.SqliteConnection.Open");
            // Left untracked, so creating the table is not a component; IF NOT EXISTS keeps
            // repeated opens from failing.
            new SqliteCommand("CREATE TABLE IF NOT EXISTS orders (id INTEGER, item TEXT)", connection).ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// An insert and a select, each between the factory calls the profiler puts around it;
        /// then a pause so that the transaction is slow enough to be traced.
        /// </summary>
        private static System.Threading.Tasks.Task Orders(HttpContext context)
        {
            using (SqliteConnection connection = Open())
            {
                var insert = new SqliteCommand("INSERT INTO orders (id, item) VALUES (7, 'book')", connection);
                // The insert uses the command factory and the select the reader factory, each with
                // its own key.
                DbCommandFactory.InvokeTracker(insert, NonQuery, "SQLITE");
                insert.ExecuteNonQuery();
                DbCommandFactory.FinishTracker(NonQuery);

                var select = new SqliteCommand("SELECT item FROM orders WHERE id = @id", connection);
                // The select keeps @id in its text, which is what its trace shows even with
                // parametrizing on.
                select.Parameters.AddWithValue("@id", 7);
                ExecuteReaderTrackerFactory.InvokeTracker(select, Reader, "SQLITE");
                string item;
                using (SqliteDataReader reader = select.ExecuteReader())
                    item = reader.Read() ? reader.GetString(0) : "";
                // Finished after the reader is disposed, so the component also covers reading the
                // rows.
                ExecuteReaderTrackerFactory.FinishTracker(Reader);
                Thread.Sleep(300);
                return context.Response.WriteAsync(item);
            }
        }

        /// <summary>
        /// A command that fails, reported to the exception factory as the SqlException of the
        /// given class that SQL Server would throw (made by reflection: no SQL Server runs here).
        /// </summary>
        private static System.Threading.Tasks.Task Failing(HttpContext context, byte errorClass)
        {
            using (SqliteConnection connection = Open())
            {
                var select = new SqliteCommand("SELECT * FROM missing", connection);
                DbCommandFactory.InvokeTracker(select, Reader, "SQLITE");
                try
                {
                    // Throws because no table named missing exists.
                    select.ExecuteReader();
                }
                catch (SqliteException e)
                {
                    // The SqliteException is replaced by a SqlException so that the agent sees the
                    // exception class it reports.
                    ExceptionTrackerFactory.InvokeTracker(select, NewSqlException(e.Message, errorClass), Reader, null);
                }
                // Placed after the catch, so the tracker closes whether or not the command threw.
                DbCommandFactory.FinishTracker(Reader);
                Thread.Sleep(300);
                return context.Response.WriteAsync("failed");
            }
        }

        private static SqlException NewSqlException(string message, byte errorClass)
        {
            BindingFlags all = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            // Takes whichever constructor has the most parameters.
            ConstructorInfo errorCtor = typeof(SqlError).GetConstructors(all).OrderByDescending(c => c.GetParameters().Length).First();
            // Arguments are matched by parameter name; any other value-type parameter gets its
            // default, such as 0 or false, and reference types get null.
            object[] args = errorCtor.GetParameters().Select(p => p.Name == "errorClass" ? errorClass
                : p.Name == "errorMessage" ? message : p.Name == "server" ? "localhost"
                : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            // The true argument allows the non-public parameterless constructor.
            var errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
            typeof(SqlErrorCollection).GetMethod("Add", all).Invoke(errors, new[] { errorCtor.Invoke(args) });
            // The static factory taking the error collection and a version string wraps the errors
            // into the exception.
            return (SqlException)typeof(SqlException).GetMethod("CreateException", all, new[] { typeof(SqlErrorCollection), typeof(string) })
                .Invoke(null, new object[] { errors, "15.0" });
        }

        private void Configure(Hashtable settings)
        {
            // Applies the table to the live configuration held by the shared agent, where it stays
            // until changed again.
            fixture.Agent.ConfigManager.UpdateConfiguration(settings);
        }

        private static JsonElement TraceOf(JsonElement trace, string name)
        {
            // Returns the matching trace entry as a JsonElement rather than serialized text; First
            // throws if no entry matches.
            return trace.GetProperty("body")[2].EnumerateArray().First(t => t[0].GetProperty("t_name").GetString() == name);
        }

        /// <summary>
        /// Every string under the key, at any depth.
        /// </summary>
        private static string[] Strings(JsonElement e, string key)
        {
            // Arrays and objects are searched recursively, and a matched string is taken without
            // searching further. Example: {"a":[{"query":"x"}],"query":"y"} yields x, then y, in
            // document order.
            if (e.ValueKind == JsonValueKind.Array)
                return e.EnumerateArray().SelectMany(c => Strings(c, key)).ToArray();
            if (e.ValueKind == JsonValueKind.Object)
                return e.EnumerateObject().SelectMany(p => p.Name == key && p.Value.ValueKind == JsonValueKind.String
                    ? new[] { p.Value.GetString() } : Strings(p.Value, key)).ToArray();
            // Numbers, booleans, nulls and strings not under the key contribute nothing.
            return new string[0];
        }

        [Fact]
        public void DbCallsBecomeComponentsOfTheTransactionWithTheirSqlInTheTrace()
        {
            int data = fixture.RecordsOf("data").Count, traces = fixture.RecordsOf("trace").Count;
            fixture.StartBehindLicenceCheck();
            IAPMApplicationConfig config = fixture.Agent.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>();
            // The current values are saved before any change so that finally can restore them for
            // the other facts that share the agent.
            var restore = new Hashtable { { "minimum.tracker.duration", config.MinimumTrackerDuration },
                { "transaction.trace.sql.parametrize", config.TransactionTraceSqlParameterize }, { "sql.capture.enabled", config.CanCaptureSql } };
            try
            {
                // Every call goes into the trace, however short.
                Configure(new Hashtable { { "minimum.tracker.duration", 0 } });
                Assert.Equal("200 book", fixture.Get("/db/orders"));
                Assert.Equal("200 book", fixture.Get("/db/adapter"));
                // With parametrizing off, the trace for /db/raw keeps the insert's literal values.
                Configure(new Hashtable { { "transaction.trace.sql.parametrize", false } });
                Assert.Equal("200 book", fixture.Get("/db/raw"));
                // With capture off, /db/off is expected to have no DB metrics or components.
                Configure(new Hashtable { { "sql.capture.enabled", false } });
                Assert.Equal("200 book", fixture.Get("/db/off"));
            }
            finally
            {
                Configure(restore);
            }

            // Waits for the record that holds /db/off; the /db/orders lookups below use that same
            // record.
            JsonElement metrics = fixture.WaitForRecord("data", data, body => body.Contains("transaction/http/db/off"));
            // Looked up only to check that a select metric and an insert metric exist under the
            // transaction.
            RequestTests.Metric(metrics, "transaction/http/db/orders", "db/select/orders/dummy-db");
            RequestTests.Metric(metrics, "transaction/http/db/orders", "db/insert/orders/dummy-db");
            JsonElement sqlite = RequestTests.Metric(metrics, "transaction/http/db/orders")[1].GetProperty("components")
                .EnumerateArray().Single(c => c.GetProperty("name").GetString() == "SQLITE");
            // Host and port come from tcp:localhost,1433 in the connection string.
            Assert.Equal("localhost", sqlite.GetProperty("host").GetString());
            Assert.Equal(1433, sqlite.GetProperty("port").GetInt32());
            // The Fill tracker had no command, yet the select component of /db/adapter is expected
            // to remain.
            RequestTests.Metric(fixture.WaitForRecord("data", data, body => body.Contains("transaction/http/db/adapter")), "transaction/http/db/adapter", "db/select/orders/dummy-db");

            JsonElement trace = fixture.WaitForRecord("trace", traces, body => body.Contains("db/orders") && body.Contains("db/raw"));
            JsonElement orders = TraceOf(trace, "transaction/http/db/orders");
            // Operations are listed in call order: the insert, then the select.
            Assert.Equal(new[] { "insert/orders", "select/orders" }, orders[0].GetProperty("db_opn").EnumerateArray().Select(o => o.GetString()));
            // With parametrizing on, the literals 7 and 'book' become ?, while the @id placeholder
            // is kept as written.
            Assert.Equal(new[] { "INSERT INTO orders (id, item) VALUES (?, ?)", "SELECT item FROM orders WHERE id = @id" }, Strings(orders, "query"));
            Assert.Contains("INSERT INTO orders (id, item) VALUES (7, 'book')", Strings(TraceOf(trace, "transaction/http/db/raw"), "query"));

            // Capture off: nothing of the DB calls, and the transaction still spans the whole
            // request (the pause after them).
            Assert.DoesNotContain(metrics.GetProperty("body")[2].EnumerateArray(), m =>
                m[0].GetProperty("ns").GetString() == "transaction/http/db/off" && m[0].GetProperty("name").GetString() != "apdex");
            JsonElement off = RequestTests.Metric(metrics, "transaction/http/db/off");
            Assert.DoesNotContain("SQLITE", off[1].GetRawText());
            // The value at off[0][2] is expected to be at least the 300 ms pause.
            Assert.True(off[0][2].GetInt64() >= 300);
        }

        [Fact]
        public void SqlExceptionsOfClassElevenOrMoreAreErrorsOfTheTransaction()
        {
            int data = fixture.RecordsOf("data").Count, traces = fixture.RecordsOf("trace").Count;
            fixture.StartBehindLicenceCheck();
            Assert.Equal("200 failed", fixture.Get("/db/error"));
            Assert.Equal("200 failed", fixture.Get("/db/info"));

            JsonElement metrics = fixture.WaitForRecord("data", data, body => body.Contains("transaction/http/db/info"));
            // Class 16 counts one SqlException in the transaction's logmetric.
            Assert.Equal(1, RequestTests.Metric(metrics, "transaction/http/db/error")[1].GetProperty("logmetric")
                .GetProperty("System.Data.SqlClient.SqlException").GetInt32());
            // Class 10 leaves no logmetric entry at all.
            Assert.False(RequestTests.Metric(metrics, "transaction/http/db/info")[1].TryGetProperty("logmetric", out _));

            JsonElement trace = fixture.WaitForRecord("trace", traces, body => body.Contains("db/error") && body.Contains("db/info"));
            Assert.Equal(new[] { "System.Data.SqlClient.SqlException" }, Strings(TraceOf(trace, "transaction/http/db/error"), "err_clz"));
            // Class 10 also leaves no err_clz anywhere in its trace entry.
            Assert.Empty(Strings(TraceOf(trace, "transaction/http/db/info"), "err_clz"));
        }

        [Fact]
        public void QueriesAreParsedIntoOperationAndTable()
        {
            // Each case gives the query, the expected operation and the expected table. The
            // operation keeps the query's case ("select"), a subquery or INSERT ... SELECT takes
            // the first table, and EXEC gives storedprocedure with the procedure name as the
            // table.
            var cases = new[]
            {
                new[] { "SELECT item FROM orders WHERE id = @id", "SELECT", "orders" },
                new[] { "select distinct item from orders", "select", "orders" },
                new[] { "SELECT item FROM orders WHERE id IN (SELECT order_id FROM lines)", "SELECT", "orders" },
                new[] { "INSERT INTO orders (id, item) VALUES (7, 'book')", "INSERT", "orders" },
                new[] { "INSERT INTO archive SELECT * FROM orders", "INSERT", "archive" },
                new[] { "UPDATE orders SET item = 'pen'", "UPDATE", "orders" },
                new[] { "DELETE FROM orders WHERE id = 7", "DELETE", "orders" },
                new[] { "CREATE TABLE orders (id INTEGER)", "CREATE", "orders" },
                new[] { "DROP TABLE orders", "DROP", "orders" },
                new[] { "ALTER TABLE orders ADD note TEXT", "ALTER", "orders" },
                new[] { "EXEC GetOrders 7", "storedprocedure", "GetOrders" },
            };
            foreach (string[] c in cases)
            {
                // A text command, with parametrizing off and no parameters.
                QueryInfo info = QueryInfo.CreateQueryInfo(c[0], SqlCommandType.Text, false, null);
                Assert.Equal(c[1] + "/" + c[2], info.Operation + "/" + info.Table);
                Assert.True(info.IsQueryNormal);
            }
            // A stored procedure with parametrizing on: its Sql is the name followed by each
            // parameter with its value replaced, as in "GetOrders @id=?".
            QueryInfo procedure = QueryInfo.CreateQueryInfo("GetOrders", SqlCommandType.StoredProcedure, true, new Dictionary<string, object> { { "@id", 7 } });
            Assert.Equal("storedprocedure/GetOrders/GetOrders @id=?", procedure.Operation + "/" + procedure.Table + "/" + procedure.Sql);
            // An empty query is not normal.
            Assert.False(QueryInfo.CreateQueryInfo("", SqlCommandType.Text, false, null).IsQueryNormal);
        }

        [Fact]
        public void ConnectionStringsGiveTheDatabaseHostAndPort()
        {
            var cases = new[]
            {
                new[] { "Data Source=tcp:localhost,1433;Initial Catalog=shop;User Id=sa", "localhost", "1433" },
                new[] { "Server=LOCALHOST;Port=3306;Database=shop", "localhost", "3306" },
                new[] { "Data Source=localhost\\SQLEXPRESS;Initial Catalog=shop;Integrated Security=true", "localhost", "0" },
                new[] { "Contact Points=127.0.0.1;Port=9042;Default Keyspace=shop", "localhost", "9042" },
                new[] { "Server=localhost;Port=3306", "localhost", "3306" },
            };
            foreach (string[] c in cases)
            {
                // Every case uses the SqlConnection Open signature with the component MSSQL, so
                // the component name does not depend on the string.
                var builder = new DatabaseConnBuilder(new JointPointSignature("System.Data.SqlClient.SqlConnection", "Open", "", "MSSQL"), c[0]);
                builder.BuildServer();
                builder.BuildComponent();
                Assert.Equal(c[1] + ":" + c[2], builder.ConnectionInfo.Host + ":" + builder.ConnectionInfo.Port);
                Assert.Equal("MSSQL", builder.ComponentName);
            }
        }
    }
}
