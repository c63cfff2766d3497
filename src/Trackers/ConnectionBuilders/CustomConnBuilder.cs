/*
 * Sets the component name straight from the joint-point signature and replaces only the component
 * step of the base builder.
 */
using DotNetAgent.BasicTypes;
using WelreRel.DotNetAgent.Logging;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class CustomConnBuilder : ConnectionInfoBuilder
    {
        public CustomConnBuilder(IJointPointSignature signature) : base(signature) { }

        public override void BuildComponent()
        {
            this.ComponentName = this.Signature.ComponentName;
        }
    }
}
