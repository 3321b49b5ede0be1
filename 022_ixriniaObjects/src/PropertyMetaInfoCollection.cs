/*
 * Indexes property meta infos both by numeric code and by name, with names matched
 * case-insensitively under the current culture. Add places each entry in both dictionaries and
 * leaves out entries whose code is 0. Find and the indexers return null for a missing key, and
 * enumeration walks the values of the code dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ixrinia.Objects
{
    public class PropertyMetaInfoCollection : IEnumerable<PropertyMetaInfo>
    {
        public PropertyMetaInfoCollection(int capacity)
        {
            CodeDictionary = new Dictionary<int, PropertyMetaInfo>(capacity);
            NameDictionary = new Dictionary<string, PropertyMetaInfo>(capacity, StringComparer.CurrentCultureIgnoreCase);
        }

        public PropertyMetaInfo this[int code]
        {
            get { return Find(code); }
        }

        public PropertyMetaInfo this[string name]
        {
            get { return Find(name); }
        }

        private Dictionary<int, PropertyMetaInfo> CodeDictionary { get; }

        private Dictionary<string, PropertyMetaInfo> NameDictionary { get; }

        internal void Add(PropertyMetaInfo metaInfo)
        {
            // Entries with code 0 are dropped silently, so they can never be found by code or by
            // name.
            if (metaInfo.PropertyCode == 0)
                return;
            // Dictionary.Add throws ArgumentException on a duplicate code or name; "Width" after
            // "width" counts as a duplicate.
            CodeDictionary.Add(metaInfo.PropertyCode, metaInfo);
            NameDictionary.Add(metaInfo.Name, metaInfo);
        }

        public PropertyMetaInfo Find(int code)
        {
            PropertyMetaInfo result;
            if (!CodeDictionary.TryGetValue(code, out result))
                return null;
            return result;
        }

        public PropertyMetaInfo Find(string name)
        {
            PropertyMetaInfo result;
            if (!NameDictionary.TryGetValue(name, out result))
                return null;
            return result;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumeration follows the dictionary's order and is not sorted by code or name.
            return CodeDictionary.Values.GetEnumerator();
        }

        IEnumerator<PropertyMetaInfo> IEnumerable<PropertyMetaInfo>.GetEnumerator()
        {
            return CodeDictionary.Values.GetEnumerator();
        }
    }
}
