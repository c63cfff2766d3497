/*
 * Compile-time constants for the agent: configuration key strings, their defaults, wire field
 * names, message-type names and size limits. It also holds a converter that turns day names into
 * DayOfWeek values. Most settings come as a pair: a key string such as APDEX_THRESHOLD and a
 * default with the same name plus _DV, such as APDEX_THRESHOLD_DV. Not every key has a default,
 * and some defaults are declared far from their key. The day converter returns Sunday for null or
 * empty input, which is the same day as SCHEDULED_DAY_OF_WEEK_DV.
 */
namespace DotNetAgent.BasicTypes
{
    using System;

    /// <summary>
    /// Every member is a public const, so its value is copied into each referencing assembly when
    /// that assembly compiles. An already-built consumer keeps the old value until it is rebuilt.
    /// The class holds no state, and members are read through the type name.
    /// </summary>
    public sealed class BasicTypesConstants
    {
        // Setup Agent
        public const string AGENT_VERSION_NUMBER = "4.5";
        /// <summary>
        /// The minor version string extends AGENT_VERSION_NUMBER above it with a third component.
        /// The two are separate literals.
        /// </summary>
        public const string AGENT_MINOR_VERSION_NUMBER = "4.5.1";

        public const string AGENT_VERSION = "agent.version";

        /// <summary>
        /// Component name strings, each spelled exactly like its constant.
        /// </summary>
        public const string TrackerManager = "TrackerManager";
        public const string SequenceManager = "SequenceManager";
        public const string MetricsManager = "MetricsManager";
        public const string SequenceTrackManager = "SequenceTrackManager";
        public const string TrackerFactory = "TrackerFactory";
        public const string DefaultTracker = "DefaultTracker";
        public const string CountMetric = "CountMetric";
        public const string ApdexMetric = "ApdexMetric";
        public const string ResponseTimeMetric = "ResponseTimeMetric";
        public const string OVERFLOW = "0verf10w";

        /// <summary>
        /// A bare file name with no directory part. Where the file is looked up is not decided
        /// here.
        /// </summary>
        public const string ConfigFile = "AgentConfig.config";

        public const string APMINSIGHT_HOME = "apminsight.home";

        /// <summary>
        /// Its default, MULTI_MONITORS_DV, is declared much further down and is true.
        /// </summary>
        public const string MULTI_MONITORS = "multimonitor";

        public const string APMINSIGHT_APPNAME = "apminsight.appname";

        public const string SINGLE_INSTANCE_AGENTID = "single_instance_agentid";

        public const string APMINSIGHT_SINGLE_INSTANCE = "apminsight.single.instance";
        /// <summary>
        /// The defaults for these two keys are IISRESET_DV and STARTSERVICE_DV further down, and
        /// both are true.
        /// </summary>
        public const string IISRESET = "iisreset";
        public const string STARTSERVICE = "startservice";

        public const string PERSISTAPMKEYS = "persistapmkeys";

        //Connect to Evsavo
        public const string HOSTNAME = "hostname";
        public const string PORT = "port";
        public const string INSTANCE_ID = "instance_id";
        public const string DATA = "data";
        public const string CONNECT = "connect";
        public const string RESULT = "result";

        //ResponseCode
        public const string RESPONSE_CODE = "response-code";

        //Transaction Attributes
        public const string ERROR_ST = "err_st";
        
        //Basic
        public const string UPDATE = "update";
        /// <summary>
        /// The short field names (t_name, s_time, r_time) differ from the constant names. Renaming
        /// a constant changes nothing outside the code, but changing a value changes the key text
        /// wherever the constant is compiled in.
        /// </summary>
        public const string TRANSACTION_NAME = "t_name";
        public const string EXT_COMPONENTS = "ext_components";
        public const string SUCCESS = "success";
        public const string INTR_EXCEPTIONS = "intr_exceptions";
        public const string START_TIME = "s_time";
        public const string TRACE_DURATION = "r_time";
        public const string HTTP_METHOD = "http_method_name";
        public const string HTTP_QUERY_STR = "http_query_str";
        public const string HTTP_INPUT_PARAMS = "http_input_params";

        // DBComponent
        public const string QUERY = "query";

        // ExceptionTrace
        public const string EXCEPTION_ST = "exception_st";
        public const string STACKTRACE = "stacktrace";

        // Metric
        public const string ROWS = "rows";
        public const string DB_OPN = "db_opn";

