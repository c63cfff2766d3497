/*
 * Tracks an HTTP request by building an IHttpRequest wrapper from the ASP.NET Core HttpContext
 * passed as the traced method's first argument. It then uses that wrapper's URL as the tracker's
 * identity. CreateHttpRequest is meant to run before UniqueId or SetResponseStatus, since both
 * read HttpRequest without a null check. The tracker reports metrics only when it is the root
 * tracker, and it appends the external URL from its connection info to its formatted method name.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes.Metrics;
using DotNetAgent.BasicTypes.Sequences;
using DotNetAgent.BasicTypes.StackTraces;
using DotNetAgent.BasicTypes.Trackers;
using DotNetAgent.BasicTypes.Trackers.CountStore;
using DotNetAgent.BasicTypes.Trackers.http;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.Metrics;
using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.Util;
using DotNetAgent.Util.StackTraces;
using WelreRel.DotNetAgent.Logging;
using System;
using Microsoft.AspNetCore.Http;

namespace DotNetAgent.Trackers.http
{
    public class HttpRequestTracker : DefaultTracker, IHttpTracker
    {
        /// <summary>
        /// Creates a HttpRequestTracker to trace a request and response information with http request data
        /// </summary>
        public HttpRequestTracker(ISequence sequence, IJointPointSignature signature, IMetricManager metricManager) : base(sequence, signature, metricManager)
        {
        }

        /// <summary>
        /// Gets the http request
        /// </summary>
        public IHttpRequest HttpRequest { get; protected set; }

        /// <summary>
        /// Gets the http response
        /// </summary>
        public object HttpResponse { get; private set; }

        /// <summary>
        /// Unique ID to identify a tracker in containers
        /// </summary>
        public override object UniqueId
        {
            // Returns the wrapper's RequestUrl. For a wrapper built from a path string, this is
            // that path, or the method name when the fallback was used.
            get { return HttpRequest.RequestUrl.ToString(); }
        }

        /// <summary>
        /// Record metric data in database for this tracker
        /// </summary>
        public override void TrackMetric(IRootTracker rootTracker, IAPMApplicationConfig config)
        {
            // Nested HTTP trackers record nothing through TrackMetric; only the root runs the base
            // recording.
            if (IsRootTracker)
            {
                base.TrackMetric(rootTracker, config);
            }
        }
		
		/// <summary>
		/// Gets formatted method name
		/// </summary>
		public override string GetFormattedMethodName() {
			string shortMethodName = base.GetFormattedMethodName();
			// A name X with external URL api/items becomes X [api/items]. A missing or empty URL
			// leaves the name unchanged.
			if(this.ConnectionInfo != null && !string.IsNullOrEmpty(this.ConnectionInfo.ExternalUrl)) {
				shortMethodName += " [" + this.ConnectionInfo.ExternalUrl + "]";
			}
			return shortMethodName;
		}

        /// <summary>
        /// Creates the http request object in Current
        /// </summary>
        public virtual void CreateHttpRequest()
        {
            try
            {
                // An existing wrapper is kept, so repeated calls do not rebuild it.
                if (HttpRequest == null)
                {
                    try
                    {
                        // The current context is taken from the traced method's first argument
                        HttpContext context = null;
                        // The first argument is held through a reference exposing IsAlive and
                        // Target. A collected argument, or one that is not an HttpContext, leaves
                        // context null.
                        if (this.Signature.MethodArgs != null && this.Signature.MethodArgs.Count > 0)
                        {
                            if (this.Signature.MethodArgs[0].IsAlive)
                            {
                                context = this.Signature.MethodArgs[0].Target as HttpContext;
                            }
                        }
                        if (context != null)
                        {
                            if (context.Request != null)
                            {
                                if (context.Request.Path != null)
                                {
                                    try
                                    {
                                        // Errors from building are logged here and do not escape.
                                        CreateHttpRequest(context);
                                    }
                                    catch (Exception e)
                                    {
                                        AgentLogger.Instance.Log.ErrorFormat("Exception in Current url: {0}", e.Message);
                                    }
                                }
                                else
                                {
                                    AgentLogger.Instance.Log.Error("HttpContext.Current.Request.Url is null.");
                                }
                            }
                            else
                            {
                                AgentLogger.Instance.Log.Error("HttpContext.Current.Request is null.");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AgentLogger.Instance.Log.ErrorFormat("Exception while creating httprequest in Current. {0}", e.Message);
                    }
                }
            }
            finally
            {
                // This fallback in finally ensures HttpRequest is set after the call. When no
                // usable context was found or building failed, the wrapper's URL is the traced
                // method name, with an empty method and query.
                if (HttpRequest == null)
                {
                    HttpRequest = new HttpRequestAdaptor(this.Signature.MethodName, String.Empty, String.Empty, String.Empty);
                }
            }
        }

        /// <summary>
        /// Creates a http wrapper object that will be used to hold url related information
        /// </summary>
        private void CreateHttpRequest(HttpContext context)
        {
            try
            {
                if (context != null && context.Request != null)
                {
                    // Passes the path, method, raw query string and path base. The adaptor appends
                    // a slash to the path base and strips a leading question mark from the query.
                    HttpRequest = new HttpRequestAdaptor(context.Request.Path, context.Request.Method, context.Request.QueryString.Value, context.Request.PathBase);
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception occured while create HttpRequest in agent. {0}-{1}", e.Message, e.StackTrace.ToString());
            }
        }
		
		/// <summary>
		/// Sets the captured status code to the request wrapper
		/// </summary>
        /// <param name="statusCode"></param>
		public void SetResponseStatus(int statusCode)
		{
			// HttpRequest must already exist, so CreateHttpRequest has to be called first.
			HttpRequest.HttpResponseCode = statusCode;
			if(AgentLogger.Instance.Log.IsInfoEnabled) AgentLogger.Instance.Log.InfoFormat("Response code for root tracker is : {0}", HttpRequest.HttpResponseCode);
		}
    }
}
