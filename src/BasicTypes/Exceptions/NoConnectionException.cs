/*
 * Connection failure exception that records whether the cause was proxy related and can carry its
 * own message text.
 */
namespace DotNetAgent.BasicTypes.Exceptions
{
    using System;

    public class NoConnectionException : Exception
	{
        public bool IsProxyRelated { get; private set; }

        public override string Message
        {
            get
            {
                // Null or empty custom text falls back to the base Exception message.
                return string.IsNullOrEmpty(customMsg) ? base.Message : customMsg;
            }
        }
        private string customMsg;

        public NoConnectionException(bool isProxyRelated, string message)
        {
            IsProxyRelated = isProxyRelated;
            this.customMsg = message;
        }
    }
}
