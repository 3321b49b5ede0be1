/*
 * Builds a table of the changes recorded in one revision of a screen, for display in a dialog.
 * LoadChanges asks HostScreenChangeHistory for the revision's changes and walks them group by
 * group, screen-level first and then fields. Each entry is decoded into readable item and property
 * names and becomes a ChangeViewModel row. Each decoded name carries a flag saying whether it
 * resolved to something shown to users, and rows where either flag is false are dropped unless
 * ShowHidden is on. Toggling ShowHidden clears the list and rebuilds it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace ixrinia.IDE
{
    /// <summary>
    /// One row of the changes table; every column already holds display text.
    /// </summary>
    public class ChangeViewModel
    {
        public string Operation { get; internal set; }
        public string Item { get; internal set; }
        public string Property { get; internal set; }
        public string OldValue { get; internal set; }
        public string NewValue { get; internal set; }
    }

    public class RevisionChangesDialogViewModel
    {
        /// <summary>
        /// Tag kinds. The Description text, read through GetEnumDescription, becomes the item
        /// label, so FIELD yields "Field".
        /// </summary>
        private enum Type : uint
        {
            [Description("Screen ID")]
            SCRNID = 0,
            [Description("Screen")]
            SCREEN = 1,
            [Description("Field")]
            FIELD = 2
        }

        private bool m_ShowHiddenProperties;

        private ApplicationContext.Screen Screen { get; set; }
        private ApplicationContext.ChangeManagement.Revision Revision { get; set; }
        private int RevisionIndex { get; set; }

        public RevisionChangesDialogViewModel(
            ApplicationContext.Screen screen,
            ApplicationContext.ChangeManagement.Revision revision,
            int revisionIndex)
        {
            Screen = screen;
            Revision = revision;
            RevisionIndex = revisionIndex;
            // Runs before Changes exists. This only works because false equals the field's
            // default, so the setter does nothing; true here would call Changes.Clear on null.
            ShowHidden = false;
            Changes = new ObservableCollection<ChangeViewModel>();
            LoadChanges();
        }

        public string Title
        {
            // For example, index 3 with description "Fix" gives "Revision Changes (3: Fix)".
            get { return String.Format("Revision Changes ({0}: {1})", RevisionIndex, Revision.Description); }
        }

        public ObservableCollection<ChangeViewModel> Changes { get; private set; }
        
        public bool ShowHidden
        {
            get { return m_ShowHiddenProperties; }
            set
            {
                // Any real change rebuilds the rows from scratch, because hidden rows are filtered
                // out while loading rather than kept.
                if(value != m_ShowHiddenProperties)
                {
                    m_ShowHiddenProperties = value;
                    Changes.Clear();
                    LoadChanges();
                }
            }
        }

        // screen property helpers
        private KeyValuePair<bool, string> DecodeScreenProperty(int code)
        {
            // Code 0 means no particular property and counts as visible with an empty name. A
            // known property counts as visible only when it is browsable; otherwise the numeric
            // code is shown and the row is treated as hidden.
            if(code == 0)
                return new KeyValuePair<bool, string>(true, String.Empty);

            var metaInfo = Screen.ObjectMetaInfo;
            var property = metaInfo.Properties.Find((short)code);
            if(property != null && !String.IsNullOrWhiteSpace(property.Name))
            {
                if(property.IsBrowsable)
                    return new KeyValuePair<bool, string>(true, property.Name);
                else
                    return new KeyValuePair<bool, string>(false, code.ToString());
            }

            return new KeyValuePair<bool, string>(false, code.ToString());
        }

        // field property helpers
        private KeyValuePair<bool, string> DecodeFieldProperty(ixrinia.Fields.IField field, int code)
        {
            if(code == 0)
                return new KeyValuePair<bool, string>(true, String.Empty);

            // Unlike the screen version, a field with no registered meta info yields a hidden,
            // empty name. A code missing from the meta info falls back to the FieldPropertyCodes
            // enum name before ending with a hidden, empty result.
            var metaInfo = ixrinia.Objects.ObjectMetaInfoRegistry.Get(field);
            if(metaInfo == null)
                return new KeyValuePair<bool, string>(false, String.Empty);
            
            var property = metaInfo.Properties.Find((short)code);
            if(property != null && !String.IsNullOrWhiteSpace(property.Name))
            {
                if(property.IsBrowsable)
                    return new KeyValuePair<bool, string>(true, property.Name);
                else
                    return new KeyValuePair<bool, string>(false, code.ToString());
            }

            if(Enum.IsDefined(typeof(ixrinia.Fields.FieldPropertyCodes), code))
            {
                var enumerator = ixrinia.Runtime.ValueConverter.ToEnum<ixrinia.Fields.FieldPropertyCodes>(code);
                return new KeyValuePair<bool, string>(true, enumerator.ToString());
            }

            return new KeyValuePair<bool, string>(false, String.Empty);
        }

        // tag and property helpers
        private static string GetEnumDescription(Enum value)
        {
            // Reads the first DescriptionAttribute on the enum member and falls back to the member
            // name, so Type.SCREEN gives "Screen".
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(DescriptionAttribute),
                false);

            if(attributes.Length > 0)
                return attributes[0].Description;

            return value.ToString();
        }

        /// <summary>
        /// Tries three property codes in a fixed order, then the member name from
        /// ObjectMetaInfo.GetName, and returns the first hit as visible. If none yields a name, the
        /// caller's row:col or resource-id text is returned flagged as hidden.
        /// </summary>
        private KeyValuePair<bool, string> FieldName(ixrinia.Fields.IField field, string defaultName)
        {
            object value;
            if(ixrinia.Objects.ObjectMetaInfo.TryGetProperty(field, 115, out value))
                return new KeyValuePair<bool, string>(true, value.ToString());
            if(ixrinia.Objects.ObjectMetaInfo.TryGetProperty(field, 120, out value))
                return new KeyValuePair<bool, string>(true, value.ToString());
            if(ixrinia.Objects.ObjectMetaInfo.TryGetProperty(field, 100, out value))
                return new KeyValuePair<bool, string>(true, value.ToString());

            var fieldMemberName = ixrinia.Objects.ObjectMetaInfo.GetName(field);
            if(!String.IsNullOrWhiteSpace(fieldMemberName))
            {
                return new KeyValuePair<bool, string>(true, fieldMemberName);
            }

            return new KeyValuePair<bool, string>(false, defaultName);
        }

        private KeyValuePair<bool, string> DecodeFieldTag(string tag, out ixrinia.Fields.IField field)
        {
            field = null;

            // [uint:row:col:id]
            var items = tag.Split(new char[] { ':' });
            // Row is parsed from the third segment and column from the second. int.Parse and
            // uint.Parse throw on non-numeric segments, and a tag with fewer than four segments
            // throws IndexOutOfRangeException.
            var row = int.Parse(items[2]);
            var col = int.Parse(items[1]);
            var id = uint.Parse(items[3]);

            // attempt to locate the field
            field = Screen.FindFieldByRowCol(col, row);
            // Falls back to a lookup by id when no field sits at the parsed position.
            if(field == null)
                field = Screen.FindFieldById(id);

            // convert to text
            var tagAsString = GetEnumDescription(Type.FIELD);
            bool showUnknown = false;
            
            tagAsString += "(";
            var fieldName = String.Empty;

            // When row and column both equal RESID_MIN_ID, the id segment becomes the label;
            // otherwise the label is the second and third segments joined by a colon. For tag
            // "t:5:3:42" this gives "5:3", so an unmatched field shows as "Field(5:3)".
            if(row == ixrinia.Fields.FieldConstants.RESID_MIN_ID && col == ixrinia.Fields.FieldConstants.RESID_MIN_ID)
            {
                // field used to store a resource id
                fieldName += items[3];
            }
            else
            {
                fieldName = String.Concat(items[1], ":", items[2]);
            }

            // Only a located field can make the tag visible, and only when FieldName found a real
            // name; an unmatched field keeps the flag false.
            if(field != null)
            {
                var display = this.FieldName(field, fieldName);
                showUnknown = display.Key;
                tagAsString += display.Value;
            }
            else
            {
                tagAsString += fieldName;
            }
            
            tagAsString += ")";

            return new KeyValuePair<bool,string>(showUnknown, tagAsString);
        }

        private bool Decode(Type type, string tag, int prop, ref KeyValuePair<bool, string> decodedTag, ref KeyValuePair<bool, string> decodedProperty)
        {
            // Screen tags are always visible and need no parsing. Field properties are decoded
            // only when the field was found; otherwise the property keeps the caller's hidden,
            // empty default, so the row appears only with ShowHidden.
            if(type == Type.SCREEN)
            {
                decodedTag = new KeyValuePair<bool, string>(true, GetEnumDescription(type));
                decodedProperty = DecodeScreenProperty(prop);
            }
            else if(type == Type.FIELD)
            {
                ixrinia.Fields.IField field;
                decodedTag = DecodeFieldTag(tag, out field);
                if(field != null)
                    decodedProperty = DecodeFieldProperty(field, prop);
            }

            // A Type other than SCREEN or FIELD leaves both defaults false, so it too is shown
            // only when ShowHidden is set.
            return ShowHidden || (decodedTag.Key && decodedProperty.Key);
        }

        // value helpers
        private string ToDisplayText(ixrinia.Objects.Value value)
        {
            // Byte arrays and values that cannot convert to a string both show as "N/A".
            var rawvalue = ixrinia.Objects.Value.Converter.ToObject(value);

            if(typeof(byte[]).IsInstanceOfType(rawvalue))
                return "N/A";

            object convertedValue;
            if(ixrinia.Objects.Value.Converter.TryConvert(rawvalue, typeof(string), out convertedValue))
                return (string)convertedValue;
            return "N/A";
        }

        /// <summary>
        /// Gives the text for the side of an add or remove that has no recorded value: "Default"
        /// before an addition, "N/A" otherwise.
        /// </summary>
        private string DefaultChangeText(ChangeOperation operation)
        {
            switch(operation)
            {
                case ChangeOperation.Added:
                case ChangeOperation.AddedField:
                    return "Default";
                default:
                    return "N/A";
            }
        }

        // change helpers
        private void AddChange(Type type, ChangeOperation operation, ApplicationContext.ChangeManagement.Change change)
        {
            KeyValuePair<bool, string> decodedTag = new KeyValuePair<bool, string>(false, String.Empty);
            KeyValuePair<bool, string> decodedProperty = new KeyValuePair<bool, string>(false, String.Empty);
            // Decode fills both pairs and returns whether the row should be shown.
            if(!Decode(type, change.tag(), change.prop(), ref decodedTag, ref decodedProperty))
                return;

            var valueAsString = ToDisplayText(change.value());
            var changeItem = new ChangeViewModel
            {
                Operation = GetEnumDescription(operation),
                Item = decodedTag.Value,
                Property = decodedProperty.Value,
                OldValue = change.wasRemoved() ? valueAsString: DefaultChangeText(operation),
                NewValue = change.wasRemoved() ? DefaultChangeText(operation) : valueAsString
            };

            Changes.Add(changeItem);
        }

        private void AddModification(Type type, ApplicationContext.ChangeManagement.Revision.Modification modification)
        {
            KeyValuePair<bool, string> decodedTag = new KeyValuePair<bool, string>(false, String.Empty);
            KeyValuePair<bool, string> decodedProperty = new KeyValuePair<bool, string>(false, String.Empty);
            if(!Decode(type, modification.tag, modification.code, ref decodedTag, ref decodedProperty))
                return;
            
            var oldValueAsString = ToDisplayText(modification.oldValue);
            var newValueAsString = ToDisplayText(modification.newValue);

            var changeItem = new ChangeViewModel
            {
                Operation = "Modified",
                Item = decodedTag.Value,
                Property = decodedProperty.Value,
                OldValue = oldValueAsString,
                NewValue = newValueAsString
            };

            Changes.Add(changeItem);
        }

        private void LoadChanges()
        {
            // Rows are appended in this order: screen additions, removals and modifications, then
            // field additions, field removals, and last each modified field's own additions,
            // removals and modifications.
            var changes = ApplicationContext.ChangeManagement.HostScreenChangeHistory.revisionChanges(Revision);

            foreach(var c in changes.addedTo)
                AddChange(Type.SCREEN, ChangeOperation.Added, c);

            foreach(var c in changes.removedFrom)
                AddChange(Type.SCREEN, ChangeOperation.Removed, c);

            foreach(var m in changes.modifiedOn)
                AddModification(Type.SCREEN, m);

            foreach(var c in changes.addedFields)
                AddChange(Type.FIELD, ChangeOperation.AddedField, c);

            foreach(var c in changes.removedFields)
                AddChange(Type.FIELD, ChangeOperation.RemovedField, c);

            foreach(var f in changes.modifiedFields)
            {
                // Only the value of each modifiedFields entry is used; its key plays no part in
                // the rows, which identify fields through their tags.
                var fieldChanges = f.Value;

                foreach(var c in fieldChanges.addedTo)
                    AddChange(Type.FIELD, ChangeOperation.Added, c);

                foreach(var c in fieldChanges.removedFrom)
                    AddChange(Type.FIELD, ChangeOperation.Removed, c);

                foreach(var m in fieldChanges.modifiedOn)
                    AddModification(Type.FIELD, m);
            }
        }
    }
}
