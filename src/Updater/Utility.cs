/*
 * Resolves the folders and files the agent updater works with, all under the agent home directory
 * and its "dotnet_core/Agent" download area. It also provides the file operations for an update:
 * DLLs are backed up by renaming them with a "_bkp" suffix, new ones are copied over, the
 * additionalDeps folder is swapped, and leftover backups are removed. It also picks the download
 * URL for the agent package from a configured host or from the region prefix of the license key.
 * Path helpers swallow errors and return an empty string, and file helpers log errors and return
 * false.
 */
using System;
using System.IO;
using WelreRel.DotNetAgent.Logging;
using System.Collections.Generic;
using System.Collections.Concurrent;
using DotNetAgent.Util;

namespace DotNetAgent.Updater
{
    public class Utility
    {
        #region Public Methods

        /**
         * Contains information about the download directory.
         */
        public static string GetAgentDownloadPath()
        {
            string agentDownloadPath = string.Empty;
            try
            {
                string agentHomePath = AgentUtility.GetAgentHomePath();

                // Combines to <home>/dotnet_core/Agent. An empty string is returned when the home
                // path lookup throws.
                agentDownloadPath = Path.Combine(agentHomePath, "dotnet_core", "Agent");

            }
            catch
            {
            }
            return agentDownloadPath;
        }

        /**
         * Contains information about the lib store directory.
         */
        public static string AgentStorePath
        {
            get
            {
                string agentStorePath = string.Empty;
                try
                {
                    string agentHomePath = AgentUtility.GetAgentHomePath();

                    // Combines to <home>/store.
                    agentStorePath = Path.Combine(agentHomePath, STORE);

                }
                catch
                {
                }
                return agentStorePath;
            }
        }

        /**
         * Contains information about the download lib store directory.
         */
        public static string AgentDownloadStorePath
        {
            get
            {
                string agentDownloadStorePath = string.Empty;
                try
                {
                    string agentDownloadPath = GetAgentDownloadPath();

                    // The store folder inside the download area, that is
                    // <home>/dotnet_core/Agent/store.
                    agentDownloadStorePath = Path.Combine(agentDownloadPath, STORE);

                }
                catch
                {
                }
                return agentDownloadStorePath;
            }
        }

        /**
         * Contains information about the Agent x64 Profiler directory.
         */
        public static string AgentX64ProfilerPath
        {
            get
            {
                string agentX64ProfilerPath = string.Empty;
                try
                {
                    string agentHomePath = AgentUtility.GetAgentHomePath();

                    agentX64ProfilerPath = Path.Combine(agentHomePath, X64);

                }
                catch
                {
                }
                return agentX64ProfilerPath;
            }
        }

        /**
         * Contains information about the Agent x86 profiler directory.
         */
        public static string AgentX86ProfilerPath
        {
            get
            {
                string agentX86ProfilerPath = string.Empty;
                try
                {
                    string agentHomePath = AgentUtility.GetAgentHomePath();

                    agentX86ProfilerPath = Path.Combine(agentHomePath, X86);

                }
                catch
                {
                }
                return agentX86ProfilerPath;
            }
        }

        /**
         * Contains information about the Agent extracted directory.
         */
        public static string GetAgentExtractedFolder()
        {
            string agentExtractedFolder = string.Empty;
            try
            {
                string agentHomePath = AgentUtility.GetAgentHomePath();

                agentExtractedFolder = Path.Combine(agentHomePath, "dotnet_core");

            }
            catch
            {
            }
            return agentExtractedFolder;
        }

        /**
         * Contains information about the Agent dll file path.
         */
        public static string GetAgentDLLPath(string agentHomePath, string agentDLLName, bool isX64 = true)
        {
            string agentDLLPath = string.Empty;
            try
            {
                // Builds the path from fixed segments. For example, home H, name A.dll and isX64
                // true give H/store/x64/netcoreapp2.0/dotnetagent/1.0.0/lib/netstandard2.0/A.dll.
                // With isX64 false, only the x64 segment becomes x86.
                agentDLLPath = agentHomePath + Path.DirectorySeparatorChar + STORE + Path.DirectorySeparatorChar +
                    (isX64 ? X64 : X86) + Path.DirectorySeparatorChar + NETCOREAPP2_0 + Path.DirectorySeparatorChar +
                    DOTNETAGENT + Path.DirectorySeparatorChar + V1_0_0 + Path.DirectorySeparatorChar + LIB + Path.DirectorySeparatorChar +
                    NETSTANDARD2_0 + Path.DirectorySeparatorChar + agentDLLName;
            }
            catch
            {
            }
            return agentDLLPath;
        }

