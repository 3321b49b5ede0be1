/*
 * Computes a keyed diff between two lists of key/value entries. DiffBuilder.difference copies and
 * sorts both inputs with a key comparer, then passes them to DifferenceMethods.Difference to
 * collect keys found on only one side. It strips those keys from the sorted copies and pairs what
 * remains by position into old/new modifications. RevisionBuilder and HostScreenChangeHistory use
 * it with short property codes and with string field keys, then turn the three result lists into
 * Revision entries.
 */
namespace ixrinia.ApplicationContext.ChangeManagement
{
    public class ChangeValue<KeyType>
    {
        public KeyType Key { get; set; }
        public Objects.Value Value { get; set; }
    }

    public class DiffBuilder<KeyType>
    {
        /// <summary>
        /// Nested subclass that adds a constructor, so code in this generic scope can build entries
        /// as ChangeValue(key, value); ChangeList and the result lists hold this type rather than
        /// the outer base class.
        /// </summary>
        public class ChangeValue : ixrinia.ApplicationContext.ChangeManagement.ChangeValue<KeyType>
        { 
            public ChangeValue(KeyType key, Objects.Value value)
            {
                Key = key;
                Value = value;
            }
        }
        /// <summary>
        /// Orders entries by key alone, so List.Sort groups them by key without looking at values.
        /// </summary>
        private class ChangeComparer : System.Collections.Generic.IComparer<ChangeValue>
        {
            public ChangeComparer(System.Collections.Generic.IComparer<KeyType> keyComparer)
            { 
                m_KeyComparer = keyComparer; 
            }

            public virtual int Compare(ChangeValue v1, ChangeValue v2)
            {
                return m_KeyComparer.Compare(v1.Key, v2.Key);
            }

            private System.Collections.Generic.IComparer<KeyType> m_KeyComparer;
        }

        /// <summary>
        /// Predicate wrapper for List.Exists: it fixes one search entry so that its Compare method
        /// can be passed as the delegate that tests each candidate.
        /// </summary>
        private class EqualChange
        {
            public EqualChange(ChangeValue searchValue, System.Collections.Generic.IComparer<KeyType> keyComparer)
            {
                m_SearchValue = searchValue;
                m_KeyComparer = keyComparer;
            }

            public virtual bool Compare(ChangeValue v1)
            {
                // A key counts as equal only when the comparer returns zero in both directions.
                return m_KeyComparer.Compare(v1.Key, m_SearchValue.Key) == 0 && m_KeyComparer.Compare(m_SearchValue.Key, v1.Key) == 0;
            }

            ChangeValue m_SearchValue;
            System.Collections.Generic.IComparer<KeyType> m_KeyComparer;
        }

        public class ChangeList : System.Collections.Generic.List<ChangeValue>
        {
            public ChangeList() : base() { }
            public ChangeList(int count) : base(count) { }
            public ChangeList(System.Collections.Generic.IEnumerable<ChangeValue> original) : base(original) { }
        }

        public struct Modification
        {
            public Modification(KeyType _key, Objects.Value _oldValue, Objects.Value _newValue)
            {
                key = _key;
                oldValue = _oldValue;
                newValue = _newValue;
            }
            public KeyType key;
            public Objects.Value oldValue;
            public Objects.Value newValue;
        }

        public class ModificationList : System.Collections.Generic.List<Modification>
        {
            public ModificationList(int count) : base(count) { }
            public ModificationList(System.Collections.Generic.IEnumerable<Modification> original) : base(original) { }
        }

        public struct Difference
        {
            public ChangeList added;
            public ChangeList removed;
            public ModificationList modified;
        }

        public static Difference difference(ChangeList oldChanges, ChangeList newChanges, System.Collections.Generic.IComparer<KeyType> keyComparer)
        {
            // Sorting copies leaves the caller's lists in their original order.
            ChangeList oldChangeValues = new ChangeList(oldChanges);
            ChangeList newChangeValues = new ChangeList(newChanges);
            oldChangeValues.Sort(new ChangeComparer(keyComparer));
            newChangeValues.Sort(new ChangeComparer(keyComparer));

            ChangeList removed = new ChangeList(oldChangeValues.Count + newChangeValues.Count);
            ChangeList added = new ChangeList(oldChangeValues.Count + newChangeValues.Count);
            ChangeList modifications = new ChangeList(oldChangeValues.Count + newChangeValues.Count);

            DifferenceMethods.Difference(oldChangeValues, newChangeValues, removed, added, modifications, new ChangeComparer(keyComparer));

            // These four loops remove from each sorted copy every entry whose key appears in
            // either one-sided list, leaving only keys present on both sides.
            for (int iIndex = 0; iIndex < newChangeValues.Count; )
            { 
                EqualChange change = new EqualChange(newChangeValues[iIndex], keyComparer);

                if (removed.Exists(change.Compare))
                    newChangeValues.RemoveAt(iIndex);
                else
                    ++iIndex;
            }
            for (int iIndex = 0; iIndex < newChangeValues.Count; )
            {
                EqualChange change = new EqualChange(newChangeValues[iIndex], keyComparer);

                if (added.Exists(change.Compare))
                    newChangeValues.RemoveAt(iIndex);
                else
                    ++iIndex;
            }
            for (int iIndex = 0; iIndex < oldChangeValues.Count; )
            {
                EqualChange change = new EqualChange(oldChangeValues[iIndex], keyComparer);

                if (removed.Exists(change.Compare))
                    oldChangeValues.RemoveAt(iIndex);
                else
                    ++iIndex;
            }
            for (int iIndex = 0; iIndex < oldChangeValues.Count; )
            {
                EqualChange change = new EqualChange(oldChangeValues[iIndex], keyComparer);

                if (added.Exists(change.Compare))
                    oldChangeValues.RemoveAt(iIndex);
                else
                    ++iIndex;
            }

            // After the filtering, the two copies are expected to hold the same keys in the same
            // sorted order, because entries are paired by position. For old keys {1,2,3} and new
            // keys {2,3,4}, keys 1 and 4 are removed and the pairs are (2,2) and (3,3). Each pair
            // keeps the old entry's key, and value equality is not checked here, so callers skip
            // unchanged pairs themselves.
            ModificationList mods = new ModificationList(newChangeValues.Count);
            for (int iIndex = 0; iIndex < newChangeValues.Count; ++iIndex)
            {
                ChangeValue oldValue = oldChangeValues[iIndex];
                ChangeValue newValue = newChangeValues[iIndex];
                mods.Add(new Modification(oldValue.Key, oldValue.Value, newValue.Value));
            }
            // result.added receives the list passed as the fourth argument of
            // DifferenceMethods.Difference, and result.removed receives the fifth.
            Difference result;
            result.added = removed;
            result.removed = added;
            result.modified = mods;
            return result;
        }
    }

}
