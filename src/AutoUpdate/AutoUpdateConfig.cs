/*
 * Holds an update's source address, version and local target file, all set once at construction;
 * the download controller reads it and does not download unless IsValid passes.
 */
using System;

namespace AutoUpdate
{
    public class AutoUpdateConfig
    {
        public string Uri { get; private set; }
        public string Version { get; private set; }
        public string FileName { get; private set; }

        public AutoUpdateConfig(string uri, string appVersion, string fileName)
        {
            Uri = uri;
            Version = appVersion;
            FileName = fileName;
        }

        /// <summary>
        /// Version is not checked, so a config with an empty version still passes.
        /// </summary>
        public virtual bool IsValid()
        {
            return !String.IsNullOrEmpty(Uri) && !String.IsNullOrEmpty(FileName);
        }
    }
}