        // Config File Keys
        public const string AGENT_ENABLED = "agent.enabled";
        /// <summary>
        /// These dotted strings are the exact setting names. Editing a value makes that constant
        /// refer to a different setting name.
        /// </summary>
        public const string APPLICATION_TYPE = "application.type";
        public const string APPLICATION_NAME = "application.name";
        public const string APM_HOST = "apm.host";
        public const string APM_PORT = "apm.port";
        public const string APMINSIGHT_SECURE = "apminsight.secure";
        public const string APDEX_THRESHOLD = "apdex.threshold";
        public const string TRANSACTION_TRACE_ENABLED = "transaction.trace.enabled";
        public const string AGENT_SERVER_PORT = "agent.server.port";
        public const string TRANSACTION_TRACE_THRESHOLD = "transaction.trace.threshold";
        public const string SQL_CAPTURE_ENABLED = "sql.capture.enabled";
        public const string TRANSACTION_TRACE_SQL_PARAMETRIZE = "transaction.trace.sql.parametrize";
        /// <summary>
        /// The constant name drops part of the dotted prefix that the key string keeps, so search
        /// by value when tracing this setting.
        /// </summary>
        public const string SQL_STACKTRACE_THRESHOLD = "transaction.trace.sql.stacktrace.threshold";
        public const string SHOW_ABNORMAL_QUERIES = "show.abnormal.queries";
        public const string INCLUDE_PACKAGES = "include.packages";
        public const string BACKGROUND_TRANSACTION = "background.transaction";
        public const string LOG_LEVEL = "apminsight.log.level";
        public const string LOG_DIR = "apminsight.log.dir";
        public const string INSTANCE_ID_DV = "";
        public const string APM_PROTOCOL_HTTPS = "apm.protocol.https";
        /// <summary>
        /// This key string is the same as DATA_COLLECTION_INTERVAL, so both constants name one
        /// setting. Their defaults differ: TRACK_METRIC_INTERVAL_DV is Int32 50 and
        /// DATA_COLLECTION_INTERVAL_DV is float 60.
        /// </summary>
        public const string TRACK_METRIC_INTERVAL = "agent.polling.interval";
        public const string GC_COLLECT_INTERVAL = "gc.collect.interval";
        public const string ENABLE_GC_COLLECT = "enable.gc.collect";
        public const string DATA_COLLECTION_INTERVAL = "agent.polling.interval";
        public const string BEHIND_PROXY = "behind.proxy";
        public const string PROXY_SERVER_HOST = "proxy.server.host";
        public const string PROXY_SERVER_PORT = "proxy.server.port";
        public const string PROXY_AUTH_USERNAME = "proxy.auth.username";
        public const string PROXY_AUTH_PASSWORD = "proxy.auth.password";
        public const string ENABLE_LOGS = "enable.logs";
        public const string LICENSE_KEY = "license.key";
        public const string AGENT_DOWNLOAD_HOST = "agent.download.host";
        public const string AGENT_DOWNLOAD_HOST_DV = "";
        public const string CONFIG_FILE = "configfile";
        public const string CUSTOM_CONFIG_INFO = "custom_config_info";
        public const string CUSTOM_REWRITE_INFO = "custom_rewrite_info";
        public const string LAST_MODIFIED_TIME = "last.modified.time";
        public const string INCLUDE_COMPONENT_NAMES = "include.component.names";
        public const string INCLUDE_COMPONENT_NAMES_DV = "";
        public const string INSTRUMENT_NATIVE_APPS = "instrument.native.apps";
        public const String DEVMODE_ENABLED = "devmode.enabled";
        public const bool DEVMODE_ENABLED_DV = false;
        public const bool INSTRUMENT_NATIVE_APPS_DV = false;
        public const string TRANSACTION_TRACKING_REQUEST_INTERVAL = "transaction.tracking.request.interval";
        public const string SAMPLING_FACTOR = "sampling.factor";
        public const string METRIC_COLLECTION_THRESHOLD = "metric.collection.threshold";
        public const string METRIC_COLLECTION_REST_INTERVAL = "metric.collection.rest.interval";
        public const string TRACE_COLLECTION_THRESHOLD = "trace.collection.threshold";
        public const string TRACE_COLLECTION_REST_INTERVAL = "trace.collection.rest.interval";
        /// <summary>
        /// Its default is ENABLE_METRIC_TRACE_COLLECTION_OPTIMISATION_DV (true), near the end of
        /// the class. ENABLE_METRIC_TRACE_COLLECTION_THRESHOLD_DV (false) is a separate constant
        /// with a similar name.
        /// </summary>
        public const string ENABLE_METRIC_TRACE_COLLECTION_OPTIMISATION = "enable.metric.trace.collection.optimisation";
        public const string TRANSACTION_TRACESTORE_SIZE = "transaction.tracestore.size";
        public const string METRICSTORE_METRIC_BUCKET_SIZE = "metricstore.metric.bucket.size";
        public const string DISABLE_FINISH_SEQUENCE = "disable.finish.sequence";
        /// <summary>
        /// Its default, TRANSACTION_SKIP_LISTENING_DV, holds the list of static-file patterns
        /// further down.
        /// </summary>
        public const string TRANSACTION_SKIP_LISTENING = "transaction.skip.listening";
        public const String EXCEPTIONS_IGNORE = "exceptions.ignore";
        public const String EXCEPTIONS_IGNORE_DV = "";
        public const String IGNORE_EXCEPTION_TRANSACTIONS = "ignore.exception.transactions";
        public const String DIRECT_COMMUNICATION = "direct.communication";
        /// <summary>
        /// Recording input parameters is off by default (HTTP_RECORD_PARAMS_DV false).
        /// HTTP_IGNORE_KEYS_DV names the default keys to ignore.
        /// </summary>
        public const String HTTP_RECORD_PARAMS = "webtransaction.trace.input.params.record";
        public const String HTTP_IGNORE_KEYS = "webtransaction.trace.input.params.ignore";
        public const String MONITORED_APP_NAMES = "include.app.names";

