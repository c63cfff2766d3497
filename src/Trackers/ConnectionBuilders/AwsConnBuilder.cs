/*
 * Connection builder that only copies the component name from the intercepted call's signature.
 * Server and URI building are left to the base class, whose versions do nothing.
 */
using System.Net.Sockets;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Trackers.Components;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class AwsConnBuilder : ConnectionInfoBuilder
    {
        #region Constructor
        public AwsConnBuilder(IJointPointSignature signature)
            : base(signature)
        { }
        #endregion Constructor

        #region Method
        public override void BuildComponent()
        {
            this.ComponentName = Signature.ComponentName;
        }
        #endregion Method
    }
}