        /**
         * Contains information about the Profiler dll path.
         */
        public static string GetProfilerDLLPath(string agentHomePath, string profilerDLLName, bool isX64 = true)
        {
            string profilerDLLPath = string.Empty;
            try
            {
                // The profiler DLL sits directly in the architecture folder, for example
                // H/x64/ClrProfilerAgent.dll.
                profilerDLLPath = agentHomePath + Path.DirectorySeparatorChar + (isX64 ? X64 : X86) + Path.DirectorySeparatorChar + profilerDLLName;
            }
            catch
            {
            }
            return profilerDLLPath;
        }

        /**
         * Contains information about the DotNetAgent.deps.json file path.
         */
        public static string GetDepsJsonPath(string agentHomePath)
        {
            string depsJsonPath = string.Empty;
            try
            {
                depsJsonPath = agentHomePath + Path.DirectorySeparatorChar + DOTNETAGENT_DEPS_JSON;
            }
            catch
            {
            }
            return depsJsonPath;
        }

        /**
         * Contains information about the AdditionalDeps directory path.
         */
        public static string GetAdditionalDepsDirectoryPath(string agentPath)
        {
            string additionalDepsPath = string.Empty;
            try
            {
                // agentPath can be the home path or the download path.
                // ReplaceAdditionalDepsDirectory uses it with both.
                additionalDepsPath = agentPath + Path.DirectorySeparatorChar + ADDITIONAL_DEPS;
            }
            catch
            {
            }
            return additionalDepsPath;
        }

        public static string GetLicenseFilePath(string agentHomePath)
        {
            string licenseFilePath = string.Empty;
            try
            {
                licenseFilePath = agentHomePath + Path.DirectorySeparatorChar + LICENSE_TXT;
            }
            catch
            {
            }
            return licenseFilePath;
        }

        /**
         * Contains information about the RenameFile.
         */
        public static bool RenameFile(string filePath)
        {
            bool isOldFileBackUpComplete = false;
            try
            {
                // A missing file counts as success, because there is nothing to back up.
                if (!File.Exists(filePath))
                    return true;
                string directoryName = Path.GetDirectoryName(filePath);
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                string extension = Path.GetExtension(filePath);
                // Adds "_bkp" before the extension, so dir/DotNetAgent.dll becomes
                // dir/DotNetAgent_bkp.dll.
                fileName = fileName + "_bkp" + extension;
                string destinationFilePath = Path.Combine(directoryName, fileName);
                // File.Move throws if the backup name already exists. That case ends up in the
                // catch block and returns false.
                File.Move(filePath, destinationFilePath);

                isOldFileBackUpComplete = true;
            }
            catch (Exception Ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", Ex);
            }
            return isOldFileBackUpComplete;
        }

        /**
         * Contains information about the file copy.
         */
        public static bool CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite)
        {
            bool isFileCopied = false;
            try
            {
                // A missing source counts as success, and no copy is attempted.
                if (!File.Exists(sourceFilePath))
                    return true;
                File.Copy(sourceFilePath, destinationFilePath, overwrite);
                isFileCopied = true;
            }
            catch (Exception Ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", Ex);
            }
            return isFileCopied;
        }

