/*
 * Database tracker for data-adapter calls. It reads the SQL text, command type and connection
 * string from the adapter's command.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.Trackers.db;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Data;

namespace DotNetAgent.Trackers
{
    public class DataAdapterDbTracker : DbCommandTracker
    {
        public DataAdapterDbTracker(BasicTypes.Sequences.ISequence sequence, IJointPointSignature signature,
                                    IMetricManager metricManger, float sqlTraceT,
                                    bool canCaptureSql, bool parameterised)
                :base(sequence, signature, metricManger, sqlTraceT, canCaptureSql, parameterised)
        {
            // The tracked object comes from the signature. When it is not an IDbDataAdapter, the
            // command fields are left unset and an error is logged.
            IDbDataAdapter dataAdapter = signature.ThisObject as IDbDataAdapter;
            if (dataAdapter != null)
            {
                IDbCommand dbCommand = null;

                // Picks the first non-null command in the order Select, Insert, Update. Only these
                // three commands are checked.
                if (dataAdapter.SelectCommand != null)
                {
                    dbCommand = dataAdapter.SelectCommand;
                }
                else if (dataAdapter.InsertCommand != null)
                {
                    dbCommand = dataAdapter.InsertCommand;
                }
                else if (dataAdapter.UpdateCommand != null)
                {
                    dbCommand = dataAdapter.UpdateCommand;
                }
                else
                {
                    AgentLogger.Instance.Log.Error("Invalid DataAdapter... ");
                }
                if (dbCommand != null)
                {
                    CommandText = dbCommand.CommandText;
                    // The data-library command type is cast to the agent's own enum by its numeric
                    // value.
                    CommandType = (SqlCommandType)dbCommand.CommandType;
                    // A weak reference keeps the tracker from holding the command alive for the
                    // garbage collector.
                    this.dbCommand = new WeakReference(dbCommand);
                    // Logs the threshold only when debug logging and the config's
                    // ProtectedDebugMode are both on.
                    if (WelreRel.DotNetAgent.Logging.AgentLogger.Instance.Log.IsDebugEnabled && DotNetAgent.Instance.ConfigManager.GetCurrentConfig<BasicTypes.Config.IAPMApplicationConfig>().ProtectedDebugMode)  AgentLogger.Instance.Log.DebugFormat("sqlTraceT is {0}.", sqlTraceT);
                    this.sqlTraceT = sqlTraceT;
                    this.canCaptureSql = canCaptureSql;
                    // The connection string is read only when the command has a connection
                    // attached.
                    if (dbCommand.Connection != null) ConnectionString = dbCommand.Connection.ConnectionString;
                }
            }
            else
            {
                AgentLogger.Instance.Log.Error("DataAdapter is null. ThisObject may have been garbage collected.");
            }
        }
    }
}
