/*
 * Holds one revision: author, description, timestamp, index and an ordered list of Change entries,
 * each with a tag, a property code, a change type and a value. added and removed append single
 * entries, and modified appends a FROM/TO pair. save and load write and read the header fields
 * under REVISION_GROUP, followed by each Change. The query methods filter entries by change type
 * and tag, using either exact text or a regular expression that must match the whole tag, and
 * modifiedChanges joins FROM and TO entries back into Modification values.
 */
namespace ixrinia.ApplicationContext.ChangeManagement
{
    public class Revision
    {
        /// <summary>
        /// An old/new value pair rebuilt from a FROM entry and a TO entry with the same property
        /// code; the tag is taken from the TO entry.
        /// </summary>
        public struct Modification
        {
            public Modification(string _tag, short _code, Objects.Value _oldValue, Objects.Value _newValue)
            {
                tag = _tag;
                code = _code;
                oldValue = _oldValue;
                newValue = _newValue;
            }
            public string tag;
            public short code;
            public Objects.Value oldValue;
            public Objects.Value newValue;
        }

        /// <summary>
        /// Group code under which the header fields of a saved revision are written and read.
        /// </summary>
        public const short REVISION_GROUP = 248;

        public string author() { return m_Author; }
        public string description() { return m_Description; }
        public System.DateTime dateTime() { return m_DateTime; }
        public int index() { return m_Index; }
        public int Index { get { return m_Index; } }
        public string Author { get { return m_Author; } }
        public string Description { get { return m_Description; } }
        /// <summary>
        /// Formatted with DateTime.ToString, so the text follows the current culture.
        /// </summary>
        public string DateTime { get { return m_DateTime.ToString(); } }
        internal RevisionState SaveState { get { return m_RevisionState; } set { m_RevisionState = value; } }

        private string m_Author; 
        private string m_Description;
        private System.DateTime m_DateTime;
        private int m_Index;
        private System.Collections.Generic.List<Change> m_Changes;
        private RevisionState m_RevisionState;

        public Revision(int revisionNumber, string author, string description, System.DateTime dateTime)
        {
            m_Index = revisionNumber;
            m_Author = author;
            m_Description = description;
            m_DateTime = dateTime;

            m_Changes = new System.Collections.Generic.List<Change>();
        }

        public static Revision load(int revisionNumber, System.IO.MemoryStream memoryStream)
        {
            Objects.PropertyReader reader = new Objects.PropertyReader(new Utilities.BufferReader(memoryStream));

            // Reads the header in the order save writes it (author, description, timestamp text,
            // change count), then reads that many Change records from the same stream.
            string author = reader.ReadText(REVISION_GROUP);
            string description = reader.ReadText(REVISION_GROUP);
            string timestamp = reader.ReadText(REVISION_GROUP);
            ulong numChanges = reader.ReadUnsignedInt64(REVISION_GROUP);

            System.DateTime dateTime = new Utilities.DateTime(timestamp).ToSystemDateTime(System.DateTimeKind.Local);

            Revision revision = new Revision(revisionNumber, author, description, dateTime);

            // The count is read as ulong and cast to int for both the capacity and the loop bound.
            revision.m_Changes = new System.Collections.Generic.List<Change>((int)numChanges);

            for (int iIndex = 0; iIndex < (int)numChanges; ++iIndex)
                revision.m_Changes.Add(Change.load(memoryStream));
            
            return revision;
        }

        public void added(string strTag, int iProp, Objects.Value newValue)
        {
            m_Changes.Add(new Change(strTag, iProp, ChangeType.ADD, newValue));
        }

        public void removed(string strTag, int iProp, Objects.Value oldValue)
        {
            m_Changes.Add(new Change(strTag, iProp, ChangeType.REMOVE, oldValue));
        }

        public void modified(string strTag, int iProp, Objects.Value oldValue, Objects.Value newValue)
        {
            // Rejects the call if any existing entry, of any change type, already has this tag and
            // code. A code can therefore be modified only once per tag and cannot also be added or
            // removed under that tag.
            foreach (Change changeValue in m_Changes)
            {
                if (string.Compare(changeValue.tag(), strTag) == 0 && changeValue.prop() == (iProp))
                {
                    throw new System.Exception("Tag/Prop combination not unique");
                }
            }
            // Stored as two entries, FROM with the old value followed by TO with the new one;
            // modifiedChanges pairs them back.
            m_Changes.Add(new Change(strTag, iProp, ChangeType.FROM, oldValue));
            m_Changes.Add(new Change(strTag, iProp, ChangeType.TO, newValue));
        }

        public System.Collections.Generic.List<Change> changes()
        {
            // Returns the live list, so edits to it change this revision and what save writes.
            return m_Changes;
        }

