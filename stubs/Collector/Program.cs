// Stand-in for the collector server, for runs and tests on this machine only. It listens on
// http://127.0.0.1:<port>/, records every call as one JSON file in <recordFolder>, and answers
// every call with 200 and {"result":true,"data":{"response-code":701}}: it always refuses the
// licence (701, licence expired). There is no way to make it answer anything else.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Collector
{
    public static class Program
    {
        const string Reply = "{\"result\":true,\"data\":{\"response-code\":701}}";

        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("usage: Collector <port> <recordFolder>");
                return 2;
            }
            string folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(folder);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.Error.WriteLine("collector stub listening on http://127.0.0.1:" + port + "/, recording to " + folder);

            // SIGINT / SIGTERM: stop the listener so the loop below ends and Main returns 0.
            Action<PosixSignalContext> stop = ctx => { ctx.Cancel = true; try { listener.Stop(); } catch (Exception) { } };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, stop))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop))
            {
                int sequence = 0;
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { break; }
                    try { Handle(context, ++sequence, folder); }
                    catch (Exception ex) { Console.Error.WriteLine("error handling call " + sequence + ": " + ex.Message); }
                    finally { try { context.Response.Close(); } catch (Exception) { } }
                }
            }
            try { listener.Close(); } catch (Exception) { }
            return 0;
        }

        static void Handle(HttpListenerContext context, int sequence, string folder)
        {
            HttpListenerRequest request = context.Request;
            try
            {
                string path = request.Url.AbsolutePath;
                string op = path.StartsWith("/arh/", StringComparison.Ordinal) ? path.Substring(5) : path.Trim('/');
                string body = ReadBody(request);

                JsonObject query = new JsonObject();
                foreach (string key in request.QueryString.AllKeys)
                    query[key ?? ""] = request.QueryString[key];

                JsonNode bodyNode;
                try { bodyNode = JsonNode.Parse(body); }
                catch (JsonException) { bodyNode = JsonValue.Create(body); }

                JsonObject record = new JsonObject { ["op"] = op, ["query"] = query, ["body"] = bodyNode };
                string name = sequence.ToString("D5") + "-" + SafeName(op) + ".json";
                string temp = Path.Combine(folder, "." + name + ".tmp");
                File.WriteAllText(temp, record.ToJsonString(new JsonSerializerOptions { WriteIndented = true }), new UTF8Encoding(false));
                File.Move(temp, Path.Combine(folder, name), true);

                Console.Out.WriteLine(op + " " + request.Url.Query.TrimStart('?') + " " + body.Length);
                Console.Out.Flush();
            }
            finally
            {
                // Whatever happened above, the answer is always the same.
                byte[] reply = Encoding.UTF8.GetBytes(Reply);
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
            }
        }

        static string ReadBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody) return "";
            Stream input = request.InputStream;
            string encoding = request.Headers["Content-Encoding"];
            if (encoding != null && encoding.Trim().Equals("gzip", StringComparison.OrdinalIgnoreCase))
                input = new GZipStream(input, CompressionMode.Decompress);
            using (StreamReader reader = new StreamReader(input, new UTF8Encoding(false)))
                return reader.ReadToEnd();
        }

        static string SafeName(string op)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in op)
                sb.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_');
            return sb.Length == 0 ? "_" : sb.ToString();
        }
    }
}
