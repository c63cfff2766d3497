/*
 * Base additional-data type; its AddJSONObject leaves the given map unchanged and subclasses can
 * override it.
 */
using DotNetAgent.BasicTypes.Trackers;
using System.Collections.Generic;

namespace DotNetAgent.Trackers
{
    public class AdditionalData : IAdditionalData
    {
        public virtual void AddJSONObject(IDictionary<string, object> map)
        {
           
        }
    }
}
