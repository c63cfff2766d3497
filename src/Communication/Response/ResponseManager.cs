/*
 * Base class for the agent's reply handlers, which pairs an abstract reply-parsing contract with
 * one static table of known response codes. Every constructor call runs PopulateResponseCodes,
 * whose ContainsKey guards mean the table is filled once and later calls add nothing. Subclasses
 * look codes up either by ResponseCodeType or by the numeric Code that a server returns.
 * CheckResponseCode is a separate static classification, which works from the type alone and does
 * not consult the table.
 */
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.Protocol;
using System;
using System.Collections;
using System.Collections.Generic;

namespace DotNetAgent.Communication.Response
{
    public abstract class ResponseManager : IResponseManager
    {
        /// <summary>
        /// Static, so every subclass and instance reads the same fifteen entries, keyed by type.
        /// </summary>
        private static readonly Dictionary<ResponseCodeType, IResponseCode> responseCodes = new Dictionary<ResponseCodeType, IResponseCode>();

        public abstract event EventHandler<ConfigUpdateEventArgs>? ConfigUpdated;

        /// <summary>
        /// These events are virtual with protected raisers so that subclasses can override or fire
        /// them. ConfigUpdated is abstract, so each subclass must declare it.
        /// </summary>
        public virtual event EventHandler? UpdateCancelled;
        public virtual event EventHandler<UpdateEventArgs>? UpdateAvailable;

        protected virtual void OnUpdateCancelled(EventArgs e)
        {
            UpdateCancelled?.Invoke(this, e);
        }

        protected virtual void OnUpdateAvailable(UpdateEventArgs e)
        {
            UpdateAvailable?.Invoke(this, e);
        }

        public abstract IResponseCode ConnectionResponse(object responseObj);
        public abstract IResponseCode SendResponse(object responseObj);
        public abstract Hashtable? UpdateConfiguration(string response);

        /// <summary>
        /// The protocol argument is accepted but not stored; construction only ensures that the
        /// code table is filled.
        /// </summary>
        public ResponseManager(ICommunicationProtocol protocol)
        {
            PopulateResponseCodes();
        }

