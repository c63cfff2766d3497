/*
 * Wraps a database command or connection tracker as the root of a transaction, so that a database
 * call can be named and reported as its own transaction. SetSequenceName picks a namespace from
 * the background-transaction config and this tracker's own flag, and takes the name from the
 * wrapped tracker's method name. In the background case it also marks the decorator as having a
 * metric to report. TrackMetric then records duration, and CPU time when enabled, into the global
 * background composite and into a per-transaction metric before handing itself to the wrapped
 * tracker. GetTraceType adds a threshold flag for slow calls.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.db;
using DotNetAgent.Metrics;
using WelreRel.DotNetAgent.Logging;
using System;
namespace DotNetAgent.Trackers.Decorators
{
	public class DbRootTrackerDecorator : RootTrackerDecorator
	{
		protected const string dummyDB = "dummy-db";

		/// <summary>
		/// Set only in the background case of SetSequenceName or through the property. While it is
		/// false, TrackMetric does nothing at all, not even forwarding to the wrapped tracker.
		/// </summary>
		private bool hasMetricToReport;

		public override string SequenceName
		{
			get
			{
				// Unlike the base getter, this neither lowercases nor consults customSequenceName.
				// SetSequenceName already lowercases sequenceName.
				return base.sequenceNameSpace + base.sequenceName;
			}
		}

		public override bool HasMetricToReport
		{
			get
			{
				return this.hasMetricToReport;
			}
			set
			{
				this.hasMetricToReport = value;
			}
		}

		public DbRootTrackerDecorator(IDbCommandTracker rootTracker, bool isBackgroundTransaction) : base(rootTracker, isBackgroundTransaction)
		{
			if (AgentLogger.Instance.Log.IsInfoEnabled)
			{
				AgentLogger.Instance.Log.Info("DbRootTrackerDecorator created for DbCommand.");
			}
		}

		public DbRootTrackerDecorator(IDbConnectionTracker rootTracker, bool isBackgroundTransaction) : base(rootTracker, isBackgroundTransaction)
		{
			if (AgentLogger.Instance.Log.IsInfoEnabled)
			{
				AgentLogger.Instance.Log.Info("DbRootTrackerDecorator created for DbConnection.");
			}
		}

		public override void SetSequenceName(IConfigurationManager configManager)
		{
			try
			{
				// A background tracker gets /bckgrnd/ when the config enables background
				// transactions and /non-http/ otherwise, and a foreground one keeps /http/. For
				// example, config false with the flag true gives "transaction/non-http/".
				bool backgroundTransaction = configManager.GetCurrentConfig<IBackgroundTransactionConfig>().BackgroundTransaction;
				string seqNS = "/http/";
				if (!backgroundTransaction && this.isBackgroundTransaction)
				{
					seqNS = "/non-http/";
				}
				if (backgroundTransaction && this.isBackgroundTransaction)
				{
					seqNS = "/bckgrnd/";
					this.hasMetricToReport = true;
				}
				base.sequenceNameSpace = "transaction" + seqNS;
				base.sequenceName = base.rootTracker.Signature.MethodName;
				// Leading slashes are trimmed and the name is lowercased, so a method name
				// "/GetOrders" becomes "getorders".
				base.sequenceName = base.sequenceName.TrimStart(new char[] { '/' }).ToLower();
			}
			catch (Exception exception)
			{
				// Failures are only logged, so the namespace and name keep whatever was assigned
				// before the throw.
				AgentLogger.Instance.Log.CriticalErrorFormat("Exception while creating sequence name in dbcommand decorator. {0}", new object[] { exception.Message });
			}
		}

		public override void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config)
		{
			if (this.hasMetricToReport)
			{
				this.TrackBackgroundMetric(rootTracker, config);
				// The decorator itself, not the rootTracker argument, is passed on as the root.
				base.rootTracker.TrackMetric(this, config);
			}
		}

		private void TrackBackgroundMetric(IRootTracker rootTracker, IAPMApplicationConfig config)
		{
			try
			{
				IMetricManager activeMetricManager = MetricsController.ActiveMetricManager;
				// The 'as' cast yields null for any other data type, which skips the global
				// recording below.
				ICompositeMetricData compositeMetricData = activeMetricManager.GetMetric(GlobalMetrics.Instance.I_BG_COMPOSITE, config).MetricData as ICompositeMetricData;
				bool cPUTimeCaptureEnabled = DotNetAgent.Instance.ConfigManager.GetCurrentConfig<IAPMApplicationConfig>().CPUTimeCaptureEnabled;
				if (compositeMetricData != null)
				{
					compositeMetricData.RecordData((long)base.Duration.TotalMilliseconds);
					if (AgentLogger.Instance.Log.IsDebugEnabled)
					{
						AgentLogger.Instance.Log.DebugFormat("Global bgMetricData recorded... {0}", new object[] { compositeMetricData.ToString() });
					}
					// CPU time is added only for a tracker with no parent, and only when the
					// application config enables CPU capture.
					if (this.ParentTracker == null & cPUTimeCaptureEnabled && compositeMetricData != null)
					{
						compositeMetricData.RecordPerformanceData(BasicTypes.PerformanceTypeEnum.cputime, (long)base.CPUTime.TotalMilliseconds);
					}
				}
				// Background data wrapped as composite data is handed to GetMetric as the data for
				// this transaction's metric under the "bckgrnd" segment.
				IMetricData metricData = activeMetricManager.MetricDataFactory.CreateBackgroundMetricData("bckgrnd");
				metricData = activeMetricManager.MetricDataFactory.CreateCompositeMetricData("bckgrnd", metricData as IApdexMetricData);
				IMetric transactionMetric = activeMetricManager.GetMetric(rootTracker.SequenceName, "bckgrnd", metricData, config);
				if (transactionMetric != null)
				{
					IMetricData transactionMetricData = transactionMetric.MetricData;
					transactionMetricData.RecordData((long)base.Duration.TotalMilliseconds);
					if (AgentLogger.Instance.Log.IsDebugEnabled)
					{
						AgentLogger.Instance.Log.DebugFormat("MetricData recorded... {0}", new object[] { transactionMetricData.ToString() });
					}
					if (this.ParentTracker == null & cPUTimeCaptureEnabled && transactionMetricData != null)
					{
						(transactionMetricData as ICompositeMetricData).RecordPerformanceData(BasicTypes.PerformanceTypeEnum.cputime, (long)base.CPUTime.TotalMilliseconds);
					}
					activeMetricManager.GetMetric(transactionMetric.MetricName, transactionMetric.MetricData, config);
				}
				if (AgentLogger.Instance.Log.IsDebugEnabled)
				{
					AgentLogger.Instance.Log.Debug("Track background metric in db decorator ended");
				}
			}
			catch (Exception exception)
			{
				// Errors are logged and swallowed, so TrackMetric still forwards to the wrapped
				// tracker afterwards.
				AgentLogger.Instance.Log.ErrorFormat("Exception in GetMetric. {0}", new object[] { exception.Message });
				AgentLogger.Instance.Log.ErrorFormat("st: {0}", new object[] { exception.StackTrace.ToString() });
			}
		}

		/// <summary>
		/// Empty override, so database root names are never normalized.
		/// </summary>
		public override void Normalize(IConfigurationManager configManager)
		{
		}

		public override StackTraceTypes GetTraceType(IConfigurationManager configManager)
		{
			StackTraceTypes traceType = base.GetTraceType(configManager);
			if (base.rootTracker == null || configManager == null)
			{
				return traceType;
			}
			IBackgroundTransactionConfig backgroundTransactionConfig = configManager.GetCurrentConfig<IBackgroundTransactionConfig>();
			if (backgroundTransactionConfig != null && backgroundTransactionConfig.IsTraceEnabled)
			{
				// Only the background trace settings are consulted, whatever the tracker's own
				// flag. For example, a 900 ms call with TraceThreshold 500 adds RTThreshold to the
				// base flags.
				if (base.Duration.TotalMilliseconds > backgroundTransactionConfig.TraceThreshold)
				{
					traceType |= StackTraceTypes.RTThreshold;
				}
			}
			return traceType;
		}
	}
}
