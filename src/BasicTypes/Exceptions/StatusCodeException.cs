/*
 * Exception carrying an HttpStatusCode and optional message text, both fixed at construction.
 */
namespace DotNetAgent.BasicTypes.Exceptions
{
    using System;
    using System.Net;

    public class StatusCodeException : Exception
	{
        public HttpStatusCode HttpStatusCode { get; private set; }
        private string customMessage;

        public override string Message
        {
            get
            {
                // The text is kept only for this override and is not passed to the base
                // constructor. Null or empty text therefore gives the default Exception message.
                return string.IsNullOrEmpty(customMessage) ? base.Message : customMessage;
            }
        }

        public StatusCodeException(HttpStatusCode statusCode, string message)
        {
            HttpStatusCode = statusCode;
            this.customMessage = message;
        }
    }
}