        public static string GetAgentUpdateUrl(string licenseKey)
        {
            string downloadPath = "https://staticdownloads.apm-vendor.example/apminsight/agents/apminsight-dotnetcoreagent.zip";
            try
            {
                // A host set under agent.download.host in the config file takes priority over the
                // license-key lookup.
                string agentConfigPath = AgentUtility.GetAPMInsightConfigPath();

                if (File.Exists(agentConfigPath))
                {
                    PropertyFileReader apminsightConfigReader = PropertyFileReader.ReadFromFile(agentConfigPath);

                    string updateUrlHost = apminsightConfigReader.GetStringProperty("agent.download.host", "");

                    if (!string.IsNullOrEmpty(updateUrlHost))
                    {
                        return string.Format("{0}{1}", updateUrlHost, "/apminsight/agents/apminsight-dotnetcoreagent.zip");
                    }
                }

                if (string.IsNullOrEmpty(licenseKey))
                    return downloadPath;

                // Takes the part of the lowercased key before the first underscore as the zone.
                // For example, "EU_x" gives zone "eu", which maps to the eu host.
                string[] licenseKeys = licenseKey.ToLower().Split(new char[] { '_' }, 2, StringSplitOptions.RemoveEmptyEntries);

                if (licenseKeys.Length == 0)
                    return downloadPath;

                string updateHost = "staticdownloads.apm-vendor.example";
                string zone = licenseKeys[0];
                // An unknown zone falls back to the default URL. TryGetValue overwrites updateHost
                // here in every case.
                if (!staticDownloadDomainNames.TryGetValue(zone, out updateHost))
                    return downloadPath;
                string agentDownloadUrl = GenerateUpdateUrl(updateHost);
                if (string.IsNullOrEmpty(agentDownloadUrl))
                    return downloadPath;
                return agentDownloadUrl;
            }
            catch (Exception Ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", Ex);
            }
            // Reached only after an exception, so any failure also yields the default URL.
            return downloadPath;
        }

        public static string GenerateUpdateUrl(string updateHost)
        {
            return string.Format("https://{0}/apminsight/agents/apminsight-dotnetcoreagent.zip", updateHost);
        }

        /**
         * Contains information about the ReplaceAdditionalDepsDirectory.
         */
        public static bool ReplaceAdditionalDepsDirectory()
        {

            // The downloaded folder is moved rather than copied, so it no longer exists in the
            // download path afterwards. The installed folder is kept there as additionalDeps_bkp
            // and moved back when the new one does not take its place.
            string tempAdditionalDepsDirectoryPath = GetAdditionalDepsDirectoryPath(GetAgentDownloadPath());
            string oldAdditionalDepsDirectoryPath = GetAdditionalDepsDirectoryPath(AgentUtility.GetAgentHomePath());
            string backupAdditionalDepsDirectoryPath = tempAdditionalDepsDirectoryPath + "_bkp";
            bool isAdditionalDepsDirectoryUpdated = false;
            try
            {
                // The installed folder is moved aside only when it exists, so a first install
                // needs no backup.
                if (Directory.Exists(oldAdditionalDepsDirectoryPath))
                    Directory.Move(oldAdditionalDepsDirectoryPath, backupAdditionalDepsDirectoryPath);

                Directory.Move(tempAdditionalDepsDirectoryPath, oldAdditionalDepsDirectoryPath);

                // The agent's deps.json in the home folder is deleted only after both moves
                // succeed.
                string agentDepsJson = GetDepsJsonPath(AgentUtility.GetAgentHomePath());
                if (File.Exists(agentDepsJson))
                    File.Delete(agentDepsJson);
                isAdditionalDepsDirectoryUpdated = true;
            }
            catch (Exception Ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", Ex);
                // The backup is moved back only when the home folder is missing and a backup
                // exists. If the new folder was already moved into place, the backup is left where
                // it is.
                if (!Directory.Exists(oldAdditionalDepsDirectoryPath) && Directory.Exists(backupAdditionalDepsDirectoryPath))
                    Directory.Move(backupAdditionalDepsDirectoryPath, oldAdditionalDepsDirectoryPath);
            }
            return isAdditionalDepsDirectoryUpdated;
        }

