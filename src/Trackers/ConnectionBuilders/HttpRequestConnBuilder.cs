/*
 * Passes the signature to the base builder and overrides no build step.
 */
using DotNetAgent.BasicTypes;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class HttpRequestConnBuilder : ConnectionInfoBuilder
    {
        public HttpRequestConnBuilder(IJointPointSignature signature) : base(signature) { }
    }
}
