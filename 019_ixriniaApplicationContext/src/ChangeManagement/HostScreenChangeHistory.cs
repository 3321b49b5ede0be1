/*
 * Records how a stored host screen changes between versions as Revision entries, and reads those
 * entries back grouped by area. loadScrChanges flattens a ScreenRecord into three parts: screen-ID
 * properties keyed by short codes, screen properties read from the screen buffer, and a dictionary
 * of fields keyed by "column:row:id". buildRevision diffs two such snapshots, handling screen-ID
 * and screen properties through RevisionBuilder and fields first by key, then property by property
 * for fields on both sides. Every entry is tagged with a category string, with field entries
 * suffixed by ":" and the field key, and revisionChanges splits a revision back apart by those
 * tags.
 */
namespace ixrinia.ApplicationContext.ChangeManagement
{
    public struct FieldChanges
    {
        /// <summary>
        /// Captures the field's layout in an FLDREC whose sSize is the marshalled size of the
        /// struct, and keeps the field's property list for later diffing; sProps is the property
        /// count narrowed to short.
        /// </summary>
        internal FieldChanges(ixrinia.Recognition.ScreenReader.Field field, DiffBuilder<short>.ChangeList _changes)
        {
            changes = _changes;
            fldRec.sSize = (short)(System.Runtime.InteropServices.Marshal.SizeOf(typeof(ixrinia.Recognition.FLDREC)));
            fldRec.sRow = field.Row;
            fldRec.sCol = field.Column;
            fldRec.sLen = field.Length;
            fldRec.sClass = field.Class;
            fldRec.dwFlags = field.Flags;
            fldRec.sProps = (short)field.Properties.Count;
        }

        internal ixrinia.Recognition.FLDREC FieldRecord { get { return fldRec; } }
        internal DiffBuilder<short>.ChangeList Changes { get { return changes; } }

        private ixrinia.Recognition.FLDREC fldRec;
        DiffBuilder<short>.ChangeList changes;
    }

    public class HostScreenChangeHistory
    {
        /// <summary>
        /// Category tags attached to each Revision entry; field-level categories are written as
        /// "Category:fieldKey" and selected with the pattern "Category:.*".
        /// </summary>
        public static string CATAGORY_SCRNID = "ScrnIDTag";
        public static string CATAGORY_SCREEN = "ScreenTag";
        public static string CATAGORY_ADD_FIELD = "AddFieldTag";
        public static string CATAGORY_REMOVE_FIELD = "RemoveFieldTag";
        public static string CATAGORY_ADD_FIELD_PROP = "AddFieldPropTag";
        public static string CATAGORY_REMOVE_FIELD_PROP = "RemoveFieldPropTag";
        public static string CATAGORY_MODIFY_FIELD_PROP = "ModifyFieldPropTag";

        /// <summary>
        /// Codes for screen-ID entries, kept apart from the codes 11 to 18 that BuildChangeList
        /// adds to the same list, since entries in one list are diffed by code.
        /// </summary>
        public const int SCRNID_ID = 1000;
        public const int SCRNID_FORM_NAME = 1001;
        public const int SCRNID_LOCALE = 1002;
        public const int SCRNID_WINROW = 1003;
        public const int SCRNID_WINCOL = 10034;
        public const int SCRNID_WINHEIGHT = 1005;
        public const int SCRNID_WINWIDTH = 1006;
        public const int SCRNID_FLAGS = 1007;

        /// <returns>false if the tag did not contain an id</returns>
        public static bool FindFieldID(string tag, ref string id)
        {
            // Everything after the first colon is the ID, so "AddFieldPropTag:5:3:7" yields
            // "5:3:7" even though the ID itself contains colons. A tag with no colon, or one that
            // starts with its colon, returns false with id set to empty.
            int iIndex = tag.IndexOf(":");
            id = string.Empty;
            if (iIndex > 0)
            {
                id = tag.Substring(iIndex + 1);
                return true;
            }
            return false;
        }

        public static System.Runtime.InteropServices.ComTypes.FILETIME ToFileTime(System.DateTime dateTime)
        {
            System.Runtime.InteropServices.ComTypes.FILETIME fileTime;
            long longTime = dateTime.ToFileTime();

            // The 64-bit FILETIME count is split into its high and low 32-bit halves; the casts
            // keep the bit patterns, so either half may read as negative.
            fileTime.dwHighDateTime = (int)(longTime >> 32);
            fileTime.dwLowDateTime = (int)longTime;
            return fileTime;
        }


