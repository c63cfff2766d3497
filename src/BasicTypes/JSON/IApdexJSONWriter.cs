/*
 * A JSON writer that can also fill a caller's list passed by reference.
 */
using System.Collections.Generic;
using DotNetAgent.BasicTypes.Protocol;

namespace DotNetAgent.BasicTypes.JSON
{
    public interface IApdexJSONWriter : IJSONWriter, IProtocolWriter
    {
        void GetJSONData(ref IList<object> list);

    }
}