        // Old AppFilter
        public const String APP_NAMES = "app.names";

        public const String MONITORED_SERVICE_NAMES = "include.service.names";
        public const String MONITORED_SERVICE_NAMES_DV = "";

        // MultiMonitor changes
        public const string INSTANCESHUTDOWN = "instanceshutdown";
        public const string INSTANCE_MANAGED = "instancemanaged";

        public const string USE_APMINSIGHT_APPNAMES = "use.apminsight.appnames";
        public const string INCLUDE_DEFAULT_APPS = "include.default.apps";
        /// <summary>
        /// The constant name is singular but the key text says monitors. The default is
        /// MAX_MONITOR_THRESHOLD_DV, which is 30.
        /// </summary>
        public const string MAX_MONITOR_THRESHOLD = "max.monitors.threshold";
        public const string USE_APP_FILTER = "use.app.filters";

        public const String ENABLE_WINDOWS_SERVICES = "enable.windows.services";
        public const bool ENABLE_WINDOWS_SERVICES_DV = false;

        // Default Values
        public const Boolean BACKGROUND_TRANSACTION_DV = false;
        public const Boolean AGENT_ENABLED_DV = true;
        public const float APDEX_THRESHOLD_DV = 0.5f;
        public const Boolean TRANSACTION_TRACE_ENABLED_DV = true;
        /// <summary>
        /// The default server port is 80. It is distinct from APM_PORT_DV (9090) and EVSAVO_PORT_DV
        /// (443).
        /// </summary>
        public const int AGENT_SERVER_PORT_DV = 80;
        /// <summary>
        /// This float default of 2 is the same value as BGTRANSACTION_TRACE_THRESHOLD_DV, but the
        /// two are separate constants.
        /// </summary>
        public const float TRANSACTION_TRACE_THRESHOLD_DV = 2f;
        public const Boolean SQL_CAPTURE_ENABLED_DV = true;
        public const Boolean SQL_CAPTURED_PARAMETRIZE_DV = true;
        /// <summary>
        /// APM_HOST_DV names the local machine. The EVSAVO_*_HOST_DV values are fixed hostnames
        /// that differ only by domain suffix.
        /// </summary>
        public const string APM_HOST_DV = "localhost";
        public const string EVSAVO_HOST_DV = "plusinsight.evsavo.com";
        public const string EVSAVO_EU_HOST_DV = "plusinsight.evsavo.eu";
        public const string EVSAVO_CN_HOST_DV = "plusinsight.evsavo.cn";
        public const string EVSAVO_LOCALGRID_HOST_DV = "plusinsight.localevsavo.com";
        public const string EVSAVO_IN_HOST_DV = "plusinsight.evsavo.in";
        public const String EVSAVO_AU_HOST_DV = "plusinsight.evsavo.net.au";
        public const float SQL_STACKTRACE_THRESHOLD_DV = 3f;
        public const bool SHOW_ABNORMAL_QUERIES_DV = false;
        public const string LOG_DIR_DV = "";
        // Connected Component packages
        public const string INCLUDE_PACKAGES_DV = "";



        /// <summary>
        /// Port for a local APM host; EVSAVO_PORT_DV of 443 is used for the hosted endpoints.
        /// </summary>
        public const int APM_PORT_DV = 9090;
        public const int EVSAVO_PORT_DV = 443;

