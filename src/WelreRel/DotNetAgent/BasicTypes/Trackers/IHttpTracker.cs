/*
 * Tracker exposing an HTTP request and an untyped response object.
 */
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes.Trackers;

namespace WelreRel.DotNetAgent.BasicTypes.Trackers
{
    public interface IHttpTracker : ITracker
    {
        IHttpRequest HttpRequest { get; }

        object HttpResponse { get; }
    }
}
