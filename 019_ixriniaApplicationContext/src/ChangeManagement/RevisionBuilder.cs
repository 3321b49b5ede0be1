/*
 * Turns the diff of two property lists keyed by short codes into Revision entries that all share
 * one tag: codes on one side only become added or removed entries, and paired codes with differing
 * values become modifications.
 */
namespace ixrinia.ApplicationContext.ChangeManagement
{
    public class RevisionBuilder
    {
        public class KeyComparer : System.Collections.Generic.IComparer<short>
        {
            /// <summary>
            /// Plain numeric order of the codes, used to sort both lists before they are diffed.
            /// </summary>
            public virtual int Compare(short v1, short v2)
            {
                if (v1 < v2)
                    return -1;
                if (v1 > v2)
                    return 1;
                return 0;
            }
        }

        public static void buildRevision(string strTag, DiffBuilder<short>.ChangeList oldChanges, DiffBuilder<short>.ChangeList newChanges, Revision revision)
        {
            RevisionBuilder.KeyComparer comparer = new RevisionBuilder.KeyComparer();

            DiffBuilder<short>.Difference diff = DiffBuilder<short>.difference(oldChanges, newChanges, comparer);

            foreach (DiffBuilder<short>.ChangeValue added in diff.added)
                revision.added(strTag, added.Key, added.Value);

            foreach (DiffBuilder<short>.ChangeValue removed in diff.removed)
                revision.removed(strTag, removed.Key, removed.Value);

            foreach (DiffBuilder<short>.Modification modified in diff.modified)
            {
                // Only pairs that the != operator reports as different are recorded;
                // Revision.modified throws if the tag already holds an entry for that code.
                if (modified.oldValue != modified.newValue)
                    revision.modified(strTag, modified.key, modified.oldValue, modified.newValue);
            }
        }
    }
}
