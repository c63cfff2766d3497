/*
 * A configuration listener that also holds the current and previous configuration of one IConfig
 * type.
 */
namespace DotNetAgent.BasicTypes.Config
{
	public interface IConfigurationHandler<T> : IConfigurationListener where T : class, IConfig
	{
		T CurrentConfig { get; }

		T PrevConfig { get; }

		bool CanSendConfig { get; set; }

		void SetLastModifiedTime();
	}
}
