/*
 * Event payload carrying one IResponseCode, set in the constructor and read-only afterwards.
 */
namespace DotNetAgent.BasicTypes.Communication
{
	using System;

	public class ResponseEventArgs : EventArgs
    {
      public ResponseEventArgs(IResponseCode responseCode)
      {
        ResponseCode = responseCode;
      }

      public IResponseCode ResponseCode
      { 
			get;
			private set;
      }
    }
}
