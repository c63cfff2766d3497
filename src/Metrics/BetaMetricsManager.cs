/*
 * Holds one BetaMetricsManager, created when the class is first touched and exposed as
 * IMetricManager, which MetricsController switches to and from.
 */
using DotNetAgent.BasicTypes.Managers;

namespace DotNetAgent.Metrics
{
    public class BetaMetricsManager : MetricsManager
    {
        private static volatile BetaMetricsManager instance = new BetaMetricsManager();

        private BetaMetricsManager() { }

        public static IMetricManager Instance
        {
            get { return instance; }
        }
    }
}