        public void save(System.IO.MemoryStream memoryStream)
        {
            Objects.PropertyWriter writer = new Objects.PropertyWriter(new Utilities.BufferWriter(memoryStream));

            // This order must stay in step with load, which reads the same fields in the same
            // order.
            writer.WriteText(REVISION_GROUP, m_Author);
            writer.WriteText(REVISION_GROUP, m_Description);
            writer.WriteText(REVISION_GROUP, (new Utilities.DateTime(m_DateTime)).ToString());
            writer.WriteUnsignedInt64(REVISION_GROUP, (ulong)m_Changes.Count);

            foreach (Change change in m_Changes)
            {
                change.save(memoryStream);
            }
        }


        public System.Collections.Generic.List<Change> addedChanges(string strText, TagStringType tagStringType)
        {
            return filterChanges(strText, tagStringType, ChangeType.ADD);
        }
        public System.Collections.Generic.List<Change> addedChanges(string strText)
        {
            return addedChanges(strText, TagStringType.FIXEDTEXT);
        }
        public System.Collections.Generic.List<Change> removedChanges(string strText, TagStringType tagStringType)
        {
            return filterChanges(strText, tagStringType, ChangeType.REMOVE);
        }
        public System.Collections.Generic.List<Change> removedChanges(string strText)
        {
            return removedChanges(strText, TagStringType.FIXEDTEXT);
        }

        private static int CompareChangeByTag(Change v1, Change v2)
        {
            // Orders by property code first and tag second, so entries sharing a code sit together
            // across tags.
            if (v1.prop() == v2.prop())
            {
                return string.Compare(v1.tag(), v2.tag());
            }
            else if (v1.prop() > v2.prop())
            {
                return 1;
            }
            return -1;
        }


        public System.Collections.Generic.List<Modification> modifiedChanges(string strText, TagStringType tagStringType)
        {
            System.Collections.Generic.List<Modification> modifications = new System.Collections.Generic.List<Modification>();
            System.Collections.Generic.List<Change> lstModificationTo = filterChanges(strText, tagStringType, ChangeType.TO);
            System.Collections.Generic.List<Change> lstModificationFrom = filterChanges(strText, tagStringType, ChangeType.FROM);

            lstModificationTo.Sort(CompareChangeByTag);
            lstModificationFrom.Sort(CompareChangeByTag);

            // Merge walk over both sorted lists. Equal codes form a Modification and advance both
            // sides; otherwise the side with the lower code advances alone and its entry is
            // dropped, and the walk stops when either list runs out. For TO codes [3,5] and FROM
            // codes [3,4,5], it pairs 3, skips FROM 4, then pairs 5. Matching uses the code only,
            // so when several tags share a code, pairs line up by tag order.
            for (int iIndexTo = 0, iIndexFrom = 0, iIndexNextTo = -1, iIndexNextFrom = -1; iIndexTo != lstModificationTo.Count && iIndexFrom != lstModificationFrom.Count; iIndexTo = iIndexNextTo, iIndexFrom = iIndexNextFrom)
            {
                Change changeTo = lstModificationTo[iIndexTo];
                Change changeFrom = lstModificationFrom[iIndexFrom];

                iIndexNextTo = iIndexTo;
                iIndexNextFrom = iIndexFrom;


                if (changeTo.prop() == changeFrom.prop())
                {
                    ++iIndexNextTo;
                    ++iIndexNextFrom;
                    modifications.Add(new Modification(changeTo.tag(), (short)changeTo.prop(), changeFrom.value(), changeTo.value()));
                }
                else
                    if (changeTo.prop() < changeFrom.prop())
                    {
                        ++iIndexNextTo;
                    }
                    else
                    {
                        ++iIndexNextFrom;
                    }
            }
            return modifications;
        }

        public System.Collections.Generic.List<Modification> modifiedChanges(string strText)
        {
            return modifiedChanges(strText, TagStringType.FIXEDTEXT);
        }

        System.Collections.Generic.List<Change> filterChanges(string strText, TagStringType tagStringType, ChangeType changeType)
        {
            System.Collections.Generic.List<Change> tagChanges = new System.Collections.Generic.List<Change>();
            // FIXEDTEXT compares the whole tag with string.Compare, which is case-sensitive.
            if (tagStringType == TagStringType.FIXEDTEXT)
            {
                foreach (Change change in m_Changes)
                {
                    if ((change.changeType() == changeType) && string.Compare(change.tag(), strText) == 0)
                        tagChanges.Add(change);
                }
            }
            else
            {
                System.Text.RegularExpressions.Regex regex;

                try
                {
                    regex = new System.Text.RegularExpressions.Regex(strText);
                }
                catch (System.Exception e)
                {
                    // A malformed pattern surfaces as an ArgumentException, with the regex error
                    // as its inner exception.
                    throw new System.ArgumentException("Invalid expression", e);
                }

                foreach (Change change in m_Changes)
                {
                    string strTestString = change.tag();
                    System.Text.RegularExpressions.Match match = regex.Match(strTestString);

                    // The first match must equal the full tag, so "AddFieldTag:.*" selects
                    // "AddFieldTag:5:3:7", while a pattern that matches only part of a tag selects
                    // nothing.
                    if ((change.changeType() == changeType) && match.Success && string.Compare(match.Value, strTestString) == 0)
                        tagChanges.Add(change);
                }
            }
            return tagChanges;
        }
    }
}
