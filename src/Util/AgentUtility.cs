/*
 * Static helpers for the agent's file layout, instance info files, retry timing and license-key
 * lookups. Most paths hang off a DotNetAgent folder under the directory named by the
 * CORECLR_EVSAVO_HOME environment variable. GetDotNetAgentPath creates that folder as a side
 * effect, so every helper that builds on it also makes sure the folder exists. Instance info files
 * are property files read and written through PropertyFileReader and PropertyFileWriter; their
 * "instanceshutdown", "instancemanaged", "instance_id" and "last.modified.time" keys drive the
 * instance checks. The only cached state is the IsLocalCollector result.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Communication;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace DotNetAgent.Util
{
    public sealed class AgentUtility
    {
        // Path seperator
        public static readonly string PATHSEPERATOR = Path.DirectorySeparatorChar.ToString();

        public const string APMAPPLICATION_CONFIGFILE = "apmapplication.conf";
        public const string APMINSIGHT_CONFIGFILE = "apminsight.conf";
        public const string URLWRITE_CONFIGFILE = "transaction_merge_patterns.conf";
        public const string SEQUENCEDROP_CONFIGFILE = "transaction_drop_patterns.conf";
        public const string BGTRANSACTION_CONFIGFILE = "background_transaction.conf";

        public const string X86 = "x86";
        public const string X64 = "x64";

        public const string PROFILER_DLL = @"ClrProfilerAgent.dll";
        public const string APM_INSIGHT_NET_INS_PATH = "APM_INSIGHT_NET_INS_PATH";
        public const string TARGETDIR = "TARGETDIR";
        public const string PROFILER_CLSID = "{989D151B-3F31-482E-926F-2E95D274BD36}";
        public const string PROFILER_ENABLE = "1";
        public const string PROFILER_DISABLE = "0";

        public const string COR_PROFILER = "COR_PROFILER";
        public const string COR_ENABLE_PROFILING = "COR_ENABLE_PROFILING";

        public const string INSTALLER_CONFIGFILE = "apminsight_installer.conf";

        public const string AGENT_SETTINGS = "DotNetAgent.SettingsUI.exe";
        public const string AGENT_HOST_NOTIFIER_EXE = "DotNetAgent.HostNotifier.exe";
        public const string AGENT_HOST_NOTIFIER = "DotNetAgent.HostNotifier";

        public const string IPC_ERROR_LOG = "IpcAgentError.log";
        public const string STARTSERVICE = "startservice";
        public const string HOST_INFO = "host.info";
        public const string INFO_FILE = "apminsight.net.info";
        public const string HTTP = "http";
        public const string HTTPS = "https";

        public const string AGENTLOGS = "AgentLogs";

        public const string AGENT_PRODUCT_CODE = "{D6871C70-0C3B-4C39-BABC-946D399550D1}";

        private const string REGSVR32_EXE = @"regsvr32.exe";

        public const string MONITORS = "Monitors";

        public const string APMINSIGHT_MONITOR = "apminsight.monitor";

        public const string APPFILTERS_CONFIGFILE = "appfilter.conf";

        public const string UPDATERTASKNAME = @"ApmInsightDotNetAgentUpdater";

        public const string UPDATER_CONFIGFILE = "update.conf";

        public const string UPDATER_INFO_FILE = "update.info";

        public const string SERVICENAME = "welrereldotnetagent";

        public const string SERVICENAME_APMINSIGHT = "apminsightdotnetagent";

        public const string CUSTOM_INSTRUMENTATION_FILE = "custom_instrumentation.json";

        public static string DotNetVersion
        {
            get
            {
                return Environment.Version.ToString();
            }
        }

        public static string GetLogPath()
        {
            return Path.Combine(GetDotNetAgentPath(), AGENTLOGS);
        }

        private const string DOTNETAGENT = @"DotNetAgent";

        /// <summary>
        /// Keys are lower-case license-key prefixes; GetEvsavoDataCentre lowercases the key before
        /// looking it up here.
        /// </summary>
        private static readonly IDictionary<string, string> dataCentres = new ConcurrentDictionary<string, string>(new Dictionary<string, string>() {
            { "us","apm-us.example" },
            { "eu","apm-eu.example" },
            { "cn","apm-cn.example" },
            { "in","apm-in.example" },
            { "au","apm-au.example" },
            { "ab","apm-local.example" }
        });

        /// <summary>
        /// Checks the process environment first and falls back to the machine-level variable. The
        /// result is null or empty when neither is set, and any exception while reading is
        /// swallowed.
        /// </summary>
        public static string GetAgentHomePath()
        {
            string agentHome = string.Empty;
            try
            {
                agentHome = Environment.GetEnvironmentVariable(CORECLR_EVSAVO_HOME);

                if (string.IsNullOrEmpty(agentHome))
                    agentHome = Environment.GetEnvironmentVariable(CORECLR_EVSAVO_HOME, EnvironmentVariableTarget.Machine);
            }
            catch
            {
            }

            return agentHome;
        }

        public static string GetApplicationPath()
        {
            string appPath = string.Empty;
            try
            {
                // GetEntryAssembly can return null, for example when called from unmanaged code;
                // the resulting exception is swallowed and the empty path is returned.
                var assemblyLocation = Assembly.GetEntryAssembly().Location;
                appPath = Path.GetDirectoryName(assemblyLocation); // Where Agent is running
            }
            catch
            {
            }
            return appPath;
        }

        public static string GetDotNetAgentPath()
        {
            string dotNetAgentPath = GetAgentHomePath();

            // With no home variable set, this yields the relative path "DotNetAgent", which is
            // resolved against the current working directory when the folder is created.
            dotNetAgentPath = Path.Combine(dotNetAgentPath ?? string.Empty, DOTNETAGENT);
            if (!Directory.Exists(dotNetAgentPath))
                Directory.CreateDirectory(dotNetAgentPath);
            return dotNetAgentPath;
        }

        public static string GetMonitorsPath()
        {
            string monitors = Path.Combine(GetDotNetAgentPath(), MONITORS);
            if (!Directory.Exists(monitors))
                Directory.CreateDirectory(monitors);
            return monitors;
        }

        /// <summary>
        /// Built by concatenation: a home of /opt/agent gives
        /// /opt/agent/DotNetAgent/apminsight.conf on Linux.
        /// </summary>
        public static string GetAPMInsightConfigPath()
        {
            return GetDotNetAgentPath() + PATHSEPERATOR + APMINSIGHT_CONFIGFILE;
        }

        public static string GetHostInfoPath()
        {
            return GetDotNetAgentPath() + PATHSEPERATOR + HOST_INFO;
        }

        public static string GetUpdateConfigPath()
        {
            return GetDotNetAgentPath() + PATHSEPERATOR + UPDATER_CONFIGFILE;
        }

        /// <summary>
        /// Does nothing if the folder exists; Directory.CreateDirectory also creates any missing
        /// parent folders.
        /// </summary>
        public static void CreateFolder(string folderName)
        {
            if (!Directory.Exists(folderName))
                Directory.CreateDirectory(folderName);
        }

        public static string GetInfoFilePath(string appName)
        {
            return GetConfigFilePath(INFO_FILE, appName);
        }

        /// <summary>
        /// A non-empty appName adds a subfolder, so "Shop" gives &lt;agent
        /// folder&gt;/Shop/apminsight.net.info for the info file; that subfolder is not created
        /// here. With an empty appName the file sits directly in the agent folder.
        /// </summary>
        public static string GetConfigFilePath(string configFile, string appName)
        {
            String folderPath = GetDotNetAgentPath();
            if (!string.IsNullOrEmpty(appName))
                folderPath = folderPath + PATHSEPERATOR + appName;
            return Path.Combine(folderPath, configFile);
        }

        public static string ProcessType
        {
            get
            {
                return ProcessUtility.Is64BitProcess ? X64 : X86;
            }
        }

        /// <summary>
        /// Rewrites the whole property set with instanceshutdown set to True; a missing file is
        /// left alone, not created.
        /// </summary>
        public static void ShutdownInstance(string infoFilePath)
        {
            if (File.Exists(infoFilePath))
            {
                PropertyFileReader pfr = PropertyFileReader.ReadFromFile(infoFilePath);
                pfr.Properties["instanceshutdown"] = "True";
                PropertyFileWriter pr = new PropertyFileWriter(pfr.Properties, infoFilePath);
                pr.Save();
            }
        }

        /// <summary>
        /// A missing file and a missing key both count as not shut down.
        /// </summary>
        public static bool IsInstanceShutdown(string infoFilePath)
        {
            if (File.Exists(infoFilePath))
            {
                PropertyFileReader pfr = PropertyFileReader.ReadFromFile(infoFilePath);
                return pfr.GetBooleanProperty("instanceshutdown", false);

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A missing file counts as managed, but an existing file without the instancemanaged key
        /// counts as unmanaged.
        /// </summary>
        public static bool IsInstanceManaged(string infoFilePath)
        {
            if (File.Exists(infoFilePath))
            {
                PropertyFileReader pfr = PropertyFileReader.ReadFromFile(infoFilePath);
                return pfr.GetBooleanProperty("instancemanaged", false);
            }
            else
                return true;
        }

        /// <summary>
        /// Returns empty when the file or its instance_id key is missing.
        /// </summary>
        public static string GetInstanceId(string infoFilePath)
        {
            string instanceId = string.Empty;
            if (File.Exists(infoFilePath))
            {
                PropertyFileReader pfr = PropertyFileReader.ReadFromFile(infoFilePath);
                instanceId = pfr.GetStringProperty("instance_id", string.Empty);
            }
            return instanceId;
        }

        /// <summary>
        /// Starts the uninstaller without waiting for it. A 64-bit process uses msiexec from
        /// System32 and a 32-bit one uses the Syswow64 copy. The log path is wrapped in quotes so
        /// it stays one argument if it contains spaces.
        /// </summary>
        public static void UnInstallAgent()
        {
            var windir = Environment.GetEnvironmentVariable("windir");
            string unInstallLog = @"""" + Path.Combine(@"C:\ProgramData", "apminsight_unsinstall.log") + @"""";

            string msiexecPath = ProcessUtility.Is64BitProcess ? Path.Combine(windir, @"System32\msiexec.exe") : Path.Combine(windir, @"Syswow64\msiexec.exe");

            Process.Start(msiexecPath, @" -x " + AGENT_PRODUCT_CODE + @" /quiet /log " + unInstallLog);
        }

        /// <summary>
        /// Null until the first read; after that the stored value is returned without reading the
        /// config file again.
        /// </summary>
        private static bool? isLocalCollector = null;

        public static bool IsLocalCollector
        {
            get
            {
                if (!isLocalCollector.HasValue)
                {
                    // Set to false before the checks, so an early return, a missing file or an
                    // exception all leave false cached.
                    isLocalCollector = false;
                    try
                    {
                        string apminsightconfpath = GetAPMInsightConfigPath();
                        if (System.IO.File.Exists(apminsightconfpath))
                        {
                            PropertyFileReader pfr = PropertyFileReader.ReadFromFile(apminsightconfpath);

                            string licenseKey = pfr.GetStringProperty("license.key", "");

                            if (string.IsNullOrEmpty(licenseKey)) return false;

                            // Splits at the first underscore only and keeps at most two parts, so
                            // just the lower-cased prefix is compared; for example, "Xy_abc_def"
                            // becomes ["xy", "abc_def"].
                            string[] licenseKeyTup = licenseKey.ToLower().Split(new[] { '_' }, 2, StringSplitOptions.RemoveEmptyEntries);

                            if (licenseKeyTup.Length == 0) return false;

                            if (licenseKeyTup[0] == "ab")
                                isLocalCollector = true;

                        }
                    }
                    catch (Exception)
                    {
                        isLocalCollector = false;
                    }
                }

                return isLocalCollector.Value;
            }
        }

        public static string GetUpdateInfoPath()
        {
            return Path.Combine(GetDotNetAgentPath(), UPDATER_INFO_FILE);
        }

        /// <summary>
        /// Lists apps whose monitoring changed between two snapshots: first names found only in the
        /// previous map, then names found only in the current map or mapped to a different
        /// directory. For example, prev {A:/a, B:/b} and curr {B:/c, C:/d} give [A, B, C]. No name
        /// can appear twice, because removed names are absent from the current map. Directories are
        /// compared ordinally and case-sensitively.
        /// </summary>
        public static List<string> GetSitesToBeRecycled(IReadOnlyDictionary<string, string> prevMonitoredApps, IReadOnlyDictionary<string, string> currMonitoredApps)
        {
            var recyclingApps = new List<string>();

            // Apps removed
            foreach (var prevEntry in prevMonitoredApps.Keys)
            {
                if (!currMonitoredApps.ContainsKey(prevEntry))
                {
                    recyclingApps.Add(prevEntry);
                }
            }

            foreach (var currEntry in currMonitoredApps.Keys)
            {
                if (!prevMonitoredApps.ContainsKey(currEntry))
                {
                    recyclingApps.Add(currEntry);
                    continue;
                }

                string prevDir = prevMonitoredApps[currEntry];
                string currDir = currMonitoredApps[currEntry];

                if (!prevDir.Equals(currDir))
                {
                    recyclingApps.Add(currEntry);
                }
            }
            return recyclingApps;
        }

        public static int GetConnectionRetryInterval(long retryAttempts)
        {
            // Integer division groups attempts in tens: 0 to 9 wait 1 minute, 10 to 19 wait 2, 20
            // to 29 wait 5, and 30 or more wait 15. For example, 25 attempts gives step 2, so 5 ×
            // 60000 = 300000 ms.
            long step = retryAttempts / (10);

            int min = 60000;
            int minutes;

            switch (step)
            {
                case 0: minutes = 1; break;
                case 1: minutes = 2; break;
                case 2: minutes = 5; break;
                case 3: minutes = 15; break;
                default:
                    minutes = 15; break;
            }

            return minutes * min;
        }

        public static int GetLicenseExpiredRetryIntervalInMs(long retryAttempts)
        {
            // Also steps every ten attempts, but with its own table. For example, 25 attempts
            // gives step 2 and 60 minutes (3600000 ms), 35 gives step 3 and 5 minutes (300000 ms),
            // and every step above 6 waits 60 minutes.
            long timeInMinutes = retryAttempts / (10);

            int min = 60000;
            int mim;

            switch (timeInMinutes)
            {
                case 0: mim = 1; break;
                case 1: mim = 2; break;
                case 2: mim = 60; break;
                case 3: mim = 5; break;
                case 4: mim = 60; break;
                case 5: mim = 60; break;
                case 6: mim = 15; break;
                case 4320: mim = 60; break;
                default:
                    mim = 60; break;
            }

            int retryIntervalInMs = mim * min;
            return retryIntervalInMs;
        }

        /// <summary>
        /// True only for an existing file whose instance is explicitly unmanaged and whose
        /// last.modified.time is at least 72 hours old. A missing instancemanaged key counts as
        /// managed here, unlike in IsInstanceManaged.
        /// </summary>
        public static bool CanDeleteInstance(string infoFilePath)
        {
            if (File.Exists(infoFilePath))
            {
                PropertyFileReader pfr = PropertyFileReader.ReadFromFile(infoFilePath);

                bool isInstanceManaged = pfr.GetBooleanProperty("instancemanaged", true);

                if (!isInstanceManaged)
                {
                    // The time is parsed with the current culture. A missing or unparseable value
                    // falls back to now, so the span is about zero and the instance is kept.
                    string lastModifiedTime = pfr.GetStringProperty("last.modified.time", DateTime.Now.ToString());
                    DateTime lastModifiedTimeInDt = DateTime.Now;
                    try
                    {
                        lastModifiedTimeInDt = Convert.ToDateTime(lastModifiedTime);
                    }
                    catch (Exception)
                    {
                        lastModifiedTimeInDt = DateTime.Now;
                    }

                    TimeSpan span = DateTime.Now - lastModifiedTimeInDt;

                    return span.TotalHours >= 72;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the evsavo datacentre URL associated with the licensekey.
        /// </summary>
        /// <param name="licenseKey">Evsavo license key</param>
        /// <returns>Evsavo datacentre URL</returns>
        public static string GetEvsavoDataCentre(string licenseKey)
        {
            string result = "apm-us.example";
            // license key corresponds to the data centre
            // license key format: xx_clientid_servicename_userseed
            if (string.IsNullOrEmpty(licenseKey)) return result;

            // For example, "EU_123_svc" becomes the prefix "eu", and the matching map entry is
            // returned.
            string[] licenseKeyTup = licenseKey.ToLower().Split(new[] { '_' }, 2, StringSplitOptions.RemoveEmptyEntries);

            if (licenseKeyTup.Length == 0) return result;

            string licenseKeyPrefix = licenseKeyTup[0];
            // On a miss, TryGetValue sets result to null and overwrites the default, so the return
            // line restores the default.
            dataCentres.TryGetValue(licenseKeyPrefix, out result);

            return !string.IsNullOrEmpty(result) ? result : "apm-us.example";
        }

        /// <summary>
        /// Uses the same lookup order as GetAgentHomePath, process level then machine level, for
        /// any key; returns null or empty when the variable is unset.
        /// </summary>
        public static string GetEnvironmentVariable(string key)
        {
            string value = string.Empty;
            try
            {
                value = Environment.GetEnvironmentVariable(key, EnvironmentVariableTarget.Process);

                if (string.IsNullOrEmpty(value))
                    value = Environment.GetEnvironmentVariable(key, EnvironmentVariableTarget.Machine);
            }
            catch (Exception)
            {
            }

            return value;
        }

        public const string CORECLR_EVSAVO_HOME = "CORECLR_EVSAVO_HOME";

        public static ApplicationType GetApplicationType(string frameworkName)
        {
            var appType = ApplicationType.DOTNET_CORE;
            try
            {
                Process process = Process.GetCurrentProcess();

                if (process.ProcessName.ToLower() == "dotnet")
                {
                    appType = ApplicationType.DOTNET_CORE;
                }
                if (frameworkName.ToLower().Contains("netcoreapp")) {
                    appType = ApplicationType.DOTNET_CORE;
                }
            }
            catch (Exception appTypeExp)
            {
                AgentLogger.Instance.Log.Error(appTypeExp.ToString());
                appType = ApplicationType.DOTNET_CORE;
            }
            return appType;
        }

        /// <summary>
        /// Compares the application name from GeneralUtility exactly and case-sensitively against
        /// one fixed host name.
        /// </summary>
        public static bool IsAzureFunction()
        {
            var isAzureFunction = false;
            var appName = GeneralUtility.GetAppDomainName();
            if (appName == "Microsoft.Azure.WebJobs.Script.WebHost")
            {
                isAzureFunction = true;
            }
            return isAzureFunction;
        }
    }
}
