/*
 * Holds the argument keys that AutoUpdateBaseView.Initialize matches, after lowercasing, against
 * its args dictionary.
 */
using System.IO.Compression;
using WelreRel.DotNetAgent.Logging;
using AutoUpdate;

namespace DotNetAgent.Updater
{
    public class AgentUpdateConstants
    {
        public const string URI_ARGS = "uri";
        public const string FILENAME_ARGS = "filename";
        public const string VERSION_ARGS = "version";
    }
}
