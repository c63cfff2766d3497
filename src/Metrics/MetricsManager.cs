/*
 * Keeps the metrics collected during one reporting cycle in two concurrent dictionaries: one for
 * metrics named "apdex", keyed by namespace, and one for all others, keyed by the full name
 * string. Request threads call GetMetric to find or create a metric and UpdateMetric to merge
 * incoming data into an existing one. A sender calls Communicate or GetMetricsToSend to collect
 * every metric, then Clear to start the next cycle. The general store is capped at the configured
 * bucket size and the apdex store at three quarters of it, and creations past a cap return null.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Protocol;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DotNetAgent.Metrics
{
    public class MetricsManager : IMetricManager, IAgentCommunicator
    {
        public MetricsManager()
        {
            MetricDataFactory = new MetricData.MetricDataFactory();
        }

        #region Properties

        /// <summary>
        /// Set on the first capacity refusal and reset only by Clear, so later refusals in the
        /// cycle skip the warning and the overflow metric.
        /// </summary>
        private volatile bool isMetricStoreLimitReached = false;
        private volatile bool isApdexMetricStoreLimitReached = false;

        // metric dictionary; request threads add to it while the sender thread reads and clears it
        private volatile ConcurrentDictionary<string, IMetric> metricDictionary = new ConcurrentDictionary<string, IMetric>(Environment.ProcessorCount, 100);
        /// <summary>
        /// Apdex metrics are keyed by namespace only, so two apdex metrics with the same namespace
        /// share one entry.
        /// </summary>
        private volatile ConcurrentDictionary<string, IMetric> metricDictionaryForApdex = new ConcurrentDictionary<string, IMetric>(Environment.ProcessorCount, 100);

        #endregion Properties

        #region IMetricManager methods

        public IList<IMetric> Metrics
        {
            // Returns a copy, so callers can iterate while other threads keep adding.
            get { return new List<IMetric>(metricDictionary.Values); }
        }

        public IList<IMetric> MetricsForApdex
        {
            get { return new List<IMetric>(metricDictionaryForApdex.Values); }
        }

        public int MetricsCount
        {
            get { return metricDictionary.Count; }
        }

        public int MetricsForApdexCount
        {
            get { return metricDictionaryForApdex.Count; }
        }

        public IMetricDataFactory MetricDataFactory { get; private set; }

        /// <summary>
        /// Gets the metric if the metric is present else create and return a new metric
        /// </summary>
        public IMetric GetMetric(IMetric metric, IAPMApplicationConfig config)
        {
            return GetMetric(metric.MetricName, metric.MetricData, config);
        }

        /// <summary>
        /// Returns the stored metric, or a new one wrapping metricData when absent. Returns null
        /// when the store is full or an exception is caught and logged.
        /// </summary>
        public IMetric GetMetric(IMetricNameHolder metricName, IMetricData metricData, IAPMApplicationConfig config)
        {
            IMetric metricResult = null;
            try
            {
                bool isFound = false;
                if (metricName.Name.Equals("apdex"))
                {
                    isFound = metricDictionaryForApdex.TryGetValue(metricName.NameSpace, out metricResult);
                    if(metricResult == null)
                    {
                        // Passing update as false makes the full-store check apply, so a lookup at
                        // capacity creates nothing.
                        metricResult = CreateApdexMetric(metricName, metricData, false, config);
                    }
                }
                else
                {
                    isFound = metricDictionary.TryGetValue(metricName.ToString(), out metricResult);
                    if (metricResult == null)
                    {
                        metricResult = CreateMetric(metricName, metricData, false, config);
                    }
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in GetMetric. {0}", e.Message);
                AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace.ToString());
            }
            return metricResult;
        }


        public IMetric GetMetric(string nameSpace, string name, IMetricData metricData, IAPMApplicationConfig config)
        {
            return GetMetric(new MetricNameHolder(nameSpace, name), metricData, config);
        }

        /// <summary>
        /// Unlike GetMetric, a found metric absorbs metricData: apdex data merges through
        /// ICompositeMetricData, background data through the apdex interface when the stored data
        /// implements it, and everything else through the response-time interface. When no metric
        /// exists, a new one is built around the incoming data.
        /// </summary>
        public IMetric UpdateMetric(IMetricNameHolder metricName, IMetricData metricData, IAPMApplicationConfig config)
        {
            IMetric retMetric = null;
            try
            {
                bool isFound = false;
                if (metricName.Name == "apdex")
                {
                    isFound = metricDictionaryForApdex.TryGetValue(metricName.NameSpace, out retMetric);
                    if (retMetric == null)
                    {
                        retMetric = CreateApdexMetric(metricName, metricData, true, config);
                    }
                    else
                    {
                        UpdateCompositeMetric(metricData, retMetric.MetricData);
                    }
                }
                else if(metricName.Name == "bckgrnd")
                {
                    isFound = metricDictionary.TryGetValue(metricName.ToString(), out retMetric);
                    if (retMetric == null)
                    {
                        retMetric = CreateMetric(metricName, metricData, true, config);
                    }
                    else if (retMetric.MetricData is IApdexMetricData)
                    {
                        (retMetric.MetricData as IApdexMetricData).UpdateMetricData(metricData as IApdexMetricData);
                    }
                    else
                    {
                        UpdateCompositeMetric(metricData, retMetric.MetricData);
                    }
                }
                else
                {
                    // For all other names the stored data is merged as IResponseTimeMetricData. If
                    // it is not one, the call on the null cast result throws, the catch logs it,
                    // and the found metric is returned unmerged.
                    isFound = metricDictionary.TryGetValue(metricName.ToString(), out retMetric);
                    if (retMetric == null)
                    {
                        retMetric = CreateMetric(metricName, metricData, true, config);
                    }
                    else
                    {
                        (retMetric.MetricData as IResponseTimeMetricData).UpdateMetricData(metricData as IResponseTimeMetricData);
                    }
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in UpdateMetric. {0}", e.Message);
                AgentLogger.Instance.Log.ErrorFormat("st: {0}", e.StackTrace.ToString());
            }
            return retMetric;
        }

        private void UpdateCompositeMetric(IMetricData source, IMetricData destination)
        {
            var dest = destination as ICompositeMetricData;
            // The merge happens only when both sides are composite; any other pairing is skipped
            // without logging.
            if(dest != null && source is ICompositeMetricData)
            {
                dest.UpdateMetricData(source as ICompositeMetricData);
            }
        }

        /// <summary>
        /// Searches the apdex store only, by namespace, and returns null when absent.
        /// </summary>
        public IMetric FindMetric(string seqName)
        {
            IMetric metric = null;
            metricDictionaryForApdex.TryGetValue(seqName, out metric);
            return metric;
        }

        #endregion IMetricManager methods

        #region Metric Helper methods

        private IMetric CreateApdexMetric(IMetricNameHolder metricName, IMetricData metricData, bool update, IAPMApplicationConfig config)
        {
            // The two checks work together: a lookup is refused when the count equals the cap, and
            // any caller is refused once the count exceeds it. With a bucket size of 100 the cap
            // is 75; an update at 75 still adds, taking the store to 76, after which every
            // creation returns null.
            if(IsApdexMetricStoreSizeFull(update, config))
            {
                return null;
            }
            if (metricDictionaryForApdex.Count > GetApdexOverFlowBucketSize(config.MetricStoreBucketSize))
                return null;
            IMetric metric = new Metric(metricName, metricData);
            // An entry another thread stored first is kept, and that one is returned.
            return metricDictionaryForApdex.GetOrAdd(metricName.NameSpace, metric);
        }
        private IMetric CreateMetric(IMetricNameHolder metricName, IMetricData metricData, bool update, IAPMApplicationConfig config)
        {
            if (IsMetricStoreSizeFull(update, config))
            {
                return null;
            }
            // The general store follows the same pattern with the bucket size itself. The overflow
            // entry added on the first refusal takes the count one past the size, after which this
            // check turns every creation away.
            if (metricDictionary.Count > config.MetricStoreBucketSize)
                return null;
            IMetric metric = new Metric(metricName, metricData);
            return metricDictionary.GetOrAdd(metricName.ToString(), metric);
        }

        private bool IsMetricStoreSizeFull(bool update, IAPMApplicationConfig config)
        {
            bool retVal = false;
            // Only an exact match with the bucket size on a non-update call counts as full. The
            // first such call logs a warning and stores the overflow metric by indexer, replacing
            // any entry under the same key.
            if (metricDictionary.Count == config.MetricStoreBucketSize && !update)
            {
                if (!isMetricStoreLimitReached)
                {
                    AgentLogger.Instance.Log.WarnFormat("Metrics not created..! metric store capacity Reached. {0}", metricDictionary.Count.ToString());
                    isMetricStoreLimitReached = true;
                    IMetric metric = CreateOverFlowMetric(MetricDataFactory.CreateResponseTimeMetricData("time"));
                    metricDictionary[metric.MetricName.ToString()] = metric;
                }
                retVal = true;
            }
            return retVal;
        }
        private bool IsApdexMetricStoreSizeFull(bool update, IAPMApplicationConfig config)
        {
            bool retVal = false;
            if(metricDictionaryForApdex.Count == GetApdexOverFlowBucketSize(config.MetricStoreBucketSize) && !update)
            {
                if (!isApdexMetricStoreLimitReached)
                {
                    AgentLogger.Instance.Log.WarnFormat("Metrics not created..! metric store for Apdex capacity Reached. {0}", metricDictionaryForApdex.Count.ToString());
                    isApdexMetricStoreLimitReached = true;
                }
                retVal = true;
            }
            return retVal;
        }
        private int GetApdexOverFlowBucketSize(int metricStoreBucketSize)
        {
            // Three quarters of the bucket size, rounded to the nearest integer with ties to even:
            // 1000 gives 750, and 10 gives 7.5, which becomes 8.
            return Convert.ToInt32(metricStoreBucketSize * 0.75f);
        }
        private IMetric CreateOverFlowMetric(IMetricData metricData)
        {
            // The fixed name and namespace give the overflow entry the same key each time it is
            // created.
            string name = "db/0verf10w//";
            string nameSpace = "0verf10w";
            return new Metric(new MetricNameHolder(nameSpace, name), metricData);
        }

        #endregion Metric Helper methods

        #region IAgentCommunicator

        public List<IProtocolWriter> GetMetricsToSend()
        {
            DateTime st = DateTime.Now;
            // Capacity is sized from both counts read before enumeration. Entries added meanwhile
            // may or may not appear, since ConcurrentDictionary enumeration neither locks nor
            // throws on concurrent change.
            List<IProtocolWriter> metricsToSend = new List<IProtocolWriter>(metricDictionary.Count+metricDictionaryForApdex.Count);

            // Apdex metrics are listed before all others.
            foreach (KeyValuePair<string, IMetric> pair in metricDictionaryForApdex)
            {
                metricsToSend.Add(pair.Value);
            }
            foreach (KeyValuePair<string, IMetric> pair in metricDictionary)
            {
                metricsToSend.Add(pair.Value);
            }
            AgentLogger.Instance.Log.DebugFormat("GetMetricsToSend no.of metrics.. {0}", metricsToSend.Count);
            DateTime et = DateTime.Now;
            AgentLogger.Instance.Log.DebugFormat("GetMetricsToSend time taken {0}", (et - st).TotalMilliseconds);
            return metricsToSend;
        }

        public List<IProtocolWriter> Communicate()
        {
            return GetMetricsToSend();
        }

        public void Clear()
        {
            if(metricDictionary.Count > 0 || metricDictionaryForApdex.Count > 0)
                AgentLogger.Instance.Log.DebugFormat("Clearing metrics. metric {0}, metricApdex {1}", metricDictionary.Count, metricDictionaryForApdex.Count);

            // Clearing both stores and both flags starts a fresh cycle, so capacity warnings and
            // the overflow metric can occur again.
            metricDictionary.Clear();
            metricDictionaryForApdex.Clear();
            isMetricStoreLimitReached = false;
            isApdexMetricStoreLimitReached = false;
        }

        public bool CanCommunicate
        {
            get
            {
                // True whenever either store holds at least one metric, including the overflow
                // entry.
                return metricDictionary.Count > 0 || metricDictionaryForApdex.Count > 0;
            }
        }

        /// <summary>
        /// Operation Name for identifying the server call
        /// </summary>
        public string Operation
        {
            get
            {
                return "data";
            }
        }

        
	    #endregion IAgentCommunicator
    }

}
