/*
 * Holds one AlphaMetricManager, created when the class is first touched and exposed as
 * IMetricManager, which MetricsController switches to and from.
 */
using DotNetAgent.BasicTypes.Managers;

namespace DotNetAgent.Metrics
{
    public class AlphaMetricManager : MetricsManager
    {
        private static volatile AlphaMetricManager instance = new AlphaMetricManager();

        private AlphaMetricManager() { }

        public static IMetricManager Instance
        {
            get { return instance; }
        }
    }
}
