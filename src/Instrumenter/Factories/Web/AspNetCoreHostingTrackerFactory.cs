/*
 * Runs during application setup and adds the agent middleware to the request pipeline, so requests
 * pass through it. That middleware ends its own transactions, so finishing here does nothing.
 */
using System;
using DotNetAgent.BasicTypes.Http;
using DotNetAgent.BasicTypes;
using DotNetAgent.Trackers.http;
using DotNetAgent.BasicTypes.Trackers.http;
using WelreRel.DotNetAgent.Logging;

using DotNetAgent.Trackers.ConnectionBuilders;
using DotNetAgent.Instrumenter.Factories;
using DotNetAgent.BasicTypes.Sequences;
using Microsoft.AspNetCore.Builder;

namespace DotNetAgent.Instrumenter.Factories.Web
{
    public class AspNetCoreHostingTrackerFactory
    {
        public static void InvokeTracker(object thisObj,object param1,object param2
                                                            ,object methodName,object context)
        {
            // If param2 is not an IApplicationBuilder, the cast yields null, the registration
            // throws and the catch only logs it.
            try {
                (param2 as IApplicationBuilder).UseMiddleware<APMInsightMiddleware>();
                
            }
            catch(Exception e)
            {
                AgentLogger.Instance.Log.ErrorFormat("Ex : {0}", e.ToString());
            }
        }
        public static void FinishTracker(object dummy)
        {
        }
        
    }
}
