/*
 * A string-to-string read-only map that can be filled from another such map or from a Hashtable,
 * with a flag on each fill. It can be copied out as a Dictionary.
 */
using System.Collections;
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes
{
    public interface IReadOnlyStringDictionary :
        IReadOnlyBase<string, string>,
        IEnumerable<KeyValuePair<string, string>>,
        IEnumerable
    {
        void CopyFrom(IReadOnlyStringDictionary readOnlyStringDictionary, bool canClear);
        void CopyFrom(Hashtable hashtable, bool canClear);

        Dictionary<string, string> ToDictionary();
    }
}
