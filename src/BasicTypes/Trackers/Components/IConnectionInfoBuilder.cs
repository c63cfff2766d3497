/*
 * Builds connection info in three steps (server, component and URI) and exposes the component name
 * and an external flag.
 */
using System;

namespace DotNetAgent.BasicTypes.Trackers.Components
{
    public interface IConnectionInfoBuilder
    {
        String ComponentName { get; }
        IConnectionInfo ConnectionInfo { get; }
        Boolean IsExternal { get; }
        void BuildServer();
        void BuildComponent();
        void BuildUri();
    }
}
