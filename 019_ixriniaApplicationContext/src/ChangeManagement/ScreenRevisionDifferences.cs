/*
 * Records per-property changes between screen revisions and works out what was added, removed or
 * kept between two sorted collections. Change writes a tag, property number, change type and value
 * through a property writer and reads them back in the same order. ChangeManager hands out
 * revision histories cached by key, saves every cached one, and erases stored histories by key
 * prefix along with the matching cache entries. DifferenceMethods merge-walks two lists sorted by
 * one comparer, and ScreenRevisionChanges groups a screen's change lists with per-field changes
 * that are created on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.ApplicationContext.ChangeManagement
{
    public struct Change
    {
        private string m_Tag;
        private int m_iProp;
        private ChangeType m_ChangeType;
        private Objects.Value m_Value;

        /// <summary>
        /// Group number passed with every item written and read, so save and load must use the same
        /// value.
        /// </summary>
        const short CHANGE_GROUP = 255;
        private enum TagStringType : int { FIXEDTEXT, EXPRESSION };
        
        public Change(string strTag, int iProp, ChangeType changeType, Objects.Value value)
        { m_Tag = strTag; m_iProp = iProp; m_ChangeType = changeType; m_Value = value; }

        /// <summary>
        /// Appends four items in a fixed order: tag text, property number, change type, then value.
        /// Load reads them in exactly this order, so the two methods must change together.
        /// </summary>
        public void save(System.IO.MemoryStream memoryStream)
        {
            Objects.PropertyWriter propertyWriter = new Objects.PropertyWriter(
                new Utilities.BufferWriter(memoryStream)
                );

            propertyWriter.WriteText(CHANGE_GROUP, m_Tag);
            propertyWriter.WriteUnsignedInt64(CHANGE_GROUP, (ulong)m_iProp);
            propertyWriter.WriteUnsignedInt64(CHANGE_GROUP, (ulong)m_ChangeType);
            propertyWriter.WriteNewFormatValue(CHANGE_GROUP, m_Value);
        }

        /// <summary>
        /// Reads one change back in the order save wrote it. A value of a type the reader does
        /// not support comes back empty (the stream stays aligned).
        /// </summary>
        public static Change load(System.IO.MemoryStream memoryStream)
        {
            Objects.PropertyReader reader = new Objects.PropertyReader(new Utilities.BufferReader(memoryStream));

            string tag = reader.ReadText(CHANGE_GROUP);
            int prop = (int)reader.ReadUnsignedInt64(CHANGE_GROUP);
            ChangeType changeType = (ChangeType)reader.ReadUnsignedInt64(CHANGE_GROUP);
            reader.TryReadNewFormatValue(CHANGE_GROUP, out Objects.Value value, out _);
            return new Change(tag, prop, changeType, value);
        }

        public bool wasAdded()
        { return m_ChangeType == ChangeType.ADD; }

        public bool wasRemoved()
        { return m_ChangeType == ChangeType.REMOVE; }

        /// <summary>
        /// Both TO and FROM entries count as modified; ADD and REMOVE do not.
        /// </summary>
        public bool wasModified()
        { return m_ChangeType == ChangeType.TO || m_ChangeType == ChangeType.FROM; }

        public string tag() { return m_Tag; }

        public int prop() { return m_iProp; }

        public ChangeType changeType() { return m_ChangeType; }

        public Objects.Value value() { return m_Value; }
    }

    public class ChangeManager
    {
        private CIndex.CIndexDatabase m_Database;
        private Dictionary<string, RevisionHistory> m_RevisionHistories;

        public ChangeManager(CIndex.CIndexDatabase database)
        {
            m_Database = database;
            m_RevisionHistories = new Dictionary<string, RevisionHistory>();
        }

        /// <summary>
        /// Returns the cached history for the key, or builds one from the database and caches it on
        /// first request, so callers asking for the same key share one instance.
        /// </summary>
        public RevisionHistory revisionHistory(string key)
        {
            RevisionHistory revisionHistory;

            if(m_RevisionHistories.TryGetValue(key, out revisionHistory))
            { return revisionHistory; }
            else
            {
                revisionHistory = new RevisionHistory(m_Database, key);
                m_RevisionHistories.Add(key, revisionHistory);
                return revisionHistory;
            }
        }

        /// <summary>
        /// Saves only histories that have been requested through revisionHistory and not since
        /// dropped by erase.
        /// </summary>
        public void save()
        {
            foreach(RevisionHistory revisionHistory in m_RevisionHistories.Values)
            { revisionHistory.save(); }
        }

        /// <summary>
        /// Deletes every stored history whose key starts with the given key, then drops the cached
        /// ones under that key so the next revisionHistory call builds a fresh one from the database.
        /// </summary>
        public void erase(string key)
        {
            CIndex.CIndexDatabase.FindNearestResult findResult = m_Database.FindNearest(14, key);

            if(findResult == CIndex.CIndexDatabase.FindNearestResult.Error)
            { throw new ArgumentOutOfRangeException("Invalid key"); }

            // Any result other than Error or More leaves the database untouched, but the cache
            // entries below are still cleared.
            if(findResult == CIndex.CIndexDatabase.FindNearestResult.More)
            {
                List<string> revisionHistories = new List<string>();

                // The walk starts at the nearest key and stops at the first key that does not
                // begin with the given key, so only the run of matching keys from that position is
                // collected.
                do
                {
                    string revisionHistoryKey = m_Database.CurrentKey(14);

                    // The length test comes first so Substring is never asked for more characters
                    // than the stored key has, which would throw.
                    if(revisionHistoryKey.Length < key.Length || string.Compare(revisionHistoryKey.Substring(0, key.Length), key) != 0)
                    { break; }
                    else
                    { revisionHistories.Add(revisionHistoryKey); }
                }
                while(m_Database.FindNext(14));

                // Keys are gathered first and deleted afterward, so no deletion happens during the
                // FindNext walk.
                foreach(string revisionHistoryKey in revisionHistories)
                { m_Database.Delete(14, revisionHistoryKey); }
            }

            // ToList copies the matching keys because removing from the dictionary while
            // enumerating its Keys would throw.
            foreach(string cachedKey in m_RevisionHistories.Keys.Where(historyKey => historyKey.StartsWith(key)).ToList())
            { m_RevisionHistories.Remove(cachedKey); }
        }
    };

    public static class DifferenceMethods
    {
        /// <summary>
        /// Returns true only if each element compares strictly greater than the one before. Equal
        /// neighbours fail: for [1,2,2] the method returns false at index 2. Empty and one-element
        /// lists return true.
        /// </summary>
        public static bool VerifyCollectionSorted<Type>(IList<Type> collection, IComparer<Type> comparer)
        {
            Type previousCollectionElement = default(Type);

            for(int i = 0; i < collection.Count; i++)
            {
                Type currentCollectionElement = collection[i];

                if(i != 0)
                {
                    if(comparer.Compare(previousCollectionElement, currentCollectionElement) >= 0)
                    { return false; }
                }

                previousCollectionElement = currentCollectionElement;
            }

            return true;
        }

        /// <summary>
        /// Both lists must be sorted by comparer. Results are appended to added, removed and
        /// updated without clearing them first. Trace: current [1,3,5] and updated [3,4,5,6] give
        /// removed [1], updated [3,5] and added [4,6].
        /// </summary>
        public static void Difference<Type>(IList<Type> currentCollection, IList<Type> updatedCollection, IList<Type> added, IList<Type> removed, IList<Type> updated, IComparer<Type> comparer)
        {
            int currentCollectionIndex = 0;
            int updatedCollectionIndex = 0;
            int minimumCollectionCount = ( (currentCollection.Count < updatedCollection.Count) ? currentCollection.Count : updatedCollection.Count );

            // An index never passes its own list's count, so this condition cannot turn false
            // before one list is used up. The loop always ends through one of the two breaks
            // below. For two empty lists, the first branch adds nothing and breaks.
            while(minimumCollectionCount >= updatedCollectionIndex || minimumCollectionCount >= currentCollectionIndex)
            {
                if(currentCollectionIndex >= currentCollection.Count)
                {
                    for(int i = updatedCollectionIndex; i < updatedCollection.Count; i++)
                    { added.Add(updatedCollection[i]); }
                    break;
                }
                else if(updatedCollectionIndex >= updatedCollection.Count)
                {
                    for(int i = currentCollectionIndex; i < currentCollection.Count; i++)
                    { removed.Add(currentCollection[i]); }
                    break;
                }
                else
                {
                    Type currentCollectionElement = currentCollection[currentCollectionIndex];
                    Type updatedCollectionElement = updatedCollection[updatedCollectionIndex];

                    int comparisonResult = comparer.Compare(currentCollectionElement, updatedCollectionElement);

                    // A smaller current element has no partner in the updated list, so it was
                    // removed. The reverse case is an addition.
                    if(comparisonResult < 0)
                    {
                        removed.Add(currentCollectionElement);
                        ++currentCollectionIndex;
                    }
                    else if(comparisonResult > 0)
                    {
                        added.Add(updatedCollectionElement);
                        ++updatedCollectionIndex;
                    }
                    else
                    {
                        // On a match the element from the updated collection is kept, so updated
                        // carries the new data.
                        updated.Add(updatedCollectionElement);
                        ++currentCollectionIndex;
                        ++updatedCollectionIndex;
                    }
                }
            }
        }
    };

    /// <summary>
    /// In a default value every field is null, so modifiedFields must be assigned before
    /// GetFieldRevisionChanges is called.
    /// </summary>
    public struct ScreenRevisionChanges
    {
        public ScrnIDRevisionChanges scrnid;
        public List<Change> addedTo;
        public List<Change> removedFrom;
        public List<Revision.Modification> modifiedOn;
        public List<Change> addedFields;
        public List<Change> removedFields;
        public Dictionary<string, FieldRevisionChanges> modifiedFields;

        public FieldRevisionChanges GetFieldRevisionChanges(string id)
        {
            FieldRevisionChanges fieldRevisionChanges;

            // An unknown id gets an entry with three empty lists. That entry is stored and then
            // returned, so later calls with the same id find it.
            if(!modifiedFields.TryGetValue(id, out fieldRevisionChanges))
            {
                fieldRevisionChanges.addedTo = new List<Change>();
                fieldRevisionChanges.removedFrom = new List<Change>();
                fieldRevisionChanges.modifiedOn = new List<Revision.Modification>();

                modifiedFields.Add(id, fieldRevisionChanges);
            }

            return fieldRevisionChanges;
        }
    };
}
