/*
 * Defines a revision record and the collection of revisions stored in the ScreenRevisions table.
 * The revision keys handled here take the form "<screen key>_<suffix>". RevisionCollection can
 * re-key all revisions under one screen key, or delete them, by walking the table's sorted index
 * from the first key after "<key>_" for as long as keys keep that prefix. Revision itself carries
 * no content of its own: deserializing and copying do nothing, and serializing throws.
 */
using ixrinia.Repository.Interfaces;
using System.Collections.ObjectModel;
using System;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public class Revision : DbItem, ICopyable
    {
        public Revision(DbTable table)
        {
            DbTable = table;
        }

        /// <summary>
        /// Matches the loader delegate signature that RevisionCollection passes to its base, so the
        /// collection can build items from stored keys and bytes.
        /// </summary>
        public static Revision LoadRevision(DbTable table, string key, byte[] definition)
        {
            var obj = new Revision(table);
            obj.Load(key, definition);

            return obj;
        }

        public ObservableCollection<Revision> Items
        {
            get
            {
                // Returns a new, empty collection on every read, so items added to it are not
                // kept.
                return new ObservableCollection<Revision>();
            }
        }

        public override byte[] Serialize()
        {
            // Revisions cannot be written through Serialize; only their keys are changed or
            // deleted via RevisionCollection.
            throw new NotSupportedException();
        }

        protected override void InternalDeserialize(byte[] definition)
        {
        }

        public void CopyFrom(ICopyable item)
        {
        }
    }

    public class RevisionCollection : DbItemCollection<Revision>
    {
        public RevisionCollection() :
            base(DbTableID.ScreenRevisions, Revision.LoadRevision)
        {
        }

        public void ChangeRevisionKeys(string oldKey, string newKey)
        {
            var dbTable = DbTable;
            // The search string includes the underscore, so keys for screen "A1" are found, but a
            // key that is exactly "A1" is not.
            var result = dbTable.FindNearest(oldKey + "_");
            // Only a nearest-greater result starts the walk; any other result leaves all keys
            // unchanged.
            if (result == global::ixrinia.CIndex.CIndexDatabase.FindNearestResult.found_approx_greater)
            {
                do
                {
                    var key = dbTable.CurrentKey();
                    // The sorted walk ends at the first key that no longer has the "<oldKey>_"
                    // prefix, compared ordinally.
                    if (!key.StartsWith(oldKey + "_", System.StringComparison.Ordinal))
                        break;

                    var underscore = key.IndexOf("_");
                    // Takes the text from the first underscore on, including the underscore
                    // itself. For example, key "A1_3" with newKey "B7" becomes "B7_3".
                    var lhsRevisionKey = key.Substring(underscore, key.Length - underscore);
                    var newRevisionKey = newKey + lhsRevisionKey;
                    dbTable.ChangeKey(key, newRevisionKey);
                } while (dbTable.FindNext());
            }
        }

        public void DeleteRevisions(string key)
        {
            var dbTable = DbTable;
            var result = dbTable.FindNearest(key + "_");
            if (result == global::ixrinia.CIndex.CIndexDatabase.FindNearestResult.found_approx_greater)
            {
                do
                {
                    var foundKey = dbTable.CurrentKey();
                    // Same prefix walk as ChangeRevisionKeys; every key starting with "<key>_" is
                    // deleted until the first key without that prefix.
                    if (!foundKey.StartsWith(key + "_", System.StringComparison.Ordinal))
                        break;
                    dbTable.Delete(foundKey);
                } while (dbTable.FindNext());
            }
        }
    }
}
