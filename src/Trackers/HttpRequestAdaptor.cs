using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Http;
using System;
using System.Collections.Generic;

namespace DotNetAgent.Trackers
{
    /// <summary>
    /// Implements the request wrapper 
    /// Sets all the information to the wrapper for tracking and provides abstraction for the values
    /// </summary>
    public class HttpRequestAdaptor : IHttpRequest
    {
        private Uri uri;
        private char[] SEPERATORS = new char[] { ',' };
        private string rawUrl = string.Empty;
        private IDictionary<String, String> httpParams = null;
        private bool isMvcUrlSet = false;

        /// <summary>
        /// Initializes the http request object
        /// </summary>
        public HttpRequestAdaptor(Uri url, string methodType, string virtualPath)
        {
            // With a Uri, RequestUrl returns only the AbsolutePath, and rawUrl is not used for it.
            rawUrl = url.AbsoluteUri;
            uri = url;
            VirtualPath = virtualPath;
            Initialize(methodType, url.Query);
        }

        /// <summary>
        /// Initializes the http request object
        /// </summary>
        public HttpRequestAdaptor(Uri url, string methodType)
        {
            rawUrl = url.AbsoluteUri;
            uri = url;
            Initialize(methodType, url.Query);
        }

        public HttpRequestAdaptor(String urlPath, string methodType, String queryString, String virtualPath)
        {
            rawUrl = urlPath;
            // The base path always gets a trailing "/", so an empty base path becomes "/".
            VirtualPath = virtualPath + "/";
            Initialize(methodType, queryString);
        }

        public HttpRequestAdaptor(String urlPath, string methodType, String queryString, String virtualPath, bool canPrependMethodType) : this(urlPath, methodType, queryString, virtualPath)
        {
            this.CanPrependMethodType = canPrependMethodType;
        }

        /// <summary>
        /// Url path for the given request
        /// </summary>
        public String RequestUrl
        {
            get
            {
                string requestUrl = rawUrl;
                // A Uri, when given, takes priority over rawUrl, so UpdateUrl has no effect on
                // RequestUrl for adaptors built from a Uri.
                if (uri != null) requestUrl = uri.AbsolutePath;
                return requestUrl;
            }
        }

        /// <summary>
        /// To update the url for the instance
        /// </summary>
        /// <param name="url"></param>
        public void UpdateUrl(string url)
        {
            // Only the first update is applied; later calls are ignored.
            if (!isMvcUrlSet)
            {
                rawUrl = url;
                isMvcUrlSet = true;
            }
        }

        /// <summary>
        /// Http method to invoke the request
        /// </summary>
        public String MethodType { get; private set; }

        /// <summary>
        /// Gets the query string for the url
        /// </summary>
        public String QueryString { get; private set; }

        /// <summary>
        /// Http params that are passed to the url
        /// </summary>
        public System.Collections.Generic.IEnumerable<String> Params
        {
            get
            {
                // Null, not an empty list, until the first AddParam call.
                if (httpParams == null) return null;
                return httpParams.Keys;
            }
        }

        /// <summary>
        /// Http request response code
        /// </summary>
        public int HttpResponseCode { get; set; }

        /// <summary>
        /// Virtual path for current url if available
        /// </summary>
        public String VirtualPath { get; set; }

        #region Http Param methods

        /// <summary>
        /// Add a http parameter to the list
        /// </summary>
        public void AddParam(String parameterKey, String parameterValue)
        {
            if (httpParams == null)  httpParams = new Dictionary<string, string>();

            if (String.IsNullOrEmpty(parameterKey)) return;

            // For a duplicate key, the first value is kept.
            if (!httpParams.ContainsKey(parameterKey)) httpParams.Add(parameterKey, parameterValue);
        }

        /// <summary>
        /// Gets the value for specified key
        /// </summary>
        public System.Collections.Generic.IList<Object> GetParamValue(String key)
        {
            if (httpParams == null) return null;

            List<object> paramValues = new List<object>();
            String value;
            if (httpParams.TryGetValue(key, out value))
            {
                if (value != null)
                {
                    // A comma-separated value is split into parts, with empty parts dropped:
                    // "a,,b" gives "a" and "b".
                    paramValues.AddRange(value.Split(this.SEPERATORS, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            return paramValues;
        }

        #endregion

        /// <summary>
        /// Initialize the values (if available) to the wrapper
        /// </summary>
        private void Initialize(string methodType, String queryString)
        {
            // A null queryString throws here. The leading "?" is removed, so "?x=1" becomes "x=1".
            // The response code defaults to 200 until it is set.
            QueryString = queryString.TrimStart(new char[] { '?' });
            MethodType = methodType;
            HttpResponseCode = BasicTypesConstants.HTTP_RESPONSE_CODE_DV;
        }

        public void PrependMethodType()
        {
            this.CanPrependMethodType = true;
        }

        public bool CanPrependMethodType { get; private set; }
    }
}
