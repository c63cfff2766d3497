/*
 * Base for a cloud environment: a subclass sets Name and a detection strategy, and
 * IsValidEnvironment delegates to that strategy. GetInstanceId fetches a URL only after detection
 * succeeds, so each call costs a detection request plus the fetch. Without a strategy, the
 * environment is never valid and GetInstanceId returns null.
 */
namespace DotNetAgent.Util.Cloud
{
    public abstract class CloudEnvironment 
    {
        protected CloudDetectionStrategyBase detectionStrategy;

        /// <summary>
        /// The metadata service address, 169.254.169.254 unless the environment variable
        /// APMINSIGHT_CLOUD_METADATA_HOST names another host (and port).
        /// </summary>
        protected static string MetadataHost
        {
            get
            {
                // Read on every access, so each environment picks up the variable as it is when
                // its constructor builds its URLs.
                string host = AgentUtility.GetEnvironmentVariable("APMINSIGHT_CLOUD_METADATA_HOST");
                return string.IsNullOrEmpty(host) ? "169.254.169.254" : host;
            }
        }

        public string Name { get; protected set; }
        public string InstanceName { get; protected set; }
        public CloudEnvironment()
        {
            // Runs before the subclass constructor, which then overwrites Name and the strategy.
            Name = "WINDOWS";
            detectionStrategy = null;
           
        }

        public virtual bool IsValidEnvironment()
        {
            return (detectionStrategy == null ? false : detectionStrategy.IsValid());
        }
        public virtual string GetInstanceId(string instanceMetaDataUrl)
        {
            if (IsValidEnvironment())
                return detectionStrategy.GetHttpResponse(instanceMetaDataUrl);
            return null;
        }
    }   
}
