/*
 * Base for the agent's transports. It tracks the start of the current reporting window as
 * milliseconds since the Unix epoch, and it turns protocol writers into the JSON payload that
 * subclasses send. The window start is set at construction; subclasses move it forward after
 * sending, and CreateData reads it whenever it builds a payload.
 */
using DotNetAgent.BasicTypes.Communication;
using DotNetAgent.BasicTypes.Config;
using DotNetAgent.BasicTypes.JSON;
using DotNetAgent.BasicTypes.Protocol;
using DotNetAgent.Communication.Response;
using WelreRel.DotNetAgent.Logging;
using System;
using System.Collections.Generic;

namespace DotNetAgent.Communication
{
    public abstract class CommunicationProtocol : ICommunicationProtocol
    {
        public abstract IResponseManager ResponseManager
        {
            get;
            protected set;
        }

        /// <summary>
        /// Unix epoch; subtracting it from DateTime.UtcNow gives milliseconds since 1970 in UTC,
        /// which is the unit of both timestamps in the payload.
        /// </summary>
        private readonly DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0);
        public CommunicationProtocol(IConfigurationManager configManager)
        {
            LastReportedTime = (long)(DateTime.UtcNow - baseTime).TotalMilliseconds;
        }

        /// <summary>
        /// Start of the current reporting window, in epoch milliseconds; it becomes the first
        /// element of non-trace payloads.
        /// </summary>
        protected long LastReportedTime
        {
            get;
            set;
        }

        protected long CurrMilliSeconds
        {
            get
            {
                return (long)(DateTime.UtcNow - baseTime).TotalMilliseconds;
            }
        }

        public abstract object GetConnectionInfo(string applicationName, ApplicationType applicationType);
        public abstract ICommunicationStatus Connect(object param);

        public abstract ICommunicationStatus Send(object data);
        public abstract ICommunicationStatus Send(string operation, object data, object additionalInfo);

        public abstract ICommunicationStatus SendThreadProfileData(string operation, object data, object additionalInfo);
        public abstract void SendConfiguration();
        public abstract void Initialize(string instanceName);

        /// <summary>
        /// Builds a three-element JSON array: window start, current time, and the list that each
        /// IJSONWriter appends its objects to. If data is not a List&lt;IProtocolWriter&gt;, or a
        /// writer is not an IJSONWriter, nothing is added for it, so the third element can be an
        /// empty list.
        /// </summary>
        public virtual string CreateData(string operation, object data)
        {
            List<IProtocolWriter> pwriters = data as List<IProtocolWriter>;
            List<Object> jsonObjects = new List<Object>();
            if (pwriters != null)
            {
                if (pwriters.Count > 0)
                {
                    foreach (IProtocolWriter pwriter in pwriters)
                    {
                        IJSONWriter jSONWriter = pwriter as IJSONWriter;
                        if (jSONWriter != null)
                        {
                            jSONWriter.AddJSONObject(jsonObjects);
                        }
                    }
                }
            }
            long lastReportedTime = LastReportedTime;
            // For "trace" the window start is replaced by the current time. With LastReportedTime
            // 1000 and the clock at 5000, a trace payload begins about [5000, 5000, ...] and a
            // "data" payload begins [1000, 5000, ...].
            if (operation == "trace")
            {
                lastReportedTime = CurrMilliSeconds;
            }
            return JSONAdaptor.JSONFormatter.Instance.ToJSON(new List<object>
                {
                    lastReportedTime,
                    CurrMilliSeconds,
                    jsonObjects
                });
        }

        public abstract void Stop(object param);
    }


}