        /// <summary>
        /// Several constants are 50 (TRACK_COUNT, TRACK_METRIC_INTERVAL_DV and the collection
        /// thresholds). Each is separate, so changing one leaves the others as they are.
        /// </summary>
        public const int TRACK_COUNT = 50;
        public const string TRACE = "trace";
        public const string APPLICATION_NAME_DV = "";
        public const String APPLICATION_NAME_DV_MY_APP = "My Application";
        public const string LOG_LEVEL_DV = "CRITICAL";
        public const int MAX_SEQUENCESPROCESSOR = 100;
        public const int MAX_TRACEMETRICPROCESSOR = 100;
        public const Boolean APM_PROTOCOL_HTTPS_DV = false;
        public const Boolean BEHIND_PROXY_DV = false;
        public const Int32 TRACK_METRIC_INTERVAL_DV = 50;
        public const Boolean ENABLE_GC_COLLECT_DV = false;
        /// <summary>
        /// Evaluates to 600000 at compile time. The multiplication is part of the constant
        /// expression and does not run at runtime.
        /// </summary>
        public const Int32 GC_COLLECT_INTERVAL_DV = 600 * 1000;
        public const float DATA_COLLECTION_INTERVAL_DV = 60;
        public const String PROXY_SERVER_HOST_DV = "localhost";
        public const Int32 PROXY_SERVER_PORT_DV = 9090;
        public const String PROXY_AUTH_USERNAME_DV = "";
        public const String PROXY_AUTH_PASSWORD_DV = "";
        public const String APPMANAG = "APPMANAG";
        public const Boolean ENABLE_LOGS_DV = true;
        public const String LICENSE_KEY_DV = "";
        public const Int32 TRANSACTION_TRACKING_REQUEST_INTERVAL_DV = 5;

        /// <summary>
        /// No key string in this class pairs with this capacity of 480.
        /// </summary>
        public const Int32 METRIC_STORE_CAPACITY = 480;
        /// <summary>
        /// Metric and trace collection each default to a threshold of 50 and a rest interval of
        /// 1000. TRACE_COLLECTION_THRESHOLD_MIN_DV further down is 1.
        /// </summary>
        public const Int32 METRIC_COLLECTION_THRESHOLD_DV = 50;
        public const Int32 METRIC_COLLECTION_REST_INTERVAL_DV = 1000;

        public const Int32 TRACE_COLLECTION_THRESHOLD_DV = 50;
        public const Int32 TRACE_COLLECTION_REST_INTERVAL_DV = 1000;

        /// <summary>
        /// This default is false, unlike ENABLE_METRIC_TRACE_COLLECTION_OPTIMISATION_DV (true). No
        /// key constant in this class has the matching name.
        /// </summary>
        public const Boolean ENABLE_METRIC_TRACE_COLLECTION_THRESHOLD_DV = false;

        public const Int32 TRANSACTION_TRACESTORE_SIZE_DV = 30;

        public const Int32 METRICSTORE_METRIC_BUCKET_SIZE_DV = 250;

        public const bool DISABLE_FINISH_SEQUENCE_DV = false;

        /// <summary>
        /// Eleven comma-separated wildcard patterns, one per file extension, with no spaces between
        /// entries.
        /// </summary>
        public const String TRANSACTION_SKIP_LISTENING_DV = "*.css,*.js,*.gif,*.jpg,*.jpeg,*.bmp,*.png,*.ico,*.svg,*.csx,*.json";

        /// <summary>
        /// The constant name says callstack, but the key text is transaction.trackerstore.size. The
        /// default is 1000.
        /// </summary>
        public const String CALLSTACK_SIZE = "transaction.trackerstore.size";
        public const Int32 CALLSTACK_SIZE_DV = 1000;
        public const String MINIMUM_TRACKER_DURATION = "minimum.tracker.duration";
        public const Int32 MINIMUM_TRACKER_DURATION_DV = 1;

        public const String STARTUP_DEBUG_ENABLED = "startup.debug.enabled";
        /// <summary>
        /// Startup debugging defaults to true, while DEBUG_ENABLED_DV and DEBUG_MODE_ENABLED_DV
        /// further down default to false.
        /// </summary>
        public const Boolean STARTUP_DEBUG_ENABLED_DV = true;

        /// <summary>
        /// Both this constant and SQL_CAPTURED_PARAMETRIZE_DV are true. Only this one has a name
        /// matching a key constant.
        /// </summary>
        public const Boolean TRANSACTION_TRACE_SQL_PARAMETRIZE_DV = true;

        public const Boolean IGNORE_EXCEPTION_TRANSACTIONS_DV = true;

        public const Boolean DIRECT_COMMUNICATION_DV = false;

        public const Boolean HTTP_RECORD_PARAMS_DV = false;

        /// <summary>
        /// Comma-separated with a space after the comma. Splitting on the comma alone leaves a
        /// leading space on authKey unless each entry is trimmed.
        /// </summary>
        public const String HTTP_IGNORE_KEYS_DV = "password, authKey";

        public const String MONITORED_APP_NAMES_DV = "";

        // Multimonitor 

        public const Boolean INSTANCE_MANAGED_DV = true;
        public const Int32 MAX_MONITOR_THRESHOLD_DV = 30;
        public const Boolean USE_APMINSIGHT_APPNAMES_DV = true;
        public const Boolean INCLUDE_DEFAULT_APPS_DV = true;
        public const Boolean USE_APP_FILTER_DV = true;

