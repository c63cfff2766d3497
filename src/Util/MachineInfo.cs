/*
 * Lazily created singleton that reports runtime, operating system, user and process facts. Most
 * properties are read fresh on every access; only DotNetVersion is cached after its first read.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace DotNetAgent.Util
{
    /// <summary>
    /// Provides Machine specific utils
    /// </summary>
    public class MachineInfo
    {
        private static MachineInfo _instance = null;

        private string dotNetVersion = string.Empty;

        private MachineInfo()
        {
        }

        public static MachineInfo Instance
        {
            get
            {
                try
                {
                    if (_instance == null)
                        _instance = new MachineInfo();
                }
                catch
                {
                }
                return _instance;
            }
        }

        public string DotNetVersion
        {
            get
            {
                // Cached after the first read. The result joins the runtime description and the
                // entry assembly's target framework with " | ", or is the runtime description
                // alone when no target framework attribute is found.
                if (!string.IsNullOrEmpty(dotNetVersion))
                    return dotNetVersion;

                dotNetVersion = RuntimeInformation.FrameworkDescription;
                try
                {
                    var targetFrameworkName = Assembly.GetEntryAssembly()?.GetCustomAttribute<TargetFrameworkAttribute>()?.FrameworkName;
                    if (!string.IsNullOrEmpty(targetFrameworkName))
                    {
                        dotNetVersion = string.Format("{0} | {1}", dotNetVersion, targetFrameworkName);
                    }
                }
                catch
                {
                }
                return dotNetVersion;
            }
        }

        public string OS
        {
            get
            {
                // Any platform that is neither OSX nor Linux is reported as "Windows".
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    return "OSX";
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    return "Linux";
                return "Windows";
            }
        }

        public string OSVersion
        {
            get
            {
                return System.Runtime.InteropServices.RuntimeInformation.OSDescription;
            }
        }

        public string OSArch
        {
            get
            {
                return RuntimeInformation.OSArchitecture.ToString();
            }
        }

        public string UserDomainName
        {
            get
            {
                // Read from the USERDOMAIN environment variable, so it is null where that variable
                // is not set.
                return Environment.GetEnvironmentVariable("USERDOMAIN");
            }
        }

        public string UserName
        {
            get
            {
                return Environment.UserName;
            }
        }

        public string MachineName
        {
            get
            {
                return Environment.MachineName;
            }
        }

        public long InitialHeap
        {
            get
            {
                // Returns the current working set each time it is read, not a value captured at
                // startup.
                return System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;
            }
        }

        public int TickCount
        {
            get
            {
                // Milliseconds since system start as an int, which wraps to negative after about
                // 24.9 days.
                return Environment.TickCount;
            }
        }
    }
}
