/*
 * Installer settings on top of service flags: an edit-config switch, a settings map, the config,
 * rewrite, sequence drop and background transaction file paths, and a key persistence flag.
 */
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.BasicTypes.Installer
{
	public interface IInstallerSettings : IServiceConfig
	{
		bool CanShowEditConfig { get; }

        IReadOnlyStringDictionary Settings { get; }

		string ConfigFile { get; }

        bool PersistApmKeys { get; }

		string RewriteConfigFile { get; }

		string SequenceDropConfigFile { get; }

		string BgTransactionConfigFile { get; }
	}
}
