/*
 * Pairs a response code with an untyped payload object and declares a Clear operation.
 */
namespace DotNetAgent.BasicTypes.Communication
{
    public interface ICommunicationStatus
    {
        IResponseCode Status { get; set; }

        object Data { get; set; }

        void Clear();
    }
}