        public const Boolean USE_WIN_APP_FILTER_DV = false;

        /// <summary>
        /// The limit of 30 equals PROFILING_STACKTRACE_DEPTH_DV, but the two are separate
        /// constants.
        /// </summary>
        public const Int32 MAX_STACK_FRAME_COUNT = 30;

        public const Boolean STARTSERVICE_DV = true;

        public const Boolean MULTI_MONITORS_DV = true;

        public const Boolean IISRESET_DV = true;

        // To provide support for tidy urls
        public const String TIDY_URL_PATTERN = "tidy.url.pattern";
        public const Boolean TIDY_URL_PATTERN_DV = false;

        public const string NORMALIZE_SEQ_IN_APP_THREAD = "normalize.seq.in.app.thread";
        public const Boolean NORMALIZE_SEQ_IN_APP_THREAD_DV = true;
        // to support rewrite rules for incoming URLs
        public const String USE_REQUEST_URL = "webtransaction.naming.use.requesturl";
        public const Boolean USE_REQUEST_URL_DV = false;
        /// <summary>
        /// A single-character marker string.
        /// </summary>
        public const String URL_PATTERN_KEY = "~";
        /// <summary>
        /// Ends with a space, so any text built by prepending it carries that space before what
        /// follows.
        /// </summary>
        public const String URL_CUSTOM_KEY = "[custom] ";
        /// <summary>
        /// The rewrite list and the sequence drop list share the same size limit of 200, held in
        /// two separate constants.
        /// </summary>
        public const int REWRITE_CONFIG_MAXSIZE = 200;
        public const String URL_REWRITE_LIST = "urlrewrite.list";
        public const int SEQUENCE_DROPCONFIG_MAXSIZE = 200;
        public const String SEQUENCE_DROP_LIST = "sequence.drop.list";

        public const string BGTRANSACTION_TRACKING_ENABLED = "bgtransaction.tracking.enabled";
        public const string BGTRANSACTION_TRACE_ENABLED = "bgtransaction.trace.enabled";
        public const string BGTRANSACTION_TRACE_THRESHOLD = "bgtransaction.trace.threshold";
        public const string BGTRANSACTION_TRACKING_REQUEST_INTERVAL = "bgtransaction.tracking.request.interval";
        public const string BGTRANSACTION_ENABLE_WEB_SERVICES = "bgtransaction.enable.web.services";
        public const bool BGTRANSACTION_TRACKING_ENABLED_DV = true;
        public const bool BGTRANSACTION_TRACE_ENABLED_DV = true;
        /// <summary>
        /// The background trace threshold of 2 matches the web default.
        /// </summary>
        public const float BGTRANSACTION_TRACE_THRESHOLD_DV = 2f;
        /// <summary>
        /// The background tracking interval defaults to 1, while
        /// TRANSACTION_TRACKING_REQUEST_INTERVAL_DV is 5.
        /// </summary>
        public const int BGTRANSACTION_TRACKING_REQUEST_INTERVAL_DV = 1;
        public const bool BGTRANSACTION_ENABLE_WEB_SERVICES_DV = false;

        #region Config
        public const String AGENT_CONFIG = "AgentConfig";
        public const String REWRITE_CONFIG = "RewriteConfig";
        #endregion  

        public const String APPFILTER_CONF = "appfilter.conf";

        /// <summary>
        /// The key text says autoupgrade while the constant says AUTOUPDATE. Auto update is off by
        /// default.
        /// </summary>
        public const string ENABLE_AUTOUPDATE = "autoupgrade.enabled";

        public const Boolean ENABLE_AUTOUPDATE_DV = false;

        /// <summary>
        /// The default time 00:00 has the same shape as strings produced by SCHEDULED_TIME_FORMAT,
        /// whose minutes are always 00.
        /// </summary>
        public const string AUTOUPDATE_SCHEDULE = "scheduledtime";

        public const string AUTOUPDATE_SCHEDULE_DV = "00:00";

        public const string UPDATE_STATUS = "update.status";

        public const int UPDATE_STATUS_DV = 0;

        public const string UPDATE_VERSION = "update.version";

        public const string UPDATE_EXCEPTION_INFO = "exception.info";

        public const string SOURCE_IIS = "source.iis";

        public const bool SOURCE_IIS_DV = false;
        
		public const string SEND_CONFIG = "send.config";

        public const bool SEND_CONFIG_DV = false;

        public const string ENABLE_ERROR_TRACKING = "enable.error.tracking";

        public const bool ENABLE_ERROR_TRACKING_DV = true;

        public const string EXTERNAL_SERVERCALL_ENABLED = "external.servercall.enabled";