        public static Objects.Value ToValue(System.DateTime dateTime)
        {
            // Dates are stored as the raw bytes of the FILETIME struct rather than as text.
            return new Objects.Value(Utilities.MarshalHelper.RawSerialize<System.Runtime.InteropServices.ComTypes.FILETIME>(ToFileTime(dateTime)));
        }

        public static ScreenRevisionChanges revisionChanges(Repository.SidRepository repository, Repository.ScreenID scrnID, int iRevision)
        {
            // Looks up the revision history by the screen ID's key in the repository's shared
            // database, picks the requested revision number, then splits it by category.
            ChangeManager changeManager = new ChangeManager(repository.SharedDatabase);
            Revision revision = changeManager.revisionHistory(scrnID.Key).revision(iRevision);
            return revisionChanges(revision);
        }

        public static ScreenRevisionChanges revisionChanges(Revision revision)
        {
            string strTag;
            ScreenRevisionChanges screenRevisionChanges = new ScreenRevisionChanges();
            // Screen ID Props
            screenRevisionChanges.scrnid.addedTo = revision.addedChanges(CATAGORY_SCRNID);
            screenRevisionChanges.scrnid.removedFrom = revision.removedChanges(CATAGORY_SCRNID);
            screenRevisionChanges.scrnid.modifiedOn = revision.modifiedChanges(CATAGORY_SCRNID);
            //  Screen props
            screenRevisionChanges.addedTo = revision.addedChanges(CATAGORY_SCREEN);
            screenRevisionChanges.removedFrom = revision.removedChanges(CATAGORY_SCREEN);
            screenRevisionChanges.modifiedOn = revision.modifiedChanges(CATAGORY_SCREEN);
            // Add Fields
            strTag = CATAGORY_ADD_FIELD + ":" + ".*";
            screenRevisionChanges.addedFields = revision.addedChanges(strTag, TagStringType.EXPRESSION);
            // Remove Fields
            strTag = CATAGORY_REMOVE_FIELD + ":" + ".*";
            screenRevisionChanges.removedFields = revision.removedChanges(strTag, TagStringType.EXPRESSION);
            // Field Props Map
            screenRevisionChanges.modifiedFields = new System.Collections.Generic.Dictionary<string, FieldRevisionChanges>();
            // Added to Fields
            strTag = CATAGORY_ADD_FIELD_PROP + ":" + ".*";
            // Property-level changes are grouped per field: the field key is recovered from the
            // tag, and tags without one are dropped.
            foreach (Change change in revision.addedChanges(strTag, TagStringType.EXPRESSION))
            {
                string strID = change.tag();
                string fieldID = null;
                if (FindFieldID(strID, ref fieldID))
                {
                    screenRevisionChanges.GetFieldRevisionChanges(fieldID).addedTo.Add(change);
                }
            }
            // Removed from Fields
            strTag = CATAGORY_REMOVE_FIELD_PROP + ":" + ".*";
            foreach (Change change in revision.removedChanges(strTag, TagStringType.EXPRESSION))
            {
                string strID = change.tag();
                string fieldID = null;
                if (FindFieldID(strID, ref fieldID))
                {
                    screenRevisionChanges.GetFieldRevisionChanges(fieldID).removedFrom.Add(change);
                }
            }
            // Modified to Fields
            strTag = CATAGORY_MODIFY_FIELD_PROP + ":" + ".*";
            // modifiedChanges has already joined FROM and TO entries, so each Modification carries
            // both values.
            foreach (Revision.Modification change in revision.modifiedChanges(strTag, TagStringType.EXPRESSION))
            {
                string strID = change.tag;
                string fieldID = null;
                if (FindFieldID(strID, ref fieldID))
                {
                    screenRevisionChanges.GetFieldRevisionChanges(fieldID).modifiedOn.Add(change);
                }
            }
            return screenRevisionChanges;
        }



        public static DiffBuilder<short>.ChangeList loadScrProps(Recognition.ScreenReader screenReader)
        {
            // Adds one entry per screen property, keyed by the property code narrowed to short.
            DiffBuilder<short>.ChangeList changes = new DiffBuilder<short>.ChangeList();

            foreach (Recognition.CodeTypeValueTuple propValue in screenReader.Properties.Values)
            {
                changes.Add(new DiffBuilder<short>.ChangeValue((short)propValue.prop,  propValue.Value));
            }

            return changes;
        }

