/*
 * Holds only the two Hashtable-based update signatures that IConfig also declares.
 */
using System.Collections;

namespace DotNetAgent.BasicTypes.Config
{
    public interface IConfigUpdate
    {
        void UpdateConfiguration(Hashtable configMap);
        void UpdateMultiplier(Hashtable multiplierMap);
    }
}
