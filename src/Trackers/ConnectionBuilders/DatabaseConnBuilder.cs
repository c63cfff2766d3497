/*
 * Derives the host and port of a database call from its connection string and marks the call as
 * external. BuildServer runs SetServerDetails. That method lowercases the string, splits it with
 * ParseConnectionString and picks a host key and a port. It then refines both through
 * ResolveHostName and passes them to SetConnectionInfo. BuildComponent relabels the call as
 * AZURE_SQL only when ConnectionInfo already holds a host with the matching suffix.
 */
using System;
using System.Collections.Specialized;
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class DatabaseConnBuilder : ConnectionInfoBuilder
    {
        private string connectionString = string.Empty;

        public DatabaseConnBuilder(IJointPointSignature signature, string connectionString) : base(signature)
        {
            this.IsExternal = true;
            this.connectionString = connectionString;
        }

        public override void BuildServer()
        {
            try
            {
                this.SetServerDetails();
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at BuildServer in DatabaseConnBuilder : {0}", ex.Message);
            }
        }

        public override void BuildComponent()
        { 
            base.BuildComponent();

            if (this.ConnectionInfo != null && !string.IsNullOrEmpty(this.ConnectionInfo.Host) && this.ConnectionInfo.Host.EndsWith(".database.windows.net"))
            {
                this.ComponentName = "AZURE_SQL";
            }
        }

        private void SetServerDetails()
        {
            try
            {
                string hostName = "UnknownHost";
                int port = TrackerConstants.DEFAULT_PORT;
                if (!string.IsNullOrEmpty(this.connectionString))
                {
                    // Lowercasing the whole string makes key lookups uniform, but it also
                    // lowercases every value, so the host reaches SetConnectionInfo in lower case.
                    StringDictionary kvp = ParseConnectionString(this.connectionString.ToLower());
                    if (kvp != null && kvp.Count > 0)
                    {
                        string database = string.Empty;
                        if (kvp.ContainsKey("database"))
                            database = kvp["database"];
                        else if (kvp.ContainsKey("initial catalog"))
                            database = kvp["initial catalog"];

                        string user_id = string.Empty;
                        if (kvp.ContainsKey("user id"))
                            user_id = kvp["user id"];

                        // Host keys are tried in a fixed order and the first one present wins, so
                        // "server" beats "data source" when both appear.
                        if (kvp.ContainsKey("server"))
                            hostName = kvp["server"];
                        else if (kvp.ContainsKey("data source"))
                            hostName = kvp["data source"];
                        else if (kvp.ContainsKey("node"))
                            hostName = kvp["node"];
                        else if (kvp.ContainsKey("nodes"))
                            hostName = kvp["nodes"];
                        else if (kvp.ContainsKey("servers"))
                            hostName = kvp["servers"];
                        else if (kvp.ContainsKey("contact points"))
                            hostName = kvp["contact points"];

                        // A non-numeric port value makes Convert.ToInt32 throw; the catch below
                        // logs it and SetConnectionInfo is never reached.
                        if (kvp.ContainsKey("port"))
                            port = Convert.ToInt32(kvp["port"]);
                    }
                }
                int resolvedPort = 0;
                hostName = ResolveHostName(hostName, out resolvedPort);
                // A port found after a comma in the host overrides the "port" key, as 1433 does in
                // "myhost,1433"; zero means no such port was found.
                port = resolvedPort != 0 ? resolvedPort : port;
                this.SetConnectionInfo(hostName, port);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception at ParseConnectionString : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Strips an instance name after a backslash, a prefix before a colon and a port after a
        /// comma. For example, "tcp:myhost,1433" splits on ':' into "myhost,1433", then on ',' into
        /// "myhost" with port 1433. "myhost\sqlexpress" becomes "myhost".
        /// </summary>
        private string ResolveHostName(string hostName, out int port)
        {
            port = 0;
            string resolvedHostName = hostName;
            try
            {
                string[] srvInstanceArr = hostName.Split('\\');
                resolvedHostName = srvInstanceArr[0];
                string[] srvDetailsArr = hostName.Split(':');
                if (srvDetailsArr.Length > 1)
                    resolvedHostName = srvDetailsArr[1];
                // The comma port form is read with or without a colon prefix: "myhost,1433" gives
                // "myhost" and 1433.
                string[] ipPortArr = resolvedHostName.Split(',');
                resolvedHostName = ipPortArr[0];
                if (ipPortArr.Length > 1)
                {
                    // A port that fails to parse leaves port at zero, so the caller keeps its own
                    // value.
                    Int32.TryParse(ipPortArr[1], out port);
                }
            }
            catch { }
            return resolvedHostName;
        }

        /// <summary>
        /// Splits on ';' and then only on the first '=', so a value may itself contain '='.
        /// Segments without '=' are skipped, including the empty one after a trailing ';'.
        /// </summary>
        private StringDictionary ParseConnectionString(string connectionString)
        {
            StringDictionary kvp = null;
            if (!string.IsNullOrEmpty(connectionString))
            {
                string[] segments = connectionString.Split(';');
                if (segments != null && segments.Length > 0)
                {
                    kvp = new StringDictionary();
                    foreach (string arg in segments)
                    {
                        string[] keyVal = arg.Split(new char[] { '=' }, 2);
                        if (keyVal.Length > 1)
                            kvp.Add(keyVal[0].Trim(), keyVal[1].Trim());
                    }
                }
            }
            return kvp;
        }
    }
}