        private static uint ExtractID(DiffBuilder<short>.ChangeList changes)
        {
            foreach (DiffBuilder<short>.ChangeValue changeValue in changes)
            {
                // Code 14 carries the field's ID. A field without it gets uint.MaxValue, so such
                // fields at the same position all share one key.
                if (changeValue.Key == 14)
                {
                    return (uint)changeValue.Value;
                }
            }
            return uint.MaxValue;
        }

        public static System.Collections.Generic.KeyValuePair<string, FieldChanges> loadFldProps(Recognition.ScreenReader.Field field)
        {
            DiffBuilder<short>.ChangeList changes = new DiffBuilder<short>.ChangeList();

            if (field.Properties.Count > 0)
            {
                foreach (Recognition.CodeTypeValueTuple propValue in field.Properties.Values)
                    changes.Add(new DiffBuilder<short>.ChangeValue((short)propValue.prop, propValue.Value));
            }

            // For column 5, row 3 and a code 14 value of 7, the key is "5:3:7"; without code 14 it
            // is "5:3:4294967295". A field whose position or ID changes therefore appears as one
            // removed field plus one added field, not as a modification.
            uint fieldID = ExtractID(changes);

            return new System.Collections.Generic.KeyValuePair<string, FieldChanges>(
                string.Format("{0}:{1}:{2}", field.Column, field.Row, fieldID), new FieldChanges(field, changes));
        }

        private static string ConvertIdStringsToString(Repository.ScreenID ID)
        {
            if (ID.IdStrings.Count == 0)
                return string.Empty;

            Repository.Interfaces.IdString lastString = ID.IdStrings[0];
            string strIDStrings = string.Empty;

            foreach (Repository.Interfaces.IdString idStr in ID.IdStrings)
            {
                // A ";" goes before each entry that differs from the first, giving
                // "row:column:match;row:column:match".
                if (lastString != idStr)
                    strIDStrings += ";";

                strIDStrings += string.Format("{0}:{1}:{2}", idStr.Row, idStr.Column, idStr.Match);
            }
            return strIDStrings;
        }


        private static DiffBuilder<short>.ChangeList BuildChangeList(Repository.ScreenID screenID)
        {
            // Codes 11 to 18 hold the screen ID's metadata; the two dates go through ToValue as
            // FILETIME bytes, and the rest go through the converter.
            return new DiffBuilder<short>.ChangeList() {
                new DiffBuilder<short>.ChangeValue(11, Objects.Value.Converter.ToValue(screenID.Author)),
                new DiffBuilder<short>.ChangeValue(12, Objects.Value.Converter.ToValue(screenID.Comments)),
                new DiffBuilder<short>.ChangeValue(13, ToValue(screenID.DateCreated)),
                new DiffBuilder<short>.ChangeValue(14, ToValue(screenID.DateModified)),
                new DiffBuilder<short>.ChangeValue(15, Objects.Value.Converter.ToValue("1")), // 023's ScreenID stores revision "1" always
                new DiffBuilder<short>.ChangeValue(16, Objects.Value.Converter.ToValue(screenID.ModifiedBy)),
                new DiffBuilder<short>.ChangeValue(17, Objects.Value.Converter.ToValue(screenID.Company)),
                new DiffBuilder<short>.ChangeValue(18, Objects.Value.Converter.ToValue(screenID.ClientType))
                };

        }


