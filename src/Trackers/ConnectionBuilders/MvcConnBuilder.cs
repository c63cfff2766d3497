/*
 * Passes the signature to the base builder and keeps every inherited build step unchanged.
 */
using DotNetAgent.BasicTypes;

namespace DotNetAgent.Trackers.ConnectionBuilders
{
    public class MvcConnBuilder : ConnectionInfoBuilder
    {
        public MvcConnBuilder(IJointPointSignature signature) : base(signature) { }
    }
}
