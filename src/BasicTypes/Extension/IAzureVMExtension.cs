/*
 * Azure VM extension contract with init, status reporting and settings refresh.
 */
namespace DotNetAgent.BasicTypes.Extension
{
    public interface IAzureVMExtension
    {
        void Init();

        /// <summary>
        /// Status code defaults to 0 and message to empty, so callers may pass only the operation
        /// and the status.
        /// </summary>
        void UpdateStatus(string operation, StatusEnumeration status, int statusCode = 0, string message = "");

        void UpdateSettings();
    }

    public enum StatusEnumeration
    {
        transitioning,
        error,
        success,
        warning
    }
}