        private static DiffBuilder<short>.ChangeList LoadScrnIDProps(Repository.ScreenID ID)
        {
            DiffBuilder<short>.ChangeList changes = new DiffBuilder<short>.ChangeList();

            // SCRNID_ID is present only when the screen has ID strings, so gaining or losing all
            // of them shows up as an add or remove of that code rather than a modification.
            if (ID.IdStrings.Count > 0)
            {
                string strIDStrings = ConvertIdStringsToString(ID);
                changes.Add(new DiffBuilder<short>.ChangeValue(SCRNID_ID, new Objects.Value(strIDStrings)));
            }

            changes.Add(new DiffBuilder<short>.ChangeValue(SCRNID_FORM_NAME, new Objects.Value(ID.Name)));
            changes.Add(new DiffBuilder<short>.ChangeValue(SCRNID_LOCALE, new Objects.Value(ID.Locale)));
            changes.Add(new DiffBuilder<short>.ChangeValue(SCRNID_WINROW, new Objects.Value(ID.WindowRow)));
            changes.Add(new DiffBuilder<short>.ChangeValue(SCRNID_WINCOL, new Objects.Value(ID.WindowColumn)));
            changes.Add(new DiffBuilder<short>.ChangeValue(SCRNID_WINHEIGHT, new Objects.Value(ID.WindowHeight)));
            changes.Add(new DiffBuilder<short>.ChangeValue(SCRNID_WINWIDTH, new Objects.Value(ID.WindowWidth)));
            changes.Add(new DiffBuilder<short>.ChangeValue(SCRNID_FLAGS, new Objects.Value(ID.FlagsInt)));
            
            DiffBuilder<short>.ChangeList scrChanges = BuildChangeList(ID);
            changes.AddRange(scrChanges);

            return changes;
        }

        public static ScreenChanges loadScrChanges(Repository.ScreenRecord screenRecord)
        {
            ScreenChanges scrChanges;

            scrChanges.screenIDChanges = LoadScrnIDProps(screenRecord.ScreenID);

            // The screen buffer is parsed by a ScreenReader, and both screen and field properties
            // are read while the stream is still open inside the using block.
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(screenRecord.ScreenBuffer))
            {
                Recognition.ScreenReader screenReader = new Recognition.ScreenReader(
                    new Utilities.BufferReader(memoryStream), null);

                scrChanges.screenChanges = loadScrProps(screenReader);
                scrChanges.fieldChanges = new System.Collections.Generic.Dictionary<string, FieldChanges>();

                foreach (Recognition.ScreenReader.Field field in screenReader.Fields)
                {
                    System.Collections.Generic.KeyValuePair<string, FieldChanges> pair = loadFldProps(field);
                    // Dictionary.Add throws if two fields produce the same key, for example two
                    // fields at the same position that both lack code 14.
                    scrChanges.fieldChanges.Add(pair.Key, pair.Value);
                }
                return scrChanges;
            }
        }

        private class FieldKeyComparer : System.Collections.Generic.IComparer<string>
        {
            public virtual int Compare(string v1, string v2)
            {
                // Uses string.Compare, which is culture-sensitive and case-sensitive; it only has
                // to order both key lists the same way.
                return string.Compare(v1, v2);
            }
        }

        private static DiffBuilder<string>.ChangeList BuildFieldChangeList<TValueType>(System.Collections.Generic.Dictionary<string, FieldChanges> fieldPropChanges)
        {
            DiffBuilder<string>.ChangeList changeList = new DiffBuilder<string>.ChangeList();
            foreach (System.Collections.Generic.KeyValuePair<string, FieldChanges> entry in fieldPropChanges)
            {
                // Values are left empty so the field-level diff depends on keys alone. Fields on
                // both sides come back as modifications, and their properties are compared later
                // in BuildRevision.
                changeList.Add(new DiffBuilder<string>.ChangeValue(entry.Key, new Objects.Value()));
            }
            return changeList;
        }

        private static void WriteFieldProperties(System.IO.MemoryStream memoryStream, DiffBuilder<short>.ChangeList propChanges)
        {
            Objects.PropertyWriter writer = new Objects.PropertyWriter(new Utilities.BufferWriter(memoryStream));

            foreach (DiffBuilder<short>.ChangeValue changeValue in propChanges)
                writer.WriteOldFormatValue(changeValue.Key, changeValue.Value);
        }

        private static void BuildRevision(Revision revision, string ID, DiffBuilder<short>.ChangeList oldFieldChanges, DiffBuilder<short>.ChangeList newFieldChanges)
        {
            RevisionBuilder.KeyComparer comparer = new RevisionBuilder.KeyComparer();
            // Each entry's tag embeds the field key, which keeps tag/code combinations distinct
            // across fields so Revision.modified does not reject them.
            DiffBuilder<short>.Difference diff = DiffBuilder<short>.difference(oldFieldChanges, newFieldChanges, comparer);

            foreach (DiffBuilder<short>.ChangeValue added in diff.added)
            {
                revision.added(
                    string.Format("{0}:{1}", CATAGORY_ADD_FIELD_PROP, ID),
                    added.Key,
                    added.Value);
            }
            foreach (DiffBuilder<short>.ChangeValue removed in diff.removed)
            {
                revision.removed(
                    string.Format("{0}:{1}", CATAGORY_REMOVE_FIELD_PROP, ID),
                    removed.Key,
                    removed.Value);
            }
            foreach (DiffBuilder<short>.Modification modified in diff.modified)
            {
                // Paired codes whose values the != operator on Objects.Value reports as equal
                // produce no entry.
                if (modified.oldValue != modified.newValue)
                {
                    revision.modified(
                        string.Format("{0}:{1}", CATAGORY_MODIFY_FIELD_PROP, ID),
                        modified.key,
                        modified.oldValue,
                        modified.newValue);
                }
            }
        }