        public const bool EXTERNAL_SERVERCALL_ENABLED_DV = true;
		
        public const string METHODTYPE_PREPEND_ENABLED = "methodtype.prepend.enabled";

        public const bool METHODTYPE_PREPEND_ENABLED_DV = true;
        
		public const String TYPE = "type";
        
		public const String STATUS_MESSAGE = "status-message";
        
		public const String STATUS_CODE = "status-code";
        
		/// <summary>
		/// Both this key and UPDATE_CANCELLED are among the keys that UpdateEventArgs keeps when it
		/// filters an incoming table.
		/// </summary>
		public const String UPDATE_AVAILABLE = "agent_update_available";
        
		public const String UPDATE_CANCELLED = "agent_update_cancelled";

        // New Auto Update Message Types
        public const String AGENT_REQUEST = "AGENT_REQUEST";
        public const String DOWNLOAD_SUCCESS = "DOWNLOAD_SUCCESS";
        public const String ERROR_OCCURRED = "ERROR_OCCURRED";
        public const String ERROR_INVALID_SCHEDULE = "ERROR_INVALID_SCHEDULE";
        public const String UPDATE_SCHEDULE_CANCELLED = "SCHEDULE_CANCELLED";
        public const String UPDATE_SCHEDULED = "UPDATE_SCHEDULED";
        public const String UPDATE_SCHEDULE_FAILED = "UPDATE_SCHEDULE_FAILED";

        /// <summary>
        /// A .NET custom DateTime format. HH is the 24-hour hour, and the zeros are not date
        /// specifiers, so they print literally: 14:37 formats as 14:00. The colon follows the
        /// culture's time separator.
        /// </summary>
        public const String SCHEDULED_TIME_FORMAT = "HH:00";
        /// <summary>
        /// Year, month and day come before the hour. Each slash is replaced by the culture's date
        /// separator, so output can differ between cultures unless a fixed culture is passed.
        /// </summary>
        public const String SCHEDULED_DATE_FORMAT = "yyyy/MM/dd HH:00";

        public const String SCHEDULED_DAY_OF_WEEK = "scheduleddayofweek";
        /// <summary>
        /// Equals what ConvertExtensions.ToDayOfWeek returns for null or empty input.
        /// </summary>
        public const DayOfWeek SCHEDULED_DAY_OF_WEEK_DV = DayOfWeek.Sunday;

        /// <summary>
        /// AGENT_SPECIFIC_CONFIG, CUSTOM_CONFIG_INFO, the auto update keys and ENABLE_IIS_AGENT are
        /// also kept by the UpdateEventArgs filter.
        /// </summary>
        public const String AGENT_SPECIFIC_CONFIG = "agent_specific_info";


        public const String DEBUG_ENABLED = "debug.enabled";
        public const bool DEBUG_ENABLED_DV = false;

        public const String MONITOR_STATUS = "monitor.status";
        public const int MONITOR_STATUS_DV = 0;

        public const String COMPONENT_TRACE_THRESHOLD = "component.trace.threshold";
        public const int COMPONENT_TRACE_THRESHOLD_DV = 30;

        public const String FATAL = "fatal";

        public const String WARNING = "warning";

        public const String TRACE_REASON = "trace_reason";

        public const String CPU_TIME = "cputime";

        public const String CPU_TIME_THRESHOLD = "cputime.threshold";
        public const int CPU_TIME_THRESHOLD_DV = 60;

        public const String THREAD_ID = "thread_id";

        public const String THREAD_NAME = "thread_name";

        public const String CPU_TIME_ENABLED = "cputime.capture.enabled";
        public const bool CPU_TIME_ENABLED_DV = false;

        /// <summary>
        /// Four times APDEX_THRESHOLD_DV (0.5) is 2, the same as TRANSACTION_TRACE_THRESHOLD_DV.
        /// </summary>
        public const float TRACE_APDEX_RATIO = 4f;

        public const bool ENABLE_METRIC_TRACE_COLLECTION_OPTIMISATION_DV = true;

        public const string TRANSACTION_TRACE_DUPLICATE = "transaction.trace.duplicate";

        public const bool TRANSACTION_TRACE_DUPLICATE_DV = false;
        #region AGENT_RELATED
        public const String ENABLE_IIS_AGENT = "enable_iis_agent";
        public const String IIS_AGENT_INSTALLED = "IIS_AGENT_INSTALLED";
        public const String IIS_AGENT_REQUEST = "IIS_AGENT_REQUEST";
        /// <summary>
        /// The value reads IIS_AGENT_DOWNLOAD_SUCCESS while the constant name says DOWNLOADED.
        /// </summary>
        public const String IIS_AGENT_DOWNLOADED = "IIS_AGENT_DOWNLOAD_SUCCESS";
        public const String IIS_AGENT_UPDATE_FAILED = "IIS_AGENT_UPDATE_FAILED";

