/*
 * A response code with a read-only number and CodeType, and a settable message, result flag and
 * instance id.
 */
namespace DotNetAgent.BasicTypes.Communication
{
    public interface IResponseCode
    {
        int Code { get; }

        string Message { get; set; }

        ResponseCodeType CodeType { get; }

        bool Result { get; set; }

        string InstanceId { get; set; }
    }
}