        public static Revision buildRevision(ScreenChanges oldScreenChanges, ScreenChanges newScreenChanges, string author, string description)
        {
            // A new revision starts with index 0 and the current local time.
            Revision revision = new Revision(0, author, description, System.DateTime.Now);

            // Screen-ID and screen properties are diffed first, each under its own category tag,
            // before the fields.
            RevisionBuilder.buildRevision(CATAGORY_SCRNID, oldScreenChanges.screenIDChanges, newScreenChanges.screenIDChanges, revision);
            RevisionBuilder.buildRevision(CATAGORY_SCREEN, oldScreenChanges.screenChanges, newScreenChanges.screenChanges, revision);

            DiffBuilder<string>.ChangeList oldFieldKeyValues = BuildFieldChangeList<FieldChanges>(oldScreenChanges.fieldChanges);
            DiffBuilder<string>.ChangeList newFieldKeyValues = BuildFieldChangeList<FieldChanges>(newScreenChanges.fieldChanges);

            FieldKeyComparer comparer = new FieldKeyComparer();

            DiffBuilder<string>.Difference diff = DiffBuilder<string>.difference(oldFieldKeyValues, newFieldKeyValues, comparer);

            foreach (DiffBuilder<string>.ChangeValue added in diff.added)
            {
                string strKey = added.Key;
                // Added fields are looked up in the new snapshot and removed ones in the old,
                // since each key exists only on that side.
                FieldChanges fldRev = newScreenChanges.fieldChanges[strKey];
                DiffBuilder<short>.ChangeList fieldProperties = fldRev.Changes;

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    // An added or removed field is stored as one value made of the raw FLDREC
                    // bytes followed by its properties, under property code 0 and a tag carrying
                    // the field key.
                    byte[] fldBuffer = Utilities.MarshalHelper.RawSerialize<Recognition.FLDREC>(fldRev.FieldRecord);

                    memoryStream.Write(fldBuffer, 0, fldBuffer.Length);
                    WriteFieldProperties(memoryStream, fieldProperties);
                 
                    revision.added(string.Format("{0}:{1}", CATAGORY_ADD_FIELD, strKey), 0, new Objects.Value(memoryStream.ToArray()));
                }
            }
            foreach (DiffBuilder<string>.ChangeValue removed in diff.removed)
            {
                string strKey = removed.Key;
                FieldChanges fldRev = oldScreenChanges.fieldChanges[strKey];
                DiffBuilder<short>.ChangeList fieldProperties = fldRev.Changes;

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                { 
                    byte[] fldBuffer = Utilities.MarshalHelper.RawSerialize<Recognition.FLDREC>(fldRev.FieldRecord);

                    memoryStream.Write(fldBuffer, 0, fldBuffer.Length);
                    WriteFieldProperties(memoryStream, fieldProperties);
                    revision.removed(string.Format("{0}:{1}", CATAGORY_REMOVE_FIELD, strKey), 0, 
                        new Objects.Value(memoryStream.ToArray()));
                }
            }
            // Fields present in both snapshots are diffed property by property under the
            // field-property categories.
            foreach (DiffBuilder<string>.Modification modified in diff.modified)
            {
                string strKey = modified.key;
                FieldChanges newFldPropChange = newScreenChanges.fieldChanges[strKey];
                FieldChanges oldFldPropChange = oldScreenChanges.fieldChanges[strKey];

                DiffBuilder<short>.ChangeList newFieldProperties = newFldPropChange.Changes;
                DiffBuilder<short>.ChangeList oldFieldProperties = oldFldPropChange.Changes;

                BuildRevision(revision, strKey, oldFieldProperties, newFieldProperties);
            }
            return revision;
        }
    }
}
