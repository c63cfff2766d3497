/*
 * Kinds of host application an agent can report.
 */
using DotNetAgent.BasicTypes.Services;

namespace DotNetAgent.BasicTypes.Communication
{
    public enum ApplicationType
    {
        DOTNET_SERVICE,
        DOTNET_DESKTOP,

        DOTNET_COREWEB,
        DOTNET_CORE,

        /// <summary>
        /// The explicit 80 breaks the 0 to 3 run above, so DOTNET_AZURE_APP_SERVICE takes 81.
        /// </summary>
        DOTNET = 80,
        DOTNET_AZURE_APP_SERVICE
    }
}
