/*
 * Builds connection info without a signature and overrides only the component step, which sets the
 * fixed name HANDLED_EXCEPTIONS.
 */
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class ExceptionConnBuilder : ConnectionInfoBuilder
    {
        public ExceptionConnBuilder() : base(null) { }

        public override void BuildComponent()
        {
            try
            {
                this.ComponentName = "HANDLED_EXCEPTIONS";
            }
            catch { }
        }
    }
}
