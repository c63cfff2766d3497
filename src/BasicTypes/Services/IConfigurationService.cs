/*
 * Service that adds a parameterless configuration refresh to start and stop.
 */
namespace DotNetAgent.BasicTypes.Services
{
    public interface IConfigurationService : IService
    {
        void RefreshConfiguration();
    }
}