        /// <summary>
        /// The key text adds a .min suffix to TRACE_COLLECTION_THRESHOLD, and its default of 1 sits
        /// below that key's default of 50.
        /// </summary>
        public const String TRACE_COLLECTION_THRESHOLD_MIN = "trace.collection.threshold.min";
        public const Int32 TRACE_COLLECTION_THRESHOLD_MIN_DV = 1;
        #endregion
        #region LOGINFO
        /// <summary>
        /// Field names for log-info entries, with a separate cap of 20 in MAX_LOG_INFO_COUNT.
        /// </summary>
        public const String LOGINFO = "loginfo";
        public const String LOGINFO_TIME = "time";
        public const String LEVEL = "level";
        public const String ERR_CLZ = "err_clz";
        public const String ST = "st";
        public const String STR = "str";
        public const Int32 MAX_LOG_INFO_COUNT = 20;
        #endregion
        #region 
        public const String S247_LICENSE_KEY = "S247_LICENSE_KEY";
        #endregion
        /// <summary>
        /// The default response code is 200, the standard HTTP OK status.
        /// </summary>
        public const int HTTP_RESPONSE_CODE_DV = 200;
        public const string ENABLE_HTTPCODE_TRACKING = "enable.httpcode.tracking";
        public const bool ENABLE_HTTPCODE_TRACKING_DV = true;
        /// <summary>
        /// Host type values mix upper-case tags and lower-case identifiers. The default is WINDOWS.
        /// </summary>
        public const string AGENT_HOST_TYPE = "host.type";
        public const string AGENT_HOST_TYPE_DV = "WINDOWS";
        public const string AGENT_HOST_LOCATION = "host.location";
        public const string AGENT_HOST_LOCATION_DV = "";
        public const string AGENT_HANDLER_LOCATION = "handler.location";
        public const string AGENT_HANDLER_LOCATION_DV = "";
        public const string AGENT_HOST_NAME = "host.name";
        public const string AGENT_HOST_NAME_DV = "";
        public const string AGENT_HOST_TYPE_AZURE = "AZURE_VM";
        public const string AGENT_HOST_TYPE_VMEXT = "azurevmextnapminsight";
        public const string AGENT_HOST_TYPE_VMEXT_CLASSIC = "azurevmextnapminsightclassic";
        public const string AGENT_HOST_TYPE_WEBEXT = "AZURE_WEBEXT";
        public const string AGENT_HOST_TYPE_AWS = "AWS";
        public const string AGENT_HOST_TYPE_DIGITALOCEAN = "DIGITALOCEAN";
        public const string AGENT_HOST_TYPE_GCE = "GOOGLECLOUD";
        public const string IS_DATA_RECEIVED = "IsDataReceived";

        //Trace dropping
        public const string ENABLE_TRACE_DROPPING = "enable.trace.dropping";
        public const bool ENABLE_TRACE_DROPPING_DV = true;

        //DEBUG MODE
        public const string DEBUG_MODE_ENABLED = "debug.mode.enabled";
        public const bool DEBUG_MODE_ENABLED_DV = false;
        public const string DEBUG_MODE_INTERVAL = "debug.mode.interval";
        public const long DEBUG_MODE_INTERVAL_DV = 3;
        /// <summary>
        /// The per-sequence app parameter limit (50) is half the overall limit (100). Custom
        /// parameters have their own limit of 50. All three are long.
        /// </summary>
        public const long API_CUSTOM_PARAMETERS_LIMIT = 50;
        public const long API_APP_PARAMETERS_LIMIT_PER_SEQUENCE = 50;
        public const long API_APP_PARAMETERS_LIMIT = 100;

        //PROFILING THREADS
        public const string THREAD_PROFILER = "thread_profiler";
        public const string THREAD_PROFILING_ENABLED = "thread.profiling.enabled";
        public const bool THREAD_PROFILING_ENABLED_DV = true;
        public const string THREAD_PROFILE_DURATION = "thread.profile.duration";
        public const int THREAD_PROFILE_DURATION_DV = 300;
        public const string THREAD_SAMPLING_INTERVAL = "thread.sampling.interval";
        public const int THREAD_SAMPLING_INTERVAL_DV = 60;
        public const string PROFILING_STACKTRACE_DEPTH = "profiling.stacktrace.depth";
        public const int PROFILING_STACKTRACE_DEPTH_DV = 30;
        public const string PROFILING_TOP_METHOD_COUNT = "profiling.top.method.count";
        public const int PROFILING_TOP_METHOD_COUNT_DV = 10;
        //PROFILING THREADS KEYS
        public const string THREADID = "threadID";
        public const string CURR_METHOD = "currMethod";
        public const string COUNT = "count";
        public const string ASSEMBLY = "assembly";
        public const string CLASS = "class";
        public const string METHOD = "method";

