namespace DotNetAgent.Util.Cloud
{
    /// <summary>
    /// A cloud is detected only when a detection strategy is set and its probe succeeds.
    /// </summary>
    public abstract class CloudEnvironment 
    {
        protected CloudDetectionStrategyBase detectionStrategy;

        public string Name { get; protected set; }
        public string InstanceName { get; protected set; }
        public CloudEnvironment()
        {
            Name = "WINDOWS";
            detectionStrategy = null;
           
        }

        public virtual bool IsValidEnvironment()
        {
            return (detectionStrategy == null ? false : detectionStrategy.IsValid());
        }
        /// <summary>
        /// Probes again before fetching, so each call makes two requests; returns null when the
        /// environment is not detected.
        /// </summary>
        public virtual string GetInstanceId(string instanceMetaDataUrl)
        {
            if (IsValidEnvironment())
                return detectionStrategy.GetHttpResponse(instanceMetaDataUrl);
            return null;
        }
    }   
}
