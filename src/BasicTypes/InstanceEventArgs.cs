/*
 * Event payload carrying connection response data as an untyped object, which callers cast to use
 * its type-specific members.
 */
namespace DotNetAgent.BasicTypes
{
    using System;

	public class InstanceEventArgs : EventArgs
    {
		public InstanceEventArgs(Object connectionResponseData)
	    {
		    ConnectionResponseData = connectionResponseData;
	    }
	    public Object ConnectionResponseData { get; private set; }    
    }
}
