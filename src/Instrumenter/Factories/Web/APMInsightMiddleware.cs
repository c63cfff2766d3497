/*
 * Wraps each ASP.NET Core request in an agent transaction. TransactionFactory starts the
 * transaction before the rest of the pipeline runs and ends it afterwards with the response
 * status. A response-start callback adds distributed-tracing data to the outgoing headers. An
 * exception that escapes the pipeline is recorded through UnHandledExceptionTrackerFactory with
 * status 500 and then rethrown. Agent failures in the other steps are logged or swallowed, so they
 * do not change the request.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using local=DotNetAgent.Util.Exceptions;
using WelreRel.DotNetAgent.Logging;
using Microsoft.AspNetCore.Diagnostics;
using DotNetAgent.Trackers.DistributedTracing;


namespace DotNetAgent.Instrumenter.Factories.Web
{
    public class APMInsightMiddleware
    {
        private readonly RequestDelegate _next;

        public APMInsightMiddleware(RequestDelegate next, ILoggerFactory loggerFactory)
        {
            this._next = next;
        }

        public async Task Invoke(HttpContext context)
        {

            StartTransaction(context);
            // Registered before the pipeline runs, so the callback is in place before any later
            // component can start the response.
            SubscribeDTDatainResponse(context);
            try
            {
                await _next.Invoke(context);
            }
            catch (Exception ex)
            {
                // An error that no later component handled goes on to the server, which answers it
                // with 500 (or aborts a response that has already started).
                UnHandledExceptionTrackerFactory.CaptureError(ex, 500);
                throw;
            }
            // Reached only when no exception escaped; on the throwing path CaptureError records
            // the error and this call is skipped.
            EndTransaction(context);
        }

        private void SubscribeDTDatainResponse(HttpContext context)
        {
            try
            {
                if (context == null) return;
                // OnStarting callbacks run just before the headers are sent; registering after the
                // response has started throws, and the empty catch absorbs that.
                context.Response.OnStarting(() =>
                {
                    DTHeaderHandler.SetDTDataInResponse(context);
                    return Task.CompletedTask;
                });
            }
            catch { }
        }

        private void StartTransaction(HttpContext context)
        {
            try
            {
                TransactionFactory.StartTransaction(context);
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", ex.ToString());
            }           
        }

        private void EndTransaction(HttpContext context)
        {
            try
            {
                Exception error = null;
                // Only statuses above 400 look for an error left by the exception-handler
                // middleware. A 500 with such an error is recorded as an error; a 404 with no
                // stored error, or any status of 400 or below, ends normally.
                if (context.Response.StatusCode > 400)
                {
                    error = context.Features.Get<IExceptionHandlerFeature>()?.Error;
                }
                if (error == null)
                {
                    TransactionFactory.EndTransaction(context.Response.StatusCode);
                }
                else {
                    UnHandledExceptionTrackerFactory.CaptureError(error, context.Response.StatusCode);
                }
                
            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", ex.ToString());
            }           

        }
    }
}
