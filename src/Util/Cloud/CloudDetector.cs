/*
 * Picks the first environment, AWS then Azure, whose detection succeeds and answers host questions
 * from it, falling back to "WINDOWS" and the DNS host name. Constructing a detector builds both
 * environments, and each one probes its metadata service over HTTP.
 */
using System;
using System.Collections.Generic;
using DotNetAgent.Util.Cloud;
using System.Net;
using DotNetAgent.Util;

namespace DotNetAgent.Util.Cloud
{
    public class CloudDetector : IDisposable
    {
        private List<CloudEnvironment> cloudEnvironments;
        private CloudEnvironment currentEnvironment;

        public CloudDetector()
        {
            cloudEnvironments = new List<CloudEnvironment> { new AWSCloudEnvironment(), new AzureCloudEnvironment()};
            // Find returns null when neither is valid; each IsValidEnvironment here makes a fresh
            // HTTP request.
            currentEnvironment = cloudEnvironments.Find(p => p.IsValidEnvironment());
        }
        public string GetHostIdentifier()
        {
            var defaultEnv = "WINDOWS";
            return currentEnvironment == null ? defaultEnv : (currentEnvironment.Name ??defaultEnv);
        }

        public string GetHostName()
        {
            var defaultHostName = Dns.GetHostName();
            return currentEnvironment == null ? defaultHostName : (currentEnvironment.InstanceName ?? defaultHostName);
        }

        /// <summary>
        /// After disposal, the getters return the defaults "WINDOWS" and the DNS host name.
        /// </summary>
        public void Dispose()
        {
            currentEnvironment = null;
            cloudEnvironments.Clear();
        }
    }
}
