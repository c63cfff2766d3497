/*
 * Holds the string keys, metric names and namespaces used when metrics and traces are built and
 * serialized, plus one integer size. GlobalMetrics takes APDEX, BACKGROUND, RESPONSETIME and
 * I_METRIC_NAMESPACE from here.
 */
namespace DotNetAgent.Metrics
{
    public sealed class MetricConstants
    {
        public const string APDEX = "apdex";
        /// <summary>
        /// RESPONSETIME and TIME hold the same text, so either can be used where "time" is
        /// expected.
        /// </summary>
        public const string RESPONSETIME = "time"; // Response Time Metric

        public const string DB = "db";
        public const string HTTP = "http";

        public const string SPLITTER = "/";
        /// <summary>
        /// ALL_DB_OPERATIONS and ALL_DB_TABLES carry the same value, "all".
        /// </summary>
        public const string ALL_DB_OPERATIONS = "all";
        public const string ALL_DB_TABLES = "all";

        public const string DB_METRIC_NAMESPACE = "";

        public const string BACKGROUND = "bckgrnd";
        public const string ERROR = "error";
        /// <summary>
        /// I_METRIC_NAMESPACE holds the same value as DB_METRIC_NAMESPACE.
        /// </summary>
        public const string I_METRIC_NAMESPACE = "";
        public const int MetricSize = 1000;

        public const string TIME = "time";
        public const string CNAMES = "cnames";
        public const string CWAGES = "cwages";
        public const string CCOUNT = "ccount";
        public const string COMPONENTS = "components";
        public const string LOGMETRIC = "logmetric";


        public const string FATAL = "fatal";
        public const string WARNING = "warning";

        public const string NAME = "name";
        public const string CT = "ct";
        public const string RT = "rt";
        public const string ISEXT = "isExt";
        public const string IP = "ip";
        public const string HOST = "host";
        public const string PORT = "port";
        public const string HTTP_RESPONSE_CODE = "httpcode";
        /// <summary>
        /// ERR_CT reuses the same text as ERROR.
        /// </summary>
        public const string ERR_CT = "error";

        public const string AVERAGE = "average";
        public const string SUM = "sum";

        public const string APPPARAM_NAMESPACE = "appparam"; // Should not start with '/'
    }
}
