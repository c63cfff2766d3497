/*
 * Stores methods from a JSON string and executes under a configuration manager.
 */
using DotNetAgent.BasicTypes.Config;

namespace DotNetAgent.BasicTypes.ThreadProfiling
{
    public interface IThreadProfilingManager
    {
        void StoreMethods(string jsonData);
        void Execute(IConfigurationManager configManager);

    }
}
