/*
 * Tracks a configuration file: a modified flag, the path, the last modified time, refresh, and
 * stop listening.
 */
namespace DotNetAgent.BasicTypes.Config
{
	public interface IConfigurationListener
	{
		bool IsConfigurationModified { get; }

		string ConfigurationFile { get; }

		long LastModifiedTime { get; }

		bool RefreshConfiguration();

		void StopListening();
	}
}
