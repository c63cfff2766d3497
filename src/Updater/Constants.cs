/*
 * Defines the updater's integer status codes, which GetLastError returns and UpdateInfo saves as
 * update.status, together with a retry limit, regional download hosts, and the path and URL forms
 * of the agent package.
 */
namespace DotNetAgent.Updater
{
    public class Constants
    {
        public const int ERROR_ALREADY_EXISTS = 183;

        public const int ERROR_SUCCESS = 0;
        public const int ERROR_DOWNLOAD_FAILED = 2;
        public const int ERROR_INVALID_COMMAND = 1;
        public const int ERROR_ROLLBACK_FAILED = 3;
        public const int ERROR_UPDATE_FAILED = 4;

        public const int MAX_RETRY_ATTEMPTS = 3;

        public const string STATICDOWNLOADS_US = "downloads-us.example";
        public const string STATICDOWNLOADS_EU = "downloads-eu.example";
        public const string STATICDOWNLOADS_CN = "downloads-cn.example";
        public const string STATICDOWNLOADS_IN = "downloads-in.example";
        public const string STATICDOWNLOADS_AU = "downloads-au.example";

        public const string AGENT_UPDATE_PATH = "/apminsight/agents/apminsight-dotnetcoreagent.zip";
        /// <summary>
        /// Filling {0} with one of the STATICDOWNLOADS_* hosts joins that host to the same path as
        /// AGENT_UPDATE_PATH; the default is this format filled with the US host.
        /// </summary>
        public const string AGENT_UPDATE_URL_FORMAT = "https://{0}/apminsight/agents/apminsight-dotnetcoreagent.zip";
        public const string AGENT_UPDATE_URL_DEFAULT = "https://downloads-us.example/apminsight/agents/apminsight-dotnetcoreagent.zip";
    }
}
