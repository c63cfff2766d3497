/*
 * Two IPC states, connect and reconnect, valued 0 and 1 by default.
 */
namespace DotNetAgent.Communication
{
    public enum IPCStatus
    {
        IPCConnect,
        IPCReconnect
    }
}
