/*
 * Turns server responses into response codes, and raises events when configuration is updated or
 * an update becomes available or is cancelled. Codes can be looked up by enum type or by raw
 * integer.
 */
using System;
using System.Collections;
using DotNetAgent.BasicTypes.Config;
namespace DotNetAgent.BasicTypes.Communication
{
    public interface IResponseManager
    {
        event EventHandler<ConfigUpdateEventArgs> ConfigUpdated;
        event EventHandler<UpdateEventArgs> UpdateAvailable;
        event EventHandler UpdateCancelled;
        IResponseCode ConnectionResponse(object responseObj);
        IResponseCode SendResponse(object responseObj);
        IResponseCode GetResponseCode(ResponseCodeType resType);
        IResponseCode GetResponseCode(int responseCode);
        /// <summary>
        /// Takes raw response text and returns configuration entries as a Hashtable.
        /// </summary>
        Hashtable UpdateConfiguration(string response);
    }
}
