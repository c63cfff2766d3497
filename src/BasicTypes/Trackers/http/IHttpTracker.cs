/*
 * Tracker carrying an HTTP request and an untyped response, with a request creation step and a
 * status code setter.
 */
using DotNetAgent.BasicTypes.Http;

namespace DotNetAgent.BasicTypes.Trackers.http
{
    public interface IHttpTracker:ITracker{
        IHttpRequest HttpRequest { get; }
        object HttpResponse { get; }

        void CreateHttpRequest();
        void SetResponseStatus(int statusCode);
    }
}