		public const string MEMALLOC = "memalloc";
		
		// EXCEPTION LOOP AND INTERRUPTION
        public const string ENABLE_LOOP_DETECTION = "enable.loop.detection";
        public const bool ENABLE_LOOP_DETECTION_DV = true;

        public const string ENABLE_RECURSIVE_DETECTION = "enable.recursive.detection";
        public const bool ENABLE_RECURSIVE_DETECTION_DV = true;

        public const String EVSAVO_APPNAME = "Evsavo.AppName";

        //Bg transactions
        public const string BG_METRICSTORE_METRIC_BUCKET_SIZE = "metricstore.bgmetric.bucket.size";
        public const Int32 BG_METRICSTORE_METRIC_BUCKET_SIZE_DV = 100;

        public const string DB_METRICSTORE_METRIC_BUCKET_SIZE = "metricstore.dbmetric.bucket.size";
        public const Int32 DB_METRICSTORE_METRIC_BUCKET_SIZE_DV = 500;

        /// <summary>
        /// A default component name string for errors, separate from the lower-case ERROR key below
        /// it.
        /// </summary>
        public const string ERROR_COMPONENT_DV = "HandledException";
        public const string ERROR = "error";
        public const string AVG = "avg";
        public const string SUM = "sum";

		public const string PROTECTED_DEBUG_MODE = "protected.debug.enabled";
		public const bool PROTECTED_DEBUG_MODE_DV = false;

        public const string DOTNET_CLI_TELEMETRY_PROFILE = "DOTNET_CLI_TELEMETRY_PROFILE";

        public const string AZUREKUDU = "azurekudu";

        // Enable/Disable tracing of web transaction redirections
        public const String WEBTRANSACTIONS_REDIRECTION_TRACING_ENABLED = "webtransaction.redirection.enabled";
        public const Boolean WEBTRANSACTIONS_REDIRECTION_TRACING_ENABLED_DV = false;

        /// <summary>
        /// A length limit of 255 with no matching key string.
        /// </summary>
        public const Int32 CUSTOM_TRANSACTION_NAME_MAX_LIMIT = 255;
        /// <summary>
        /// Distributed tracing is on by default. DTDATA is a separate field name.
        /// </summary>
        public const string DISTRIBUTED_TRACING_ENABLED = "distributed.tracing.enabled";
        public const Boolean DISTRIBUTED_TRACING_ENABLED_DV = true;
        public const string DTDATA = "dtdata";
    }

    /// <summary>
    /// Static helpers for turning a day name into DayOfWeek. Neither parameter is marked with this,
    /// so they are called through the class name rather than as extension methods.
    /// </summary>
    public static class ConvertExtensions
    {
        /// <summary>
        /// Accepts English full names, three-letter forms and two-letter forms in any letter case.
        /// For example, "TUE" lowers to "tue" and gives Tuesday. Text with surrounding spaces, such
        /// as " mon", is not trimmed and throws.
        /// </summary>
        public static DayOfWeek ToDayOfWeek(string dayOfWeek)
        {
            // Null or empty input returns Sunday instead of throwing.
            if (string.IsNullOrEmpty(dayOfWeek))
                return DayOfWeek.Sunday;

            // ToLowerInvariant, so the culture's casing rules cannot turn valid input into no match.
            switch (dayOfWeek.ToLowerInvariant())
            {
                case "sunday":
                case "sun":
                case "su":
                    return DayOfWeek.Sunday;
                case "monday":
                case "mon":
                case "mo":
                    return DayOfWeek.Monday;
                case "tuesday":
                case "tue":
                case "tu":
                    return DayOfWeek.Tuesday;
                case "wednesday":
                case "wed":
                case "we":
                    return DayOfWeek.Wednesday;
                case "thursday":
                case "thu":
                case "th":
                    return DayOfWeek.Thursday;
                case "friday":
                case "fri":
                case "fr":
                    return DayOfWeek.Friday;
                case "saturday":
                case "sat":
                case "sa":
                    return DayOfWeek.Saturday;
                // Unknown text, numeric strings such as "1" and day names in other languages all
                // end up here and throw InvalidCastException.
                default:
                    throw new InvalidCastException("The input string is not of the required format");
            }
        }

        /// <summary>
        /// Converts through Convert.ToString first. A null object becomes an empty string and gives
        /// Sunday. DayOfWeek.Monday becomes "Monday" and comes back as Monday. A boxed int 1
        /// becomes "1" and throws.
        /// </summary>
        public static DayOfWeek ToDayOfWeek(object dayOfWeek)
        {
            return ToDayOfWeek(Convert.ToString(dayOfWeek));
        }
    }
}
