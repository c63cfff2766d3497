/*
 * Creates a folder and any missing parent folders. A null or empty path, or an existing folder, is
 * left alone.
 */
using System.IO;

namespace WelreRel.DotNetAgent.Logging
{
    public static class LoggingUtility
    {
        public static void CreateFolder(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
