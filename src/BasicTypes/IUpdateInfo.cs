/*
 * Update status record. The version, status code and exception text are read-only and change
 * through setter methods, plus Save.
 */
namespace DotNetAgent.BasicTypes
{
    public interface IUpdateInfo
    {
        string UpdateVersion { get; }

        int UpdateStatus { get; }

        string ExceptionInfo { get; }

        void SetStatus(int status);

        void SetVersion(string version);

        void SetExceptionInfo(string exceptionInfo);

        void Save();

    }
}
