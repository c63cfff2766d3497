/*
 * Read-only dictionary contract: enumerable key-value pairs, key and value collections, a get-only
 * indexer, a count, and lookup through ContainsKey or TryGetValue.
 */
using System.Collections;
using System.Collections.Generic;

namespace DotNetAgent.BasicTypes
{
    public interface IReadOnlyBase<TKey, TValue> :
        IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable
    {
        ICollection<TKey> Keys { get; }
        ICollection<TValue> Values { get; }

        TValue this[TKey key] { get; }
        int Count { get; }

        bool ContainsKey(TKey key);
        bool TryGetValue(TKey key, out TValue value);
    }
}
