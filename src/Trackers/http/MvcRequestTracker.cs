/*
 * Tracks an MVC controller action and reads its routing details by reflection from the
 * controller's private _controllerContext field. CreateHttpRequest rewrites the root request's URL
 * to the virtual path followed by the controller and action. GetFormattedMethodName names the
 * tracker after the action method's declaring type and name. Both reflection paths use
 * GetControllerContextField and return empty strings on any failure.
 */
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes.Managers;
using DotNetAgent.BasicTypes.Sequences;
using WelreRel.DotNetAgent.Logging;
using Microsoft.AspNetCore.Routing;
using System;
using System.Reflection;
using System.Text;
using BT = DotNetAgent.BasicTypes;
using M = DotNetAgent.Metrics;
using MT = DotNetAgent.BasicTypes.Metrics;

namespace DotNetAgent.Trackers.http
{
    public class MvcRequestTracker : HttpRequestTracker
    {
        public MvcRequestTracker(ISequence sequence, BT.IJointPointSignature signature, IMetricManager metricManager) : base(sequence, signature, metricManager)
        {

        }

        /// <summary>
        /// The URL of the request passed in is updated in place; a null request or an empty built
        /// URL leaves it untouched.
        /// </summary>
        public void CreateHttpRequest(IHttpRequest rootHttpRequest)
        {
            try
            {
                if (rootHttpRequest != null)
                {
                    // For example, virtual path "/app/" with controller "Home" and action "Index"
                    // gives "/app/Home/Index". Without route values it gives "/app//", which is
                    // still non-empty and so is applied.
                    string reqUrl = GetRequestUrl(rootHttpRequest.VirtualPath);
                    if (!string.IsNullOrEmpty(reqUrl))
                    {
                        rootHttpRequest.UpdateUrl(reqUrl);
                    }
                }
            }
            catch (Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in creating request for Mvc.. {0}", e.Message);
            }
        }

        public override string GetFormattedMethodName()
        {
            StringBuilder methodName = new StringBuilder();
            string name = GetMethodName();
            // When reflection returns an empty name, the signature's method name is used instead.
            if (string.IsNullOrEmpty(name))
                name = this.Signature.MethodName;

            methodName.Append(name);
            methodName.Append("()");

            if (Exception != null)
            {
                string exceptionType = Exception.ExceptionType;
                // For example, "Shop.OrdersController.Index() Error:
                // System.InvalidOperationException".
                methodName.Append(" Error").Append(": ").Append(exceptionType);
            }

            return methodName.ToString();
        }

        private string GetMethodName()
        {
            try
            {
                // A null controller throws on GetType; the catch logs it and an empty string is
                // returned.
                var controller = Signature.ThisObject;
                object _controllerCtx = null;
                FieldInfo ctxField = GetControllerContextField(controller.GetType());
                if(ctxField != null)
                    _controllerCtx = ctxField.GetValue(controller);
                if (_controllerCtx != null)
                {
                    object actionDesc = null;
                    // The context hides the base ActionDescriptor with its own; asking for the
                    // declared one alone avoids an ambiguous match.
                    if(_controllerCtx.GetType().GetProperty("ActionDescriptor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) != null)
                        actionDesc = _controllerCtx.GetType().GetProperty("ActionDescriptor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).GetValue(_controllerCtx);
                    if (actionDesc != null)
                    {
                        object mtdInfo = null;
                        if(actionDesc.GetType().GetProperty("MethodInfo", BindingFlags.Public | BindingFlags.Instance) != null)
                            mtdInfo = actionDesc.GetType().GetProperty("MethodInfo", BindingFlags.Public | BindingFlags.Instance).GetValue(actionDesc);
                        if (mtdInfo != null)
                        {
                            MethodInfo methodInfo = mtdInfo as MethodInfo;
                            // DeclaringType prints as its full type name, giving for example
                            // "Shop.OrdersController.Index".
                            return string.Format("{0}.{1}", methodInfo.DeclaringType, methodInfo.Name);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in GetMethodName: {0}", e.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// The field is private to the controller base class, which GetField on a derived type does
        /// not see, so the type and its base types are searched in turn.
        /// </summary>
        private static FieldInfo GetControllerContextField(Type type)
        {
            FieldInfo field = null;
            // The loop stops at the first type in the chain that declares the field; if no type
            // declares it, the result is null.
            for (; type != null && field == null; type = type.BaseType)
                field = type.GetField("_controllerContext", BindingFlags.NonPublic | BindingFlags.Instance);
            return field;
        }

        private string GetRequestUrl(string virtualPath)
        {
            try
            {
                string controller = string.Empty, action = string.Empty;
                GetControllerAction(out controller, out action);

                // The virtual path is used exactly as given, so its trailing slash decides whether
                // a separator comes before the controller.
                return string.Format("{0}{1}/{2}", virtualPath, controller, action);
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in GetRequestUrl: {0}", e.Message);
            }
            return string.Empty;
        }

        private void GetControllerAction(out string controller, out string action)
        {
            controller = string.Empty;
            action = string.Empty;
            try
            {
                // With no controller instance, both outputs stay empty.
                if (Signature.ThisObject == null)
                    return;
                var thisObj = Signature.ThisObject;
                object _controllerCtx = null;
                FieldInfo ctxField = GetControllerContextField(thisObj.GetType());
                if(ctxField != null)
                    _controllerCtx = ctxField.GetValue(thisObj);
                if (_controllerCtx != null)
                {
                    RouteData routeData = null;
                    // The cast gives null for any type other than RouteData, and both outputs then
                    // stay empty.
                    if(_controllerCtx.GetType().GetProperty("RouteData", BindingFlags.Public | BindingFlags.Instance) != null)
                        routeData = _controllerCtx.GetType().GetProperty("RouteData", BindingFlags.Public | BindingFlags.Instance).GetValue(_controllerCtx, null) as RouteData;
                    if (routeData != null)
                    {
                        var controllerVal = routeData.Values["controller"];
                        var actionVal = routeData.Values["action"];
                        // Both route values are required; if either is missing, both outputs stay
                        // empty.
                        if (controllerVal != null && actionVal != null)
                        {
                            controller = controllerVal.ToString();
                            action = actionVal.ToString();
                        }
                    }
                }
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Exception in GetControllerAction: {0}", e.Message);
            }
        }
    }
}