        /**
         * Contains information about the Agent back up files.
         */
        public static bool BackUpAgentFiles(string directoryPath)
        {
            bool isBackupCompleted = false;
            try
            {
                // Backs up every .dll under the folder and its subfolders.
                IEnumerable<string> fileEnumerator = Directory.EnumerateFiles(directoryPath, "*.dll", SearchOption.AllDirectories);
                foreach (String path in fileEnumerator)
                {
                    // Stops at the first rename that fails and returns false. Files renamed before
                    // that stay renamed.
                    if (!RenameFile(path))
                        return isBackupCompleted;
                }
                isBackupCompleted = true;
            }
            catch (Exception Ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", Ex);
            }
            return isBackupCompleted;
        }

        /**
         * Contains information about the copy files.
         */
        public static bool CopyFiles(string sourceDirectory, string destinationDirectory)
        {
            bool isFilesCopied = true;
            try
            {
                // Mirrors the source tree into the destination, for example D/x64/a.dll to
                // E/x64/a.dll. Missing folders are created on the way.
                IEnumerable<string> fileEnumerator = Directory.EnumerateFiles(sourceDirectory, "*.dll", SearchOption.AllDirectories);
                foreach (String path in fileEnumerator)
                {
                    string destinationFilePath = path.Replace(sourceDirectory, destinationDirectory);
                    string destinationFolderPath = Path.GetDirectoryName(destinationFilePath);
                    if (!Directory.Exists(destinationFolderPath))
                        Directory.CreateDirectory(destinationFolderPath);
                    // The &= keeps the result false once any copy fails, but the loop still copies
                    // the remaining files.
                    isFilesCopied &= CopyFile(path, destinationFilePath, true);
                }
            }
            catch (Exception Ex)
            {
                // An exception during enumeration or folder creation ends the loop and reports
                // failure.
                isFilesCopied = false;
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", Ex);
            }
            return isFilesCopied;
        }

        /**
         * Contains information about the Remove back up files.
         */
        public static void RemoveBackUpFiles(string directoryPath)
        {
            try
            {
                // Only the DotNetAgent_bkp.dll backups are deleted here. An error logs and stops
                // any remaining deletions.
                IEnumerable<string> fileEnumeratorDotNetAgent = Directory.EnumerateFiles(directoryPath, DOTNETAGENT_BKP_DLL, SearchOption.AllDirectories);
                foreach (String path in fileEnumeratorDotNetAgent)
                {
                    if (File.Exists(path))
                        File.Delete(path);
                }
            }
            catch (Exception Ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", Ex);
            }
        }
        #endregion

        /// <summary>
        /// Maps the lowercase zone prefix of a license key to its download host. It has five zones.
        /// </summary>
        private static readonly IDictionary<string, string> staticDownloadDomainNames = new ConcurrentDictionary<string, string>(
           new Dictionary<string, string>() {
                { "us" , "staticdownloads.apm-vendor.example" },
                { "eu" , "staticdownloads.eu.apm-vendor.example" },
                { "cn" , "staticdownloads.cn.apm-vendor.example" },
                { "in" , "staticdownloads.in.apm-vendor.example" },
                { "au" , "staticdownloads.au.apm-vendor.example" }
           });

        #region Private Fields
        /// <summary>
        /// Folder-name segments used by the path builders above.
        /// </summary>
        private const string STORE = "store";
        private const string X64 = "x64";
        private const string X86 = "x86";
        private const string NETCOREAPP2_0 = "netcoreapp2.0";
        private const string DOTNETAGENT = "dotnetagent";
        private const string V1_0_0 = "1.0.0";
        private const string LIB = "lib";
        private const string NETSTANDARD2_0 = "netstandard2.0";

        /// <summary>
        /// File names of the agent and profiler DLLs and of their "_bkp" backup copies, as produced
        /// by RenameFile.
        /// </summary>
        public const string DOTNETAGENT_DLL = "DotNetAgent.dll";
        public const string DOTNETAGENT_BKP_DLL = "DotNetAgent_bkp.dll";
        public const string PROFILER_DLL = "ClrProfilerAgent.dll";
        public const string PROFILER_BKP_DLL = "ClrProfilerAgent_bkp.dll";

        private const string DOTNETAGENT_DEPS_JSON = "DotNetAgent.deps.json";
        private const string ADDITIONAL_DEPS = "additionalDeps";
        private const string LICENSE_TXT = "License.txt";
        #endregion
    }
}
