/*
 * Times a database command and turns it into response-time metrics, trace data and a caller-info
 * map. The constructor snapshots the command text, type and connection string and keeps only a
 * weak reference to the command. QueryInfo is built lazily from these on first access and cached,
 * and TrackMetric, CallerInfo, GetTraceJsonMap, TrackComponent and CompareTo all read it. Elapsed
 * time above sqlTraceT triggers a stack trace in Finish and adds that trace to the caller info.
 */
using System;
using System.Collections.Generic;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using DotNetAgent.BasicTypes.Trackers.db;
using WelreRel.DotNetAgent.Logging;
using System.Data;
using DotNetAgent.Metrics;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.Trackers.db
{
	public class DbCommandTracker : DefaultTracker, IDbCommandTracker
	{
		protected const string dummyDB = "dummy-db";
		/// <summary>
		/// Threshold in milliseconds, compared with the elapsed time in Finish and CallerInfo; it
		/// stays 0 when the joint point is not an IDbCommand.
		/// </summary>
		protected float sqlTraceT;
		protected bool canCaptureSql;
		/// <summary>
		/// Held weakly so this tracker does not keep the command from being garbage-collected;
		/// QueryInfo reads parameter values through it only while the target is alive.
		/// </summary>
		protected WeakReference dbCommand;
		protected bool parameterised;
		private IQueryInfo queryInfo;

		public DbCommandTracker(ISequence sequence, IJointPointSignature signature, IMetricManager metricManger, float sqlTraceT, bool canCaptureSql,bool parameterised)
			: base(sequence, signature, metricManger)
		{
			// Everything below is skipped when the target is not an IDbCommand, leaving
			// CommandText null, canCaptureSql false and dbCommand null, so QueryInfo stays null
			// and most reporting becomes a no-op.
			var dbCommand = signature.ThisObject as IDbCommand;
			if (dbCommand != null)
			{
				CommandText = dbCommand.CommandText;
				CommandType = (SqlCommandType)dbCommand.CommandType;
				this.dbCommand = new WeakReference(dbCommand);

				this.parameterised = parameterised;

				AgentLogger.Instance.Log.DebugFormat("sqlTraceT is {0}. CommandType {1}", sqlTraceT.ToString(), CommandType.ToString());

				this.sqlTraceT = sqlTraceT;
				this.canCaptureSql = canCaptureSql;

				if (dbCommand.Connection != null)
					ConnectionString = dbCommand.Connection.ConnectionString;
			}
		}

		public string CommandText { get; protected set; }

		public string ConnectionString { get; protected set; }

		public bool IsDbRootTracker { get; protected set; }

		public SqlCommandType CommandType { get; protected set; }

		public IQueryInfo QueryInfo
		{
			get
			{
				// Stays null when no command was captured in the constructor.
				if (queryInfo == null && dbCommand != null)
				{
					// If the command is still alive, its current parameters are copied by name.
					// Once it has been collected, the query info is built from the stored text
					// with no parameters. Either way the result is cached, so later parameter
					// changes are not seen.
					if (dbCommand.IsAlive)
					{
						var originalDbCommand = dbCommand.Target as IDbCommand;
						IDictionary<string, object> parameters = new Dictionary<string, object>();
						if (originalDbCommand != null && originalDbCommand.Parameters != null)
						{
							// Each item is cast to DbParameter, so a collection holding other
							// parameter types throws here, and Dictionary.Add throws if two
							// parameters share a name.
							foreach (System.Data.Common.DbParameter param in originalDbCommand.Parameters)
							{
								parameters.Add(param.ParameterName, param.Value);
							}
						}

						queryInfo = global::DotNetAgent.Trackers.db.QueryInfo.CreateQueryInfo(CommandText, CommandType, parameterised,parameters);
					}
					else
					{
						queryInfo = global::DotNetAgent.Trackers.db.QueryInfo.CreateQueryInfo(CommandText, CommandType, parameterised,null);
					}
				}
				return queryInfo;
			}
			protected set
			{
				queryInfo = value;
			}
		}

		public override void Finish(ITraceThresholdData traceThresholdData)
		{
			traceThresholdData.ExternalComponentCount++;

			base.Finish(traceThresholdData);

			// Elapsed milliseconds are Duration less the time-of-day part of baseTime; the same
			// test in CallerInfo decides whether the captured trace is reported.
			if ((float)(Duration - baseTime.TimeOfDay).TotalMilliseconds > sqlTraceT)
			{
				GenerateStackTrace();
			}
		}

		public override object CallerInfo()
		{
			if (QueryInfo == null)
			{
				AgentLogger.Instance.Log.Info("QueryInfo unavailable");
				return null;
			}

			// Stays null when SQL capture is off, so the caller gets null both then and when no
			// query info exists. Otherwise it holds the query, rows when known, and stacktrace
			// when the threshold was exceeded.
			Dictionary<string, object> sqlStatement = null;
			if (canCaptureSql)
			{
				sqlStatement = new Dictionary<string, object>();
				sqlStatement.Add("query", QueryInfo.Sql);
				if ((float)(Duration - baseTime.TimeOfDay).TotalMilliseconds > sqlTraceT)
				{
					sqlStatement.Add("stacktrace", GetTrace("stacktrace"));
				}
				if (QueryInfo.RecordsAffected > -1)
					sqlStatement.Add("rows", QueryInfo.RecordsAffected);
			}

			return sqlStatement;
		}

		public override void GetTraceJsonMap(IDictionary<string, object> traceDataMap)
		{
			if (QueryInfo == null)
				AgentLogger.Instance.Log.Info("QueryInfo null");
			try
			{
				base.GetTraceJsonMap(traceDataMap);
				// db_opn is a list shared by every tracker writing into the same map; each adds
				// operation/table, such as select/users, only once. If the key holds something
				// other than a List<object>, the as-cast yields null and nothing is added.
				if (!traceDataMap.ContainsKey("db_opn"))
					traceDataMap["db_opn"] = new List<object>();

				List<object> dbOperations = traceDataMap["db_opn"] as List<object>;
				if (dbOperations != null && QueryInfo != null)
				{
					string query = QueryInfo.Operation.ToLower() + "/" + QueryInfo.Table;
					if (!dbOperations.Contains(query))
						dbOperations.Add(query);
				}
			}
			catch (Exception ex)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception at DBCommandTracker GetJsonMap.. {0}, {1}", ex.Message, ex.StackTrace);
			}
		}

		public override void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config)
		{
			if (QueryInfo == null || config == null)
				return;

			// An Int32 return value, as ExecuteNonQuery gives, is taken as the affected row count
			// that CallerInfo later reports.
			if (Signature.ReturnObject != null && Signature.ReturnObject is Int32)
				QueryInfo.SetRecordsAffected((int)Signature.ReturnObject);

			IMetricManager metricManager = MetricsController.ActiveMetricManager;

			// Every command with query info is first recorded under this overall name, with an
			// empty sequence name, before the per-operation metrics.
			string metricName = "db/all/all/" + dummyDB;

			IMetric dbResponseTimeAllAll = metricManager.GetMetric("", metricName,
																	GlobalMetrics.Instance.I_RESPONSE_TIME.MetricData, config);
			dbResponseTimeAllAll.MetricData.RecordData((long)Duration.TotalMilliseconds);

			TrackMetric(rootTracker, QueryInfo, metricManager, config);
		}

		private void TrackMetric(IRootTracker rootTracker, IQueryInfo queryInfo, IMetricManager metricManager, IAPMApplicationConfig config)
		{
			string baseMetricName = string.Empty;
			string metric = string.Empty;
			// A normal SELECT on users gives the base name db/select/all/dummy-db and the metric
			// db/select/users/dummy-db; only the operation is lower-cased. An abnormal query of
			// acceptable length, when ShowAbnormalQueries is on, goes under the select base with
			// the raw SQL as the metric name.
			if (queryInfo.IsQueryNormal)
			{
				baseMetricName = "db/" + queryInfo.Operation.ToLower() + "/all/" + dummyDB;
				metric = "db/" + queryInfo.Operation.ToLower() + "/" + queryInfo.Table + "/" + dummyDB;
			}
			else if (config.ShowAbnormalQueries && queryInfo.IsLengthNormal)
			{
				baseMetricName = "db/select/all/" + dummyDB;
				metric = "db/" + queryInfo.Sql + "/ /" + dummyDB;
				AgentLogger.Instance.Log.ErrorFormat("Query not normalized, {0}", queryInfo.Sql);
			}
			else
			{
				/*
				 * Problem : MySql recommends(would throw exception) to have 768 bytes to write indexed columns of type string
				 * Problem : checked that using StringBuilder to build strings in db instrumentation , not sure how to put queries of type same op and same table firing diff queries with where conditions
				 * Problem : http://stackoverflow.com/questions/7471075/what-is-the-maximum-key-length-index-key-prefix-length-in-mysql
				 * Create very long queries
				 * INSERT INTO Table(`id`,col1,....,col63) VALUES(id1,col1,....,col63),(id2,col1,....,col63),(id2, col1,...col63),(id3, col1, .... col63),(id4,col1,..col63),(id5,col1,..col63).....,(id140,col1,.....,col63);
				 */
			}

			AgentLogger.Instance.Log.Debug("DbCommand.. Sql query is collected..");

			#region record metric for all metric

			// Reached with both names empty when the query is neither normal nor allowed as
			// abnormal; in that case only the overall metric from the public TrackMetric is
			// recorded.
			if (string.IsNullOrEmpty(baseMetricName))
				return;

			IMetricData timeMetricData = metricManager.MetricDataFactory.CreateResponseTimeMetricData("time");
			IMetric dbResponseTimeAll = metricManager.GetMetric("", baseMetricName, timeMetricData, config);

			if (dbResponseTimeAll != null)
			{
				IMetricData metricData = dbResponseTimeAll.MetricData;

				metricData.RecordData((long)Duration.TotalMilliseconds);

				metricManager.GetMetric(dbResponseTimeAll.MetricName, dbResponseTimeAll.MetricData, config);

				IMetricData sqlMetricData = metricManager.MetricDataFactory.CreateResponseTimeMetricData("time");
				IMetric dbResponseTime = metricManager.GetMetric(rootTracker.SequenceName, metric, sqlMetricData, config);

				if (dbResponseTime != null)
				{
					IMetricData sqlData = dbResponseTime.MetricData;

					sqlData.RecordData((long)Duration.TotalMilliseconds);

					metricManager.GetMetric(dbResponseTime.MetricName, dbResponseTime.MetricData, config);
				}
			}
			#endregion
		}

		public override void TrackComponent(IRootTracker rootTracker, IAPMApplicationConfig config)
		{
			try
			{
				if (QueryInfo == null)
					return;

				if (!QueryInfo.IsQueryNormal)
				{
					AgentLogger.Instance.Log.Warn("Ignoring component");
					return;
				}
				base.TrackComponent(rootTracker, config);
			}
			catch (Exception ex)
			{
				AgentLogger.Instance.Log.ErrorFormat("Exception at DBCommandTracker TrackComponent.. {0}, {1}", ex.Message, ex.StackTrace);
			}
		}

		public override string GetFormattedMethodName()
		{
			if (string.IsNullOrEmpty(Signature.MethodName))
			{
				AgentLogger.Instance.Log.Error("Parsing error.. Method name is empty.");
				return base.GetFormattedMethodName();
			}

			string methodName = ParseMethodName(Signature.MethodName);
			if (string.IsNullOrEmpty(methodName))
				methodName = Signature.MethodName;

			System.Text.StringBuilder formattedMethod = new System.Text.StringBuilder();
			// Checks the backing field, not the property, so operation and table appear only if
			// QueryInfo was already built, giving for example SqlCommand.ExecuteReader() SELECT -
			// users.
			if (queryInfo != null)
				formattedMethod.AppendFormat("{0}() {1} - {2}", methodName, QueryInfo.Operation, QueryInfo.Table);
			else
				formattedMethod.AppendFormat("{0}()", methodName);

			TimeSpan elapsedTime = GetExclusiveDuration();
			// Averages use integer division, so 250 ms over 3 recursions shows Avg 83 ms.
			long time = (long)(elapsedTime - baseTime.TimeOfDay).TotalMilliseconds;
			if (RecursiveCount > 1)
				formattedMethod.AppendFormat(" [{0} Recursions - Avg {1} ms]", RecursiveCount, (time / RecursiveCount));
			if (LoopCount > 1)
				formattedMethod.AppendFormat(" [{0} Times - Avg {1} ms]", LoopCount, (time / LoopCount));

			return formattedMethod.ToString();
		}

		private string ParseMethodName(string p)
		{
			string parsedMethodName = string.Empty;
			if (string.IsNullOrEmpty(p))
			{
				AgentLogger.Instance.Log.Error("Parsing error.. Method name is empty.");
				return parsedMethodName;
			}

			//System.Data.SqlClient.SqlCommand.ExecuteScalar
			string[] splitString = p.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
			// Needs at least three parts. System.Data.SqlClient.SqlCommand.ExecuteScalar yields
			// SqlCommand.ExecuteScalar, while SqlCommand.ExecuteScalar yields empty and the caller
			// falls back to the full name.
			if ((splitString.Length - 2) > 0)
			{
				string firstString = splitString[splitString.Length - 1];
				string secondString = splitString[splitString.Length - 2];
				parsedMethodName = secondString + "." + firstString;
			}

			return parsedMethodName;
		}

		public override void Release()
		{
			base.Release();
		}

		public override bool CompareTo(ITracker tracker)
		{
			var dbCommandTracker = tracker as IDbCommandTracker;

			var valid = base.CompareTo(tracker);
			if (valid)
			{
				// When both sides have query info, the trackers also differ by operation or table;
				// if either lacks it, the base comparison alone decides.
				if (QueryInfo != null && dbCommandTracker != null && dbCommandTracker.QueryInfo != null)
				{
					if (QueryInfo.Operation != dbCommandTracker.QueryInfo.Operation
						|| QueryInfo.Table != dbCommandTracker.QueryInfo.Table)
						valid = false;
				}
			}

			return (base.CompareTo(tracker) && valid);
		}

		public override void IncrementTrackerCount(ITrackerCountData trackerCountData)
		{
			base.IncrementTrackerCount(trackerCountData);

			trackerCountData.SqlCount++;
		}
	}
}
