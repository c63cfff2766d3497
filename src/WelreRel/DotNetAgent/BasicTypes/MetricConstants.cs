using WelreRel.DotNetAgent.BasicTypes.Logging;

namespace WelreRel.DotNetAgent.BasicTypes
{
    /// <summary>
    /// Constant strings required for metrics
    /// </summary>
    public class MetricConstants
    {
        /// <summary>
        /// Apdex string.
        /// </summary>
        public const string APDEX = "apdex";

        /// <summary>
        /// Time string.
        /// </summary>
        public const string TIME = "time";

        /// <summary>
        /// Db string.
        /// </summary>
        public const string DB = "db";

        /// <summary>
        /// Http string.
        /// </summary>
        public const string HTTP = "http";

        /// <summary>
        /// Splitter string.
        /// </summary>
        public const string SPLITTER = "/";

        /// <summary>
        /// All Db operations constant string.
        /// </summary>
        public const string ALL_DB_OPERATIONS = "all";

        /// <summary>
        /// All Db tables constant string.
        /// </summary>
        public const string ALL_DB_TABLES = "all";

        /// <summary>
        /// Db metric namespace constant string.
        /// </summary>
        public const string DB_METRIC_NAMESPACE = "";

        /// <summary>
        /// Integration metric namespace constant string.
        /// </summary>
        public const string I_METRIC_NAMESPACE = "";

        /// <summary>
        /// As a const, this value is copied into callers at compile time, so changing it means
        /// rebuilding them.
        /// </summary>
        public const int MetricSize = 1000;
    }
}