        /// <summary>
        /// The ContainsKey checks make this step idempotent. Without them, the second instance
        /// constructed would hit Dictionary.Add's ArgumentException for a duplicate key.
        /// </summary>
        private static void PopulateResponseCodes()
        {
            // The licence entries use literal codes 700 to 704, while the others take their codes
            // from ResponseCodeConstants.
            if (!responseCodes.ContainsKey(ResponseCodeType.LicenseOk))
                responseCodes.Add(ResponseCodeType.LicenseOk, new ResponseCode(700, "License check successfully completed.", ResponseCodeType.LicenseOk, true));

            if (!responseCodes.ContainsKey(ResponseCodeType.LicenseExpired))
                responseCodes.Add(ResponseCodeType.LicenseExpired, new ResponseCode(701, "License expired. Kindly update license!", ResponseCodeType.LicenseExpired, false));

            if (!responseCodes.ContainsKey(ResponseCodeType.AgentDelete))
                responseCodes.Add(ResponseCodeType.AgentDelete, new ResponseCode(ResponseCodeConstants.DELETE_AGENT, "Delete the agent.", ResponseCodeType.AgentDelete, false));

            if (!responseCodes.ContainsKey(ResponseCodeType.AgentInvalid))
                responseCodes.Add(ResponseCodeType.AgentInvalid, new ResponseCode(ResponseCodeConstants.INVALID_AGENT, "Invalid Response code. Delete the agent", ResponseCodeType.AgentInvalid, false));

            if (!responseCodes.ContainsKey(ResponseCodeType.UnManageAgent))
                responseCodes.Add(ResponseCodeType.UnManageAgent, new ResponseCode(ResponseCodeConstants.UNMANAGE_AGENT, "Agent unmanaged.", ResponseCodeType.UnManageAgent, false));

            if (!responseCodes.ContainsKey(ResponseCodeType.ManageAgent))
                responseCodes.Add(ResponseCodeType.ManageAgent, new ResponseCode(ResponseCodeConstants.MANAGE_AGENT, "Manage the agent.", ResponseCodeType.ManageAgent, true));

            if (!responseCodes.ContainsKey(ResponseCodeType.ConfigUpdated))
                responseCodes.Add(ResponseCodeType.ConfigUpdated, new ResponseCode(ResponseCodeConstants.AGENT_CONFIG_UPDATED, "Agent configuration updated.", ResponseCodeType.ConfigUpdated, true));

            if (!responseCodes.ContainsKey(ResponseCodeType.NotConnected))
                responseCodes.Add(ResponseCodeType.NotConnected, new ResponseCode(ResponseCodeConstants.NOT_CONNECTED, "Not connected", ResponseCodeType.NotConnected, false));

            // Normal and Empty carry empty messages, so their log lines show a blank message.
            if (!responseCodes.ContainsKey(ResponseCodeType.Normal))
                responseCodes.Add(ResponseCodeType.Normal, new ResponseCode(ResponseCodeConstants.NORMAL, "", ResponseCodeType.Normal, true));

            if (!responseCodes.ContainsKey(ResponseCodeType.Empty))
                responseCodes.Add(ResponseCodeType.Empty, new ResponseCode(ResponseCodeConstants.EMPTY, "", ResponseCodeType.Empty, true));

            if (!responseCodes.ContainsKey(ResponseCodeType.Exception))
                responseCodes.Add(ResponseCodeType.Exception, new ResponseCode(ResponseCodeConstants.EXCEPTION, "Exception occured in the host.", ResponseCodeType.Exception, false));

            if (!responseCodes.ContainsKey(ResponseCodeType.AgentShutdown))
                responseCodes.Add(ResponseCodeType.AgentShutdown, new ResponseCode(ResponseCodeConstants.AGENT_SHUTDOWN, "Agent is shutdown.", ResponseCodeType.AgentShutdown, false));

            if (!responseCodes.ContainsKey(ResponseCodeType.LicenseInstancesExceeded))
                responseCodes.Add(ResponseCodeType.LicenseInstancesExceeded, new ResponseCode(702, "No. of licenses exceeded.", ResponseCodeType.LicenseInstancesExceeded, false));

            if (!responseCodes.ContainsKey(ResponseCodeType.InstanceAddFailed))
                responseCodes.Add(ResponseCodeType.InstanceAddFailed, new ResponseCode(703, "Internal server error occured while evaluating license.", ResponseCodeType.InstanceAddFailed, false));

            if (!responseCodes.ContainsKey(ResponseCodeType.InsufficientCredits))
                responseCodes.Add(ResponseCodeType.InsufficientCredits, new ResponseCode(704, "Insufficient credits in user account!", ResponseCodeType.InsufficientCredits, false));
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for any ResponseCodeType value that
        /// PopulateResponseCodes did not add.
        /// </summary>
        public IResponseCode GetResponseCode(ResponseCodeType resType)
        {
            return responseCodes[resType];
        }

        /// <summary>
        /// Scans the table's values linearly and returns the first entry whose Code matches, or
        /// null when none does. Dictionary enumeration order is not guaranteed, so if two entries
        /// ever shared a Code, which one is returned would be unspecified.
        /// </summary>
        public IResponseCode? GetResponseCode(int responseCode)
        {
            IResponseCode? resCode = null;
            foreach (var value in responseCodes.Values)
            {
                if (value.Code == responseCode)
                {
                    resCode = value;
                    break;
                }
            }
            return resCode;
        }

        /// <summary>
        /// Returns true for ten types and false for NotConnected, Exception,
        /// LicenseInstancesExceeded, InstanceAddFailed, InsufficientCredits and any other value. It
        /// ignores the table's boolean flag. For example, LicenseExpired is registered with false
        /// but yields true here.
        /// </summary>
        public static bool CheckResponseCode(ResponseCodeType codeType)
        {
            var retVal = false;
            switch (codeType)
            {
                case ResponseCodeType.LicenseExpired:
                case ResponseCodeType.AgentShutdown:
                case ResponseCodeType.AgentDelete:
                case ResponseCodeType.AgentInvalid:
                case ResponseCodeType.UnManageAgent:
                case ResponseCodeType.ManageAgent:
                case ResponseCodeType.LicenseOk:
                case ResponseCodeType.ConfigUpdated:
                case ResponseCodeType.Normal:
                case ResponseCodeType.Empty:
                    retVal = true;
                    break;
            }
            return retVal;
        }

    }
}
