/*
 * Connects the agent to its server through an AgentInstanceCommunicationProtocol, sends collected
 * data through it and acts on the response codes that come back. Connect runs a blocking retry
 * loop on the caller's thread. Once a connection is accepted, it records the instance id and
 * starts the agent passed to it. Send and SendThreadProfileData hand a communicator's operation
 * and payload to the same protocol, but only Send routes the returned status through
 * HandleResponse. Fatal codes from either Connect or HandleResponse lead to ShutDownService, which
 * disables the agent, clears the alive flags of the metric and thread-profiling services and stops
 * the agent.
 */
using System;
using System.Threading;
using DotNetAgent.Util;
using DotNetAgent.Communication;
using WelreRel.DotNetAgent.Logging;
using DotNetAgent.BasicTypes.Services;
using DotNetAgent.BasicTypes;
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.Services
{
    public class AgentIPCService : IAgentCommunicationService, ISender
    {
        private readonly IAgent agent;
        private readonly ICommunicationProtocol communicationProtocol;
        /// <summary>
        /// Written only by Connect after an accepted connection and read through
        /// IsConnectionSucessful; volatile so a reader on another thread sees the write made by the
        /// connecting thread.
        /// </summary>
        private volatile bool isConnectionSucessful = false;

        public AgentIPCService(IAgent agent)
        {
            this.agent = agent;
            agent.AddService(this);
            // The protocol gets the agent's config manager and application name; CommProtocol,
            // Connect, Send, SendThreadProfileData and Stop all go through this one instance.
            this.communicationProtocol = new AgentInstanceCommunicationProtocol(this.agent.ConfigManager, this.agent.ApplicationName, true);
        }

        public bool IsConnectionSucessful
        {
            get { return isConnectionSucessful; }
        }

        public ICommunicationProtocol CommProtocol
        {
            get
            {
                return communicationProtocol;
            }
        }

        /// <summary>
        /// Holds the last status seen, set by Connect, by Send's response handling and by
        /// UpdateStatus; it keeps its previous value when Send gets a null status back.
        /// </summary>
        public ICommunicationStatus CommunicationStatus { get; private set; }

        public void Connect(object param)
        {
            // A dummy agent never connects, so isConnectionSucessful stays false.
            if (param is IDummyAgent) return;
            // Waits two seconds before the first attempt, so a full run of retries takes about two
            // seconds plus ten one-minute waits.
            Thread.Sleep(2000);
            bool isTryState = true;
            long retryCount = 0;
            while (isTryState)
            {
                try
                {
                    // retryCount counts NotConnected replies, and once it reaches 10 this pass is
                    // the last one. Trace: replies 1 to 10 are NotConnected, each raising
                    // retryCount and sleeping, so the eleventh call to the protocol runs with
                    // isTryState false and whatever it returns ends the loop.
                    if (retryCount >= 10) isTryState = false;

                    CommunicationStatus = communicationProtocol.Connect(param);

                    // A null status gives up at once, with no retry, and stops the agent.
                    if (CommunicationStatus == null)
                    {
                        AgentLogger.Instance.Log.CriticalError("Communication status is null, we will not reconnect.");
                        isTryState = false;
                        ShutDownService();
                        break;
                    }

                    try
                    {
                        // Fatal codes stop the agent here and end retrying, and the else branch
                        // below then only logs them; an exception while reading the code is logged
                        // and ends retrying instead of propagating.
                        switch (CommunicationStatus.Status.CodeType)
                        {
                            case ResponseCodeType.LicenseExpired:
                            case ResponseCodeType.LicenseInstancesExceeded:
                            case ResponseCodeType.InsufficientCredits:
                            case ResponseCodeType.AgentShutdown:
                            case ResponseCodeType.AgentDelete:
                            case ResponseCodeType.AgentInvalid:
                            case ResponseCodeType.Exception:
                                isTryState = false;
                                ShutDownService();
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        AgentLogger.Instance.Log.CriticalErrorFormat("exception while handling response in IPC service {0}", ex.Message);
                        isTryState = false;
                    }

                    // Only NotConnected is retried, and only while attempts remain.
                    if (CommunicationStatus.Status.CodeType == ResponseCodeType.NotConnected && isTryState)
                    {
                        try
                        {
                            try
                            {
                                retryCount++;
                                AgentLogger.Instance.Log.WarnFormat("Unable to connect with server. Will try to reconnect after 1 minute. Attempt no: {0}", retryCount);

                                // If this sleep is interrupted, the interruption is logged and the
                                // loop retries at once.
                                Thread.Sleep(60000 /*wait 1 min and try to connect*/);
                            }
                            catch (Exception ie)
                            {
                                AgentLogger.Instance.Log.WarnFormat("InterruptedException in Connect. {0}", ie.Message);
                            }
                        }
                        finally { }

                        continue;
                    }
                    else
                    {
                        // Any code other than NotConnected, and NotConnected on the last attempt,
                        // ends the loop here, including codes not listed below.
                        isTryState = false;
                        // handle unknown codes and when agent shutsdown
                        bool isGoodConnection = true;
                        // Codes that stopped the agent above, and NotConnected on the last attempt
                        // (stopped below), are only logged.
                        if (CommunicationStatus.Status.CodeType == ResponseCodeType.NotConnected ||
                            CommunicationStatus.Status.CodeType == ResponseCodeType.AgentDelete ||
                            CommunicationStatus.Status.CodeType == ResponseCodeType.AgentInvalid ||
                            CommunicationStatus.Status.CodeType == ResponseCodeType.AgentShutdown ||
                            CommunicationStatus.Status.CodeType == ResponseCodeType.Exception ||
                            CommunicationStatus.Status.CodeType == ResponseCodeType.LicenseExpired ||
                            CommunicationStatus.Status.CodeType == ResponseCodeType.LicenseInstancesExceeded ||
                            CommunicationStatus.Status.CodeType == ResponseCodeType.InsufficientCredits)
                        {
                            AgentLogger.Instance.Log.InfoFormat("Communication msg: {0}",CommunicationStatus.Status.Message);
                            isGoodConnection = false;
                        }

                        // Any code not in the list above, for example LicenseOk, counts as an
                        // accepted connection.
                        if (isGoodConnection)
                        {
                            //good connection, hence, break away
                            isConnectionSucessful = true;
                            AgentLogger.Instance.Log.InfoFormat("Connection successful. {0}",CommunicationStatus.Status.CodeType.ToString());

                            // The accepted reply may carry the server's instance id, which the
                            // agent adopts if it has none. param must be the IAgent to start:
                            // otherwise the cast gives null, the call throws, and the outer catch
                            // turns that into a shutdown.
                            UpdateInstanceId(CommunicationStatus.Status);
                            ((param as IAgent)).StartAgent();
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the protocol or from starting the agent stops retrying
                    // and shuts the agent down.
                    AgentLogger.Instance.Log.ErrorFormat("Exception while connecting to service: {0}",e.Message);
                    AgentLogger.Instance.Log.ErrorFormat("st : {0}", e.StackTrace);
                    isTryState = false;
                    ShutDownService();
                }
            }

            // Reached when the retries ran out without a connection, and also when retryCount is
            // 10 and the loop ended for another reason without one.
            if (retryCount >= 10 && !isConnectionSucessful)
            {
                AgentLogger.Instance.Log.CriticalError("Agent could not connect with service.");
                ShutDownService();
            }
        }

        public void Start(object param)
        {
            AgentLogger.Instance.Log.DebugFormat("Starting.. {0}",GetType().ToString());
        }

        public void Stop(object param)
        {
            AgentLogger.Instance.Log.InfoFormat("{0} stopped",GetType());
            // Stopping delegates to the protocol; isConnectionSucessful is left unchanged.
            CommProtocol.Stop(param);
        }

        public void Send(IAgentCommunicator agentCommunicator, object addnInfo)
        {
            if (agentCommunicator == null)
            {
                AgentLogger.Instance.Log.Error("Agent communicator is null while sending");
                return;
            }

            try
            {

                AgentLogger.Instance.Log.DebugFormat("SENDING {0}...", communicationProtocol.GetType().ToString());
                // Communicate() builds the payload at this point, and the status the protocol
                // returns decides in HandleResponse whether the agent is enabled, disabled or shut
                // down.
                ICommunicationStatus commStatus = communicationProtocol.Send(agentCommunicator.Operation, agentCommunicator.Communicate(), addnInfo);
                HandleResponse(commStatus);

            }
            catch (Exception ex)
            {
                // Errors, including those thrown from HandleResponse, are only logged, so a caller
                // sending on a loop keeps running.
                AgentLogger.Instance.Log.CriticalErrorFormat("Error in communication {0}",ex.Message);
            }
        }

        public void UpdateStatus(ICommunicationStatus status)
        {
            // Replaces the stored status without acting on its code, unlike HandleResponse.
            CommunicationStatus = status;
        }

        private void HandleResponse(ICommunicationStatus commStatus)
        {
            // A null status leaves CommunicationStatus at its previous value and triggers nothing.
            if (commStatus == null)
                return;

            CommunicationStatus = commStatus;

            if (commStatus != null)
            {
                // A status without a response code is treated as fatal.
                if (commStatus.Status == null)
                {
                    ShutDownService();
                    AgentLogger.Instance.Log.CriticalError("Communication status is null. Shutting down agent.");
                    return;
                    
                }

                // Codes not listed, such as NotConnected, change nothing beyond the stored status.
                // ManageAgent, LicenseOk and ConfigUpdated all enable the agent, so a later
                // LicenseOk undoes an earlier UnManageAgent.
                switch (commStatus.Status.CodeType)
                {
                    case ResponseCodeType.LicenseExpired:
                    case ResponseCodeType.LicenseInstancesExceeded:
                    case ResponseCodeType.InsufficientCredits:
                    case ResponseCodeType.AgentShutdown:
				    case ResponseCodeType.AgentDelete:
				    case ResponseCodeType.AgentInvalid:
				    case ResponseCodeType.Exception:
                        AgentLogger.Instance.Log.InfoFormat("Agent received {0} message. Agent will shutdown.", commStatus.Status.CodeType.ToString());
                        ShutDownService();
                        break;
                    case ResponseCodeType.UnManageAgent:
                        AgentLogger.Instance.Log.InfoFormat("Agent received {0} message. Will be disabled", commStatus.Status.CodeType.ToString());
                        DotNetAgent.Instance.DisableAgent();
                        break;   
                    case ResponseCodeType.ManageAgent:
                        DotNetAgent.Instance.EnableAgent();
                        AgentLogger.Instance.Log.InfoFormat("Agent received {0} message. Will be enabled", commStatus.Status.CodeType.ToString());
                        break;

                    case ResponseCodeType.LicenseOk:
                    case ResponseCodeType.ConfigUpdated:
                        DotNetAgent.Instance.EnableAgent();
                        break;
                }

                // Runs for every non-null code, including after a shutdown above.
                UpdateInstanceId(commStatus.Status);
            }

        }

        private void UpdateInstanceId(IResponseCode resCode)
        {
            if (agent != null)
            {

                // An empty id in the response leaves the agent's id alone.
                if (!string.IsNullOrEmpty(resCode.InstanceId))
                {

                    // onetime operation
                    if (string.IsNullOrEmpty(agent.InstanceId))
                    {
                        // The first non-empty id is adopted, and later ones never overwrite it.
                        // Example: the agent has no id and the reply carries X, so X is adopted
                        // and no mismatch is logged; the agent holds X and the reply carries Y, so
                        // the mismatch is logged and X is kept.
                        agent.UpdateInstanceId(resCode.InstanceId);
                    }

                    // instance id mismatch error logging
                    if (agent.InstanceId != resCode.InstanceId)
                    {
                        AgentLogger.Instance.Log.CriticalErrorFormat("Instance Id, mismatch..! {0} - {1}", agent.InstanceId, resCode.InstanceId);
                    }

                }
            }
        }

        private void ShutDownService()
        {
            // Any exception during shutdown is discarded, so the callers in Connect and
            // HandleResponse carry on with their own flow.
            try
            {
                // Disables through the DotNetAgent singleton before stopping the instance held
                // here.
                DotNetAgent.Instance.DisableAgent();

                AgentLogger.Instance.Log.CriticalError("Agent shutdown.");

                // Clearing IsAlive ends AgentService's PrepareAndSend loop after its current
                // cycle. Each service is touched only if it implements IThreadAliveReporter, and
                // StopAgent runs last.
                if (agent != null)
                {
                    (agent.AgentService as IThreadAliveReporter)?.IsAlive = false;
                    (agent.ThreadProfilingService as IThreadAliveReporter)?.IsAlive = false;

					agent.StopAgent();
                }
            }
            catch (Exception) { }
        }
        
        public void SendThreadProfileData(IAgentCommunicator agentCommunicator, object addnInfo)
        {
            if (agentCommunicator == null)
            {
                AgentLogger.Instance.Log.Error("Agent communicator is null while sending thread profile methods..");
                return;
            }

            try
            {

                AgentLogger.Instance.Log.DebugFormat("SENDING {0}...", communicationProtocol.GetType().ToString());
                // Unlike Send, no status from this call reaches HandleResponse, so these sends
                // never enable, disable or stop the agent.
                communicationProtocol.SendThreadProfileData(agentCommunicator.Operation, agentCommunicator.Communicate(), addnInfo);

            }
            catch (Exception ex)
            {
                AgentLogger.Instance.Log.CriticalErrorFormat("Error in communication {0}",ex.Message);
            }
        }

    }
}
