/*
 * Writes an object's protocol form to a TextWriter that the caller supplies.
 */
using System.IO;

namespace DotNetAgent.BasicTypes.Protocol
{
	public interface IProtocolWriter
	{
		void Write(TextWriter writer);
	}
}
