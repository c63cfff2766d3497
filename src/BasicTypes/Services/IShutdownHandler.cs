/*
 * Shuts down in response to a response code object.
 */
using DotNetAgent.BasicTypes.Communication;

namespace DotNetAgent.BasicTypes.Services
{
    public interface IShutdownHandler
    {
        void ShutDown(IResponseCode response);
    }
}
