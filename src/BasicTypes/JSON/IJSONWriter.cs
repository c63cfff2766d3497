/*
 * A protocol writer that adds its JSON form to a list the caller supplies.
 */
using System.Collections.Generic;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.JSON
{
    public interface IJSONWriter : IProtocolWriter
    {
        void AddJSONObject(IList<object> jsonList);
    }
}
