/*
 * Status event payload that adds an operation name and a StatusEnumeration value to the base code
 * and message.
 */
namespace DotNetAgent.BasicTypes.Extension
{
    using System;

    public class VMStatusEventArgs : StatusEventArgs
	{
      public String Operation
      {
	      get;
	      private set;
      }

	    public StatusEnumeration Status
      {
	      get;
	      private set;
      }
     	
      /// <summary>
      /// The code and message are passed up to StatusEventArgs.
      /// </summary>
      public VMStatusEventArgs(String operation, StatusEnumeration status, Int32 statusCode, String message) 
        : base(statusCode, message)
      {
        Operation = operation;
	      Status = status;
      }
    }
}
