/*
 * Base decorator that makes a tracker the root of a transaction and holds its name, error flag,
 * background flag, and threshold and count stores. The name has two parts: a namespace such as
 * "transaction/http/", and a name taken from the request URL or the wrapped method name. A custom
 * name can override it once. Tracking calls are forwarded to the wrapped tracker with this
 * decorator passed as the root. GetTraceType extends the wrapped tracker's flags with exception,
 * CPU and external-component checks, and subclasses override the naming, metric and trace rules.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Exceptions;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using WelreRel.DotNetAgent.Logging;
using System;

namespace DotNetAgent.Trackers.Decorators
{
    public class RootTrackerDecorator : TrackerDecorator, IRootTracker, ITracker
    {
        private const int RESP_200 = 200;
        /// <summary>
        /// Volatile, so a write from one thread is visible to reads on other threads.
        /// </summary>
        private volatile bool hasError = false;
        protected string sequenceName = string.Empty;
        protected string sequenceNameSpace = string.Empty;
        /// <summary>
        /// Once set to a non-empty value, it takes precedence over sequenceName in SequenceName,
        /// and SetCustomSequenceName cannot change it again.
        /// </summary>
        protected string customSequenceName = string.Empty;
        protected bool isBackgroundTransaction = false; 

        public RootTrackerDecorator(ITracker rootTracker, bool isBackgroundTransaction) : base(rootTracker)
        {
            this.hasError = false;
            this.isBackgroundTransaction = isBackgroundTransaction;
            // Each root gets fresh stores, whose exception and external-component counts
            // GetTraceType reads.
            TraceThresholdData = new CountStore.TraceThresholdData();
            TrackerCountStore = new CountStore.TrackerCountStore();
        }

        public virtual string SequenceName
        {
            get
            {
                // The whole string is lowercased; for example, namespace "transaction/http/" and
                // custom name "Checkout" give "transaction/http/checkout".
                if (!string.IsNullOrEmpty(customSequenceName))
                {
                    return (sequenceNameSpace + customSequenceName).ToLower();
                }
                else
                {
                    return (sequenceNameSpace + sequenceName).ToLower();
                }
            }
        }

        public void SetCustomSequenceName(string transactionName)
        {
            try
            {
                // Only the first non-empty name sticks, and later calls are ignored. Names longer
                // than CUSTOM_TRANSACTION_NAME_MAX_LIMIT are cut to that length.
                if (!string.IsNullOrEmpty(transactionName) && string.IsNullOrEmpty(customSequenceName))
                {
                    customSequenceName = transactionName.Substring(0, Math.Min(transactionName.Length, BasicTypesConstants.CUSTOM_TRANSACTION_NAME_MAX_LIMIT));
                    AgentLogger.Instance.Log.DebugFormat("Setting custom transaction name: {0}", new object[] { transactionName });
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", new object[] { e.ToString() });
            }
        }

        public virtual void SetSequenceName(IConfigurationManager configManager)
        {
            // The config flag and this tracker's own flag choose the namespace: background with
            // the config on gives /bckgrnd/, background with it off gives /non-http/, and anything
            // else gives /http/.
            bool backgroundTransaction = configManager.GetCurrentConfig<IBackgroundTransactionConfig>().BackgroundTransaction;
            string seqNS = "/http/";

            if (!backgroundTransaction && isBackgroundTransaction)
            {
                seqNS = "/non-http/";
            }

            if (backgroundTransaction && isBackgroundTransaction)
            {
                seqNS = "/bckgrnd/";
            }

            sequenceNameSpace = "transaction" + seqNS;

            try
            {
                var httpTracker = rootTracker as BasicTypes.Trackers.http.IHttpTracker;

                if (httpTracker != null)
                {
                    // A null HttpRequest throws here and is caught below, giving
                    // "error-transaction".
                    sequenceName = httpTracker.HttpRequest.RequestUrl;
                    if (configManager.GetCurrentConfig<IAPMApplicationConfig>().NormalizeSeqInAppThread)
                    {
                        Normalize(configManager);
                    }
                }

                if (AgentLogger.Instance.Log.IsDebugEnabled)
                {
                    AgentLogger.Instance.Log.DebugFormat("The uri is {0}", new object[] { sequenceName });
                }
            }
            catch (Exception exception)
            {
                sequenceName = "error-transaction";
                AgentLogger.Instance.Log.CriticalErrorFormat("Exception while creating sequence name. {0}, st : {1}", new object[] { exception.Message, exception.StackTrace });
            }

            if (string.IsNullOrEmpty(sequenceName))
            {
                // Used when the tracker has no HTTP side or the URL was empty.
                sequenceName = rootTracker.Signature.MethodName;
            }

            sequenceName = sequenceName.TrimStart(new char[] { '/' }).ToLower();
        }

        public ITracker Tracker
        {
            get
            {
                return rootTracker;
            }
        }


        public bool IsBackgroundTransaction
        {
            get
            {
                return isBackgroundTransaction;
            }
        }

        public bool HasError
        {
            get
            {
                return hasError;
            }
            set
            {
                hasError = value;
            }
        }

        public IException InnerException
        {
            get;
            set;
        }
        
        public virtual void Normalize(IConfigurationManager configManager)
        {
            // Rewrites sequenceName in place, so it must already hold the URL before this is
            // called.
            sequenceName = SequenceNameNormalizer.Normalize(sequenceName, configManager);
        }

        public string NormalizedUri
        {
            get
            {
                // Only the name part, without the namespace or any custom name.
                return sequenceName.ToLower();
            }
        }

        public ITraceThresholdData TraceThresholdData
        {
            get;
            private set;
        }

        public ITrackerCountStore ComponentCountInfo
        {
            get;
            private set;
        }

        public ITrackerCountStore TrackerCountStore
        {
            get;
            private set;
        }

        public override void TrackComponent(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
            // The argument is ignored, and the wrapped tracker receives this decorator as the
            // root. The same holds for TrackMetric and TrackError.
            this.rootTracker.TrackComponent(this, config);
        }

        public override void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
            this.rootTracker.TrackMetric(this, config);
        }

        public override void TrackError(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
            this.rootTracker.TrackError(this, config);
        }

        public override void ConstructComponent(IAPMApplicationConfig config)
        {
            rootTracker.ConstructComponent(config);
        }

        /// <summary>
        /// Rebuilds the name from the current request without touching the namespace. It does
        /// nothing when there is no request, and it has no method-name fallback.
        /// </summary>
        public void UpdateSequenceName(IConfigurationManager configManager)
        {
            var httpTracker = rootTracker as BasicTypes.Trackers.http.IHttpTracker;

            if (httpTracker != null && httpTracker.HttpRequest != null)
            {
                sequenceName = httpTracker.HttpRequest.RequestUrl;
                if (configManager.GetCurrentConfig<IAPMApplicationConfig>().NormalizeSeqInAppThread)
                {
                    Normalize(configManager);
                }
                
                if (configManager.GetCurrentConfig<IAPMApplicationConfig>().UseRequestUrlEnabled)
                {
                    sequenceName = string.Format("{0}{1}", httpTracker.HttpRequest.VirtualPath, sequenceName);
                }

                sequenceName = sequenceName.TrimStart(new char[] { '/' }).ToLower();
            }
        }

        public override StackTraceTypes GetTraceType(IConfigurationManager configManager)
        {
            StackTraceTypes traceType = rootTracker.GetTraceType(configManager);

            if (configManager == null)
            {
                return traceType;
            }

            IAPMApplicationConfig currentConfig = configManager.GetCurrentConfig<IAPMApplicationConfig>();
            
            IBackgroundTransactionConfig backgroundTransactionConfig = configManager.GetCurrentConfig<IBackgroundTransactionConfig>();
            
            if (currentConfig == null || backgroundTransactionConfig == null)
            {
                return traceType;
            }

            // Extra flags are added only when IsSTEnabled or IsTraceEnabled is on.
            if (!currentConfig.IsSTEnabled && !backgroundTransactionConfig.IsTraceEnabled)
            {
                return traceType;
            }

            if (TraceThresholdData.ExceptionCount > 0L)
            {
                traceType |= StackTraceTypes.HandledException;
            }

            // CPU time is expressed as a percentage of wall time, and the +1 avoids dividing by
            // zero. For example, 300 ms of CPU over 999 ms gives 30.0, which is flagged if
            // CPUTimeThreshold is 30 or less.
            double cpuTime = (base.CPUTime.TotalMilliseconds * 100) / (Duration.TotalMilliseconds + 1);
            
            if (cpuTime >= currentConfig.CPUTimeThreshold)
            {
                traceType |= StackTraceTypes.CPUThreshold;
            }

            // Counts at or above ComponentTraceThreshold add ExtThreshold; for example, a
            // threshold of 10 flags a transaction with exactly 10 external calls.
            if (TraceThresholdData.ExternalComponentCount >= currentConfig.ComponentTraceThreshold)
            {
                traceType |= StackTraceTypes.ExtThreshold;
            }

            return traceType;
        }
    }
}
