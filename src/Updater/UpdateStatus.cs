namespace DotNetAgent.Updater
{
    /// <summary>
    /// Update states set by the agent service, apart from the error codes in Constants and
    /// UpdateService.
    /// </summary>
    public static class UpdateStatus
    {
        public const int CheckUpdateCompleted = 20;
    }
}
