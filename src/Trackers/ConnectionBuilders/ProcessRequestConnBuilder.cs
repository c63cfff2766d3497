/*
 * Reuses the base builder for an incoming request and replaces only the component step, which sets
 * the fixed name PROCESS_REQUEST.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.Trackers;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class ProcessRequestConnBuilder : ConnectionInfoBuilder
    {
        public ProcessRequestConnBuilder(IJointPointSignature signature) : base(signature) { }

        public override void BuildComponent()
        {
            try
            {
                this.ComponentName = "PROCESS_REQUEST";
            }
            catch { }
        }
    }
}
