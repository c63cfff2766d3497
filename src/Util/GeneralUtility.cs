/*
 * Derives a short application name from the entry assembly or app domain, formats exception chains
 * as text, and finds the folder of an existing file.
 */
using WelreRel.DotNetAgent.Logging;
using System;
using System.IO;
using System.Reflection;

namespace DotNetAgent.Util
{
    public class GeneralUtility
    {
        /// <summary>
        /// Prefers the entry assembly's title attribute, otherwise the app domain's friendly name,
        /// and keeps only the last "/" segment; for example, "/LM/W3SVC/1/ROOT/Shop" gives "Shop".
        /// An empty result becomes "UnknownDomainName".
        /// </summary>
        public static string GetAppDomainName()
        {
            string appDomain = string.Empty;
            string titleAttribute = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            if (string.IsNullOrEmpty(titleAttribute))
            {
                appDomain = GetAppDomainName(AppDomain.CurrentDomain.FriendlyName);
            }
            else
            {
                appDomain = GetAppDomainName(titleAttribute);
            }
            AgentLogger.Instance.Log.DebugFormat("appDomain  : {0}", appDomain);
            if (string.IsNullOrEmpty(appDomain))
            {
                appDomain = "UnknownDomainName";
            }
            return appDomain;
        }

        private static string GetAppDomainName(string appDomain)
        {
            string resultantName = string.Empty;
            // When no non-empty segment remains, the input held only slashes or nothing: "/"
            // becomes "_", and "" stays empty, which the caller then replaces.
            string[] names = appDomain.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length != 0)
            {
                resultantName = names[names.Length - 1];
            }
            else
            {
                resultantName = appDomain.Replace("/", "_");
            }
            return resultantName;
        }

        /// <summary>
        /// Recurses through InnerException, so each nested exception adds its own type, message and
        /// stack trace after an "Inner Exception:" heading. A null argument yields the text "null".
        /// </summary>
        public static string GetExceptionInfo(Exception e)
        {
            if (e == null) return "null";
            string info = string.Format("Type: {1}{0}Message: {2}{0}StackTrace:{0}{3}{0}",
                            Environment.NewLine,
                            e.GetType().Name,
                            e.Message,
                            e.StackTrace);

            if (e.InnerException != null)
            {
                info += string.Format("Inner Exception: {0}{1}",
                        Environment.NewLine,
                        GetExceptionInfo(e.InnerException));
            }
            return info;
        }

        /// <summary>
        /// Gets a directory path for a file path.
        /// Eg. If the input is "c:\inetpub\wwwroot\simpleWebService.asmx" returns "c:\inetpub\wwwroot"
        /// </summary>
        /// <param name="filePath">A file path of which the directory has to be taken</param>
        /// <returns>Directory path</returns>
        public static string GetDirectoryPath(string filePath)
        {
            string directoryPath = string.Empty;
            // A path that does not name an existing file, including a directory path, yields an
            // empty string.
            if (File.Exists(filePath))
                directoryPath = Path.GetDirectoryName(filePath);
            return directoryPath;
        }
    }
}
