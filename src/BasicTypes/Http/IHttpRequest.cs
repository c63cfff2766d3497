/*
 * A tracked HTTP request. It holds the URL, virtual path, query string and method, plus parameters
 * that can be added and read back as lists. It also carries a settable response code, and hooks to
 * prepend the method type or replace the URL.
 */
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes.Http
{
    public interface IHttpRequest
    {
        string RequestUrl { get;}

        string VirtualPath { get;}

        string QueryString { get; }

        string MethodType { get; }

        IEnumerable<string> Params { get; }

        void AddParam(string parameterKey, string parameterValue);

        IList<object> GetParamValue(string key);

        
        int HttpResponseCode { get; set; }

        bool CanPrependMethodType { get; }      
        
        void PrependMethodType();

        void UpdateUrl(string url);
    }
}
