/*
 * Exception carrying the response text passed to its constructor. Its base message is left at the
 * default.
 */
namespace DotNetAgent.BasicTypes.Exceptions
{
    using System;

    public class AgentWebException : Exception
	{
    private string response;

    public AgentWebException(string response)
    {
        this.response = response;
    }
    public string Response
    {
        get
        {
            return response;
        }
    }
  }
}
