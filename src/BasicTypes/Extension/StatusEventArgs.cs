/*
 * Event payload holding an integer status code and a message, both set only through the
 * constructor.
 */
namespace DotNetAgent.BasicTypes.Extension
{
    using System;

    public class StatusEventArgs : EventArgs
    {
      public Int32 StatusCode
      {
        get;
        private set;
      }

      public String Message
      {
        get;
        private set;
      }

      public StatusEventArgs(Int32 statusCode, String message)
      {
        StatusCode = statusCode;
        Message = message;
      }
    }
}
