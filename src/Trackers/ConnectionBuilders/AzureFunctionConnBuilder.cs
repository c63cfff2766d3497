/*
 * Connection builder that only copies the component name from the intercepted call's signature.
 * Server and URI building are left to the base class's empty versions, so no host or address is
 * recorded.
 */
using System.Net.Sockets;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Trackers.Components;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class AzureFunctionConnBuilder : ConnectionInfoBuilder
    {
        #region Constructor
        public AzureFunctionConnBuilder(IJointPointSignature signature)
            : base(signature)
        { }
        #endregion Constructor

        #region Methods
        public override void BuildComponent()
        {
            this.ComponentName = Signature.ComponentName;
        }
        #endregion Methods
    }
}
