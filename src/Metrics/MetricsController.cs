/*
 * Keeps a static reference to the active metric manager, starting with the Alpha instance, and
 * flips it between the Alpha and Beta instances on each ChangeMetricManager call.
 */
using DotNetAgent.BasicTypes.Managers;

namespace DotNetAgent.Metrics
{
    public class MetricsController
    {
        private static IMetricManager activemetricManager = AlphaMetricManager.Instance;

        /// <summary>
        /// Switches Alpha and Beta implimenatations of Metric Manager 
        /// </summary>
        /// <returns>Returns the old Active Metric Manager Instance.</returns>
        public static IMetricManager ChangeMetricManager()
        {
            // The caller gets the manager that was active before the switch, for example Alpha on
            // the first call.
            IMetricManager oldMetricManager = activemetricManager;

            // Anything other than AlphaMetricManager, Beta included, switches back to Alpha.
            if (activemetricManager is AlphaMetricManager)
            {
                activemetricManager = BetaMetricsManager.Instance;
            }
            else
            {
                activemetricManager = AlphaMetricManager.Instance;
            }

            return oldMetricManager;
        }

        public static IMetricManager ActiveMetricManager
        {
            get
            {
                return activemetricManager;
            }
        }
    }
}
