/*
 * Tracks a database connection call. It records the connection string when the target is an
 * IDbConnection and reports metrics only when it is the root tracker. It labels itself by class
 * and method plus host, and counts itself as a SQL connection.
 */
using System;
using System.Data;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using DotNetAgent.BasicTypes.Trackers.db;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Trackers.db
{
	public class DbConnectionTracker : DefaultTracker, IDbConnectionTracker
	{
		public DbConnectionTracker(ISequence sequence, IJointPointSignature signature, IMetricManager metricManager)
			: base(sequence, signature, metricManager)
		{
			var dbConnection = signature.ThisObject as IDbConnection;
			if (dbConnection != null)
			{
				if (dbConnection != null)
					ConnectionString = dbConnection.ConnectionString;
			}
		}

		public string ConnectionString { get; private set; }

		public override void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config)
		{
			// A connection call nested under another tracker adds no metrics of its own; only a
			// root connection tracker passes through to the base.
			if (IsRootTracker)
			{
				base.TrackMetric(rootTracker, config);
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
			formattedMethod.Append(methodName);
			// The host comes from the base ConnectionInfo, giving for example SqlConnection.Open
			// [host1], or just SqlConnection.Open when no host is known.
			if (ConnectionInfo != null && !string.IsNullOrEmpty(ConnectionInfo.Host))
			{
				formattedMethod.Append(" [" + ConnectionInfo.Host + "]");
			}
	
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

			string[] splitString = p.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
			// Same rule as for commands: the last two dot-separated parts, or empty for fewer than
			// three parts so the caller keeps the full name.
			if ((splitString.Length - 2) > 0)
			{
				string firstString = splitString[splitString.Length - 1];
				string secondString = splitString[splitString.Length - 2];
				parsedMethodName = secondString + "." + firstString;
			}
			return parsedMethodName;
		}

		public override void IncrementTrackerCount(ITrackerCountData trackerCountData)
		{
			base.IncrementTrackerCount(trackerCountData);

			// Adds to SqlConnectionCount on top of whatever the base count records.
			trackerCountData.SqlConnectionCount++;
		}
	}
}
