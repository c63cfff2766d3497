/*
 * Builds the HTTP request model for a function invocation from its first argument, reading
 * ExecutionContext.FunctionName by reflection. If any step of that lookup fails, the finally block
 * names the request after the traced method instead.
 */
using DotNetAgent.BasicTypes.Sequences;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Reflection;
using BT = DotNetAgent.BasicTypes;

namespace DotNetAgent.Trackers.http.Cloud
{
    public class AzureFunctionTracker : HttpRequestTracker
    {
        public AzureFunctionTracker(ISequence sequence, BT.IJointPointSignature signature, BT.Managers.IMetricManager metricManager)
            : base(sequence, signature, metricManager)
        {

        }

        public override void CreateHttpRequest()
        {
            try
            {
                try
                {
                    // Add in try-catch as the arguments are captured in weakreference and Target can be null if GC happens
                    object arg = null;
                    // An empty argument list throws here. The inner catch logs it, and the finally
                    // still sets the fallback request.
                    if (Signature.MethodArgs[0].IsAlive)
                        arg = Signature.MethodArgs[0].Target;
                    if (arg != null)
                    {
                        var executionContext = GetPropertyValue(arg, "ExecutionContext");
                        if (executionContext != null)
                        {
                            var functionName = GetPropertyValue(executionContext, "FunctionName");
                            if (functionName != null)
                            {
                                // Only the function name is known, so the other request fields are
                                // left empty.
                                HttpRequest = new HttpRequestAdaptor(functionName.ToString(), string.Empty, string.Empty, string.Empty, false);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    AgentLogger.Instance.Log.ErrorFormat("Ex: {0}", e.ToString());
                }
            }
            finally
            {
                // This runs on every exit path, so a failed lookup at any step still leaves a
                // request named after the traced method.
                if (HttpRequest == null)
                {
                    HttpRequest = new HttpRequestAdaptor(Signature.MethodName, string.Empty, string.Empty, string.Empty, false);
                }
            }
        }

        /// <summary>
        /// Returns the value of a public instance property, or null when the type has no such
        /// property. The object must not be null.
        /// </summary>
        protected object GetPropertyValue(object obj, string propertyName)
        {
            object val = null;
            if (obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public) != null)
            {
                // The property is looked up a second time to read it, so a property that exists
                // but returns null also gives null.
                val = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public).GetValue(obj, null);
            }
            return val;
        }
    }
}
