/*
 * Exposes a sampling factor multiplier, with an update call that takes a Hashtable map.
 */
using System.Collections;

namespace DotNetAgent.BasicTypes.Config
{
    public interface IAPMApplicationConfigMultiplier
    {
        int SamplingFactorMultiplier { get; }

        void UpdateMultiplier(Hashtable multiplierMap);
    }
}
