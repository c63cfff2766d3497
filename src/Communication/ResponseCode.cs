/*
 * Carries one response: the numeric code, its message, its type and a result flag. Code and
 * CodeType are fixed at construction, while Message, Result and InstanceId can be changed later.
 */
using System;
using DotNetAgent.BasicTypes.Communication;

namespace DotNetAgent.Communication
{
    public class ResponseCode : IResponseCode 
    {
        public ResponseCode(Int32 responseCode, string responseMessage, ResponseCodeType codeType, bool result)
        {            
            this.Code = responseCode;
            this.Message = responseMessage;            
            this.CodeType = codeType;
            this.Result = result;
        }

        /// <summary>
        /// This overload leaves Result false.
        /// </summary>
        public ResponseCode(Int32 responseCode, string responseMessage, ResponseCodeType codeType)
        {
            this.Code = responseCode;
            this.Message = responseMessage;
            
            this.CodeType = codeType;
            this.Result = false;
        }

        public int Code { get; private set; }
        public string Message { get; set; }
        public ResponseCodeType CodeType { get; private set; }
        public bool Result { get; set;}
        public string InstanceId { get; set; }
    }
    
}
