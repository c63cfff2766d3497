/*
 * Outcomes that a server response can map to.
 */
namespace DotNetAgent.BasicTypes.Communication
{
    public enum ResponseCodeType
    {
        /// <summary>
        /// Values run without gaps from -2 to 12. LicenseInstancesExceeded is 0, so
        /// default(ResponseCodeType) is that value and not Normal.
        /// </summary>
        NotConnected = -2,
        LicenseExpired = -1,
        LicenseInstancesExceeded = 0,
        InstanceAddFailed = 1,
        InsufficientCredits = 2,
        AgentShutdown = 3,
        AgentDelete = 4,
        AgentInvalid = 5,
        UnManageAgent = 6,
        ManageAgent = 7,
        LicenseOk = 8,
        ConfigUpdated = 9,
        Normal = 10,
        Exception = 11,
        Empty = 12
    }
}
