/*
 * Provides a read-only dictionary whose values are produced on demand. Each key maps to a
 * DbValueResolver that holds either a fixed Value or a function called on every read. Lookups,
 * enumeration and Values all go through the resolver, so a function-backed entry is re-evaluated
 * on every access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Objects;

namespace ixrinia.Database
{
    public class DbValueResolver
    {
        public DbValueResolver(Value value)
        {
            m_Value = value;
        }

        public DbValueResolver(Func<Value> getValueFunc)
        {
            GetValueFunc = getValueFunc;
        }

        public Value GetValue()
        {
            // A resolver built from a Value returns it unchanged. One built from a function calls
            // it on each GetValue, with no caching.
            return m_Value ?? GetValueFunc();
        }

        private Func<Value> GetValueFunc { get; set; }

        private Value? m_Value;

        private Value Value => m_Value ?? default;
    }

    public class DbPropertyDictionary<TKey> : IReadOnlyDictionary<TKey, Value>
    {
        public void Add(TKey key, DbValueResolver value)
        {
            m_Dictionary.Add(key, value);
        }

        public IEnumerator<KeyValuePair<TKey, Value>> GetEnumerator()
        {
            // Enumeration is lazy, so each resolver runs only when its pair is reached.
            // Enumerating twice evaluates every function-backed entry twice.
            return
                m_Dictionary.
                Select(keyPair => new { keyPair, value = keyPair.Value.GetValue() }).
                Select(d => new KeyValuePair<TKey, Value>(d.keyPair.Key, d.value)).
                GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => m_Dictionary.Count;
        public bool ContainsKey(TKey key)
        {
            return m_Dictionary.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out Value value)
        {
            if (m_Dictionary.TryGetValue(key, out var resolver))
            {
                value = resolver.GetValue();
                return true;
            }
            value = default;
            return false;
        }

        public Value this[TKey key]
        {
            get
            {
                if (!TryGetValue(key, out var value))
                {
                    // A missing key is reported as a NOTSUPPORTED database error instead of
                    // KeyNotFoundException, so asking for a property the provider never registered
                    // reads as an unsupported feature.
                    throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
                }
                return value;
            }
        }

        public IEnumerable<TKey> Keys => m_Dictionary.Keys;
        public IEnumerable<Value> Values => m_Dictionary.Select(keyPair => new { keyPair, value = keyPair.Value.GetValue() }).Select(d => d.value);

        private readonly Dictionary<TKey, DbValueResolver> m_Dictionary = new Dictionary<TKey, DbValueResolver>();
    }
}
