/*
 * Key strings and defaults for monitor settings, following the same key-plus-_DV pattern as the
 * agent constants.
 */
namespace DotNetAgent.BasicTypes
{
  public class MonitoringConstants
  {    
    public const string MONITOR_TYPE                     = "monitor.type";
    public const string MONITOR_CONFIGFILE               = "monitor.configfile";
    public const string MONITOR_CONFIGFILE_DV            = "MetricsConfig.xml";
    public const string MONITOR_COLLECTOR_CONFIGFILE     = "collector.config";
    public const string MONITOR_COLLECTOR_CONFIGFILE_DV  = "collector.conf";
    public const string MONITOR_ENABLED                  = "monitor.enabled";
    public const string MONITOR_INTERVAL                 = "monitor.interval";
    /// <summary>
    /// A long that evaluates to 60 * 1000 = 60000 at compile time.
    /// </summary>
    public const long   MONITOR_INTERVAL_DV              = 60 * 1000;
    public const string MONITOR_OPERATIONS               = "monitor.operations";

    /// <summary>
    /// Composite format string: string.Format with "cpu" gives monitor.cpu.url.
    /// </summary>
    public const string MONITOR_URL_FORMAT               = "monitor.{0}.url";
    public const string MONITOR_BASEURL                  = "monitor.base.url";
    public const string MONITOR_BASEURL_DV               = "arh";
  }
}
