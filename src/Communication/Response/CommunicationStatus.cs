/*
 * Pairs a response code with an optional payload object. Clear drops the payload but keeps the
 * status.
 */
using System;
using DotNetAgent.BasicTypes.Communication; 
namespace DotNetAgent.Communication.Response
{
    public class CommunicationStatus : ICommunicationStatus { 
        
        public CommunicationStatus(IResponseCode status, object data = null)
        {
            this.Status = status;
            this.Data = data;
        }
        
        public IResponseCode Status { get; set; }       
        
        public Object Data { get; set; }
        
        public void Clear()
        {
            this.Data = null;
           
        }
    }
}
