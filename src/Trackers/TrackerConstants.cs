/*
 * Shared constants that name instrumented technologies and request-handling operations, give
 * fallback host, IP and port values, and give short codes for kinds of connection.
 */
namespace DotNetAgent.Trackers
{
    public class TrackerConstants
    {
        /// <summary>
        /// Technology and framework names. The last four authentication entries have values that
        /// differ from their constant names.
        /// </summary>
        public const string MVC = "MVC";
        public const string ASPX = "ASPX";
        public const string MYSQL = "MYSQL";
        public const string MSSQL = "MSSQL";
        public const string ORACLE = "ORACLE";
        public const string WCF = "WCF";
        public const string ASMX = "ASMX";
        public const string REDIS = "REDIS";
        public const string WEBREQUEST = "WEBREQUEST";
        public const string DATAUPLOAD = "DATAUPLOAD";
        public const string CASSANDRA = "CASSANDRA";
        public const string POCO = "POCO";
        public const string GOOGLE = "GOOGLE_AUTHENTICATION";
        public const string FACEBOOK = "FACEBOOK_AUTHENTICATION";
        public const string TWITTER = "TWITTER_AUTHENTICATION";
        public const string MICROSOFT = "LIVE_AUTHENTICATION";

        public const string HANDLE_REQUEST = "HANDLE_REQUEST";
        public const string PROCESS_REQUEST = "PROCESS_REQUEST";
        public const string HANDLED_EXCEPTIONS = "HANDLED_EXCEPTIONS";
        public const string OLEDB = "OLEDB";

        public const string UNKNOWN_HOST = "UnknownHost";
        public const string UNKNOWN_IP = "0.0.0.0";

        public const int DEFAULT_PORT = 0;
        /// <summary>
        /// Short connection-kind codes: DB, WS and KP, followed by named cloud and web API kinds.
        /// </summary>
        public const string DATABASE = "DB";
        public const string WEBSERVICE = "WS";
        public const string KEYVALUEPAIR = "KP";
        public const string AZURE_SQL = "AZURE_SQL";
        public const string AZURE_REDIS = "AZURE_REDIS";
        public const string WEB_API = "WEB_API";
    }
}
