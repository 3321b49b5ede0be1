/*
 * Captures a field's type, host position, identity, fixed layout, format word, choices and
 * registered property values into plain properties. It recursively does the same for every field
 * whose Parent is that field. WriteXml and ReadXml turn this snapshot into a nested Field element
 * tree and back. ToField then rebuilds one field on a screen from the snapshot, and its caller
 * creates the children in turn. Reading depends on ControlType appearing before Properties,
 * because the property metadata is looked up by ControlType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

using ixrinia.Objects;
using ixrinia.Fields.Interfaces;
using ixrinia.Fields;
using System.Xml.Linq;
using System.Diagnostics.CodeAnalysis;
using ixrinia.Utilities;
using ixrinia.Recognition;
using ixrinia.Communications;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Serializes a Field object into xml and back. Needs to be public class to de-serialize.
    /// </summary>

    [Serializable]
    public class XmlFieldSerializer : IXmlSerializable
    {                        
        /// <summary>
        /// Written as the first element so that ReadXml already knows it when it reaches
        /// Properties.
        /// </summary>
        public ControlType ControlType { get; private set; }

        public string CLSID { get; private set; }

        public int HostColumn { get; private set; }

        public int HostRow { get; private set; }

        public int HostLength { get; private set; }

        public string HostText { get; private set; }

        public int ID { get; private set; }

        public int ParentID { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Left, Top, Width and Height stay null unless the field has a fixed layout, and null
        /// values are not written.
        /// </summary>
        public int? Left { get; private set; }

        public int? Top { get; private set; }

        public int? Width { get; private set; }

        public int? Height { get; private set; }

        public int ZOrder { get; private set; }

        /// <summary>
        /// Stored unsigned but written as a signed short; ReadXml reverses that conversion.
        /// </summary>
        public ushort FFW { get; private set; }

        public string ChoiceValues { get; private set; }

        public string ChoiceDescriptions { get; private set; }

        /// <summary>
        /// Each entry pairs a property name with its value, in the order the metadata registry
        /// listed them or the XML supplied them.
        /// </summary>
        public List<KeyValuePair<string, object>> Properties { get; private set; }

        /// <summary>
        /// Each entry is a nested snapshot of one direct child field.
        /// </summary>
        public List<XmlFieldSerializer> Children { get; private set; }

        /// <summary>
        /// By default the XmlFieldSerializer will remove any superfluous properties when serializing.
        /// If need to copy ALL properties even from a supported control, then set this property to false.
        /// </summary>
        public bool RemoveRedundantProperties { get; set; }

        /// <summary>
        /// Starts with empty strings and empty lists, so elements that ReadXml never meets still
        /// hold usable defaults.
        /// </summary>
        public XmlFieldSerializer()
        {           
            Properties = new List<KeyValuePair<string, object>>();
            Children = new List<XmlFieldSerializer>();

            RemoveRedundantProperties = true;

            Name = string.Empty;
            HostText = string.Empty;
            ChoiceValues = string.Empty;
            ChoiceDescriptions = string.Empty;
        }

        /// <summary>
        /// Serializes the field object with all its properties, recursively also all its children following down the tree
        /// </summary>
        /// <param name="field"></param>
        /// <param name="removeRedundantProperties">
        /// By default the XmlFieldSerializer will remove any superfluous properties when serializing.
        /// If need to copy ALL properties even from a supported control, then set this property to false.
        /// </param>
        public XmlFieldSerializer(IField field, bool isCopying = false, bool removeRedundantProperties = true) : this()
        {
            // Governs only this field's own properties, since the children below are always built
            // with true.
            RemoveRedundantProperties = removeRedundantProperties;

            FromField(field, isCopying);

            // Every field on the screen is scanned at each level. Children are those whose Parent
            // is this exact instance, kept in the screen's field order.
            foreach (var child in field.Screen.Fields)
            {
                if (ReferenceEquals(child.Parent, field))
                {
                    Children.Add(new XmlFieldSerializer(child, isCopying, true));
                }
            }
        }

        /// <summary>
        /// Copies the field object with all its properties
        /// </summary>
        /// <param name="field"></param>
        /// <param name="isCopying"></param>
        public void FromField(IField field, bool isCopying)
        {
            (field as Field)?.PersistProperties(isCopying);

            // The host values come from the field itself; FromField can be called on a fresh
            // serializer or on one with existing Properties, which it appends to.
            ControlType = field.Type;

            HostRow = field.HostRow;

            HostColumn = field.HostColumn;

            HostLength = field.HostLength;

            HostText = field.HostText;

            ID = field.ID;

            Name = field.Name;

            // Only fixed layouts carry coordinates; for any other layout the four values keep
            // whatever they held before.
            if (field.Layout is IFixedLayout fixedLayout)
            {
                Left = fixedLayout.Left;
                Top = fixedLayout.Top;
                Width = fixedLayout.Width;
                Height = fixedLayout.Height;
            }

            ZOrder = field.ZOrder;
            
            if (field is IActiveXField activeXControl)
            {
                CLSID = activeXControl.CLSID;
            }

            // The format word and choice lists exist only on the concrete Field type, so other
            // IField implementations leave their defaults.
            if(field is Field nativeField)
            {
                FFW = nativeField.FFW.ToUInt16();
                ChoiceValues = nativeField.HostField.ChoiceValues;
                ChoiceDescriptions = nativeField.HostField.ChoiceDescriptions;
            }

            // Properties are walked as registered for this field's runtime metadata, not for
            // ControlType. WriteFieldXml later keeps only names it can also find under
            // ControlType.
            foreach (PropertyMetaInfo propertyInfo in ObjectMetaInfoRegistry.Get(field).Properties)
            {
                if (string.IsNullOrEmpty(propertyInfo.Name)) continue;

                object value = null;
                try
                {
                    // A getter that throws simply leaves that property out instead of aborting the
                    // snapshot.
                    value = ObjectMetaInfo.GetProperty(field, propertyInfo.Name);
                }
                catch
                {
                    continue;
                }

                // Name and ID already have their own elements, so storing them again would
                // duplicate them.
                if (RemoveRedundantProperties && ((propertyInfo.Name == "Name") || (propertyInfo.Name == "ID")))
                {
                    continue; // served by respective constructor parameters
                }

                // With removal off, null, read-only and runtime-only values are kept in
                // Properties. WriteFieldXml still drops the null ones.
                if (RemoveRedundantProperties &&
                    ((value == null) || propertyInfo.IsReadOnly || propertyInfo.IsRuntimeOnly))
                {
                    // No need to persist any read-only value or empty value
                    continue;
                }

                Properties.Add(new KeyValuePair<string, object>(propertyInfo.Name, value));
            }
        }

        /// <summary>
        /// Creates the field on the screen under the given parent (the reverse of FromField); the
        /// caller adds the children.
        /// </summary>
        public IField ToField(IScreen screen, IField parent)
        {
            // Rebuilds the host-side field from the stored values and marks it with IsAdded. The
            // factory then picks the concrete field class from that host field.
            var ourScreen = (Screen)screen;
            var hostField = new HostField(ourScreen.HostScreen)
            {
                Class = ControlTypeHelper.ToFieldClass(ControlType), Type = ControlTypeHelper.ToFieldType(ControlType),
                Row = HostRow, Column = HostColumn, Length = HostLength, Text = HostText,
                ChoiceValues = ChoiceValues, ChoiceDescriptions = ChoiceDescriptions, IsAdded = true
            };
            hostField.FieldFormatWord = new FieldFormatWord(FFW);
            Field field = ourScreen.FieldFactory.CreateFieldByType(ourScreen, hostField);
            ((IField)field).Parent = parent;
            // An empty stored CLSID leaves whatever CLSID the factory gave the control.
            if (field is IActiveXField activeX && !string.IsNullOrEmpty(CLSID)) activeX.CLSID = CLSID;
            // The field is placed on the screen first, so the property setters that follow run
            // against a field already on the screen.
            AddFieldToScreen(screen, field);
            var metaInfo = ObjectMetaInfoRegistry.Get(field);
            // Each stored property is applied one by one; a failure in one does not stop the rest.
            foreach (var property in Properties) SetPropertyValue(field, metaInfo, property.Key, property.Value);
            return field;
        }

        /// <summary>
        /// Makes the incoming field's ID and name fit the target screen before appending it at the
        /// end of the field list.
        /// </summary>
        void AddFieldToScreen(IScreen screen, IField field)
        {
            var ourScreen = (Screen)screen;
            var ourField = (Field)field;
            // The stored ID is kept when no field on the screen uses it. For example, pasting a
            // field with ID 5 onto a screen that already has field 5 falls through to the next
            // branch.
            if (screen.FindFieldById((uint)this.ID) == null)
            {
                ourField.ID = this.ID;
            }
            else if (field.ID == 0)
            {
                // A fresh ID is generated only when the factory left the ID at 0; otherwise the
                // factory's ID stands.
                ourField.ID = ourScreen.CreateUniqueFieldID();
            }

            if (!string.IsNullOrEmpty(this.Name))
            {
                // The new name is derived from the stored one and the non-blank names of all
                // controls and function keys on the screen. If the result fails validation, the
                // field keeps its factory name.
                string uniqueName = UniqueNameGenerator.NextUniqueControlName(screen.Controls.Union(screen.FunctionKeys)
                    .Where(control => !string.IsNullOrWhiteSpace(control.Name)).Select(control => control.Name), this.Name);
                if (Validate.IsValidName(uniqueName))
                {
                    field.Name = uniqueName;
                }
            }
            // Passing FieldCount as the position appends the field after all existing ones.
            ourScreen.AddField(ourField, ourScreen.FieldCount);
        }

        void SetPropertyValue(IField field, ObjectMetaInfo metaInfo, string property, object value)
        {
            try
            {
                // Any exception here, including one from the indexer or a setter, is swallowed and
                // the property is skipped.
                PropertyMetaInfo propInfo = metaInfo.Properties[property];
                // The setter is called only when the value actually differs, judged by
                // object.Equals, so unchanged properties cause no assignment.
                if ((propInfo != null) && !object.Equals(propInfo.GetValue(field), value))
                {
                    propInfo.SetValue(field, value);
                }
            }
            catch
            {
            }
        }

        public XmlSchema GetSchema()
        {
            // Returning null is the expected IXmlSerializable answer when no schema is supplied.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Consumes the whole node at the reader's position and expects the Field element as
            // its child, matching WriteXml, which writes Field inside the element the writer has
            // open.
            XElement xml = (XElement)XNode.ReadFrom(reader);

            XElement xfield = xml.Element("Field");

            ReadXml(xfield);
        }

        [SuppressMessage ("Microsoft.Maintainability", "CA1502")]
        private void ReadXml ( XElement xfield )
        {
            // Elements are handled in document order, and unrecognised names are ignored.
            foreach (XElement xelem in xfield.Elements())
            {
                string elementName = xelem.Name.LocalName;

                switch (elementName)
                {
                    case "ControlType":
                        // Parsed by enum name, which is the form WriteFieldXml produces.
                        ControlType = (ControlType)Enum.Parse(typeof(ControlType), xelem.Value);
                        break;

                    case "CLSID":
                        CLSID = (string)xelem;
                        break;

                    case "HostRow": HostRow = (int)xelem; break;

                    case "HostColumn": HostColumn = (int)xelem; break;

                    case "HostLength": HostLength = (int)xelem; break;

                    case "HostText": HostText = (string)xelem; break;

                    case "ID": ID = (int)xelem; break;

                    case "Name": Name = (string)xelem; break;

                    case "Left": 
                        Left = (int)xelem;
                        break;

                    case "Top": 
                        Top = (int)xelem;
                        break;

                    case "Width": 
                        Width = (int)xelem;
                        break;

                    case "Height": 
                        Height = (int)xelem;
                        break;

                    case "ZOrder": 
                        ZOrder = (int)xelem; 
                        break;

                    case "FFW": 
                        // The element holds the signed short written by WriteFieldXml. For
                        // example, a format word of 32768 is written as -32768 and comes back
                        // through short as ushort 32768.
                        FFW = (ushort)(short)(int)xelem; 
                        break;

                    case "ChoiceValues": 
                        ChoiceValues = (string)xelem; 
                        break;

                    case "ChoiceDescriptions": 
                        ChoiceDescriptions = (string)xelem; 
                        break;

                    case "Properties":
                        // Uses whatever ControlType was read so far, so Properties must follow
                        // ControlType in the element order.
                        ObjectMetaInfo metaInfo = ObjectMetaInfoRegistry.Get(this.ControlType);

                        foreach (var xProperty in xelem.Elements("Property"))
                        {
                            string key = (string)xProperty.Attribute("Key");
                            object value = null;

                            // Keys not known for this control type are skipped.
                            var propInfo = metaInfo.Properties.Find(key);

                            if (propInfo == null)
                                continue;

                            // Enums are read back from the name that Enum.GetName wrote.
                            if ( propInfo.PropertyType.IsEnum)
                            {
                                value = Enum.Parse(propInfo.PropertyType, (string)xProperty);
                            }
                            else if (propInfo.PropertyType == typeof(string))
                            {
                                // An empty or self-closing element yields string.Empty rather than
                                // null.
                                if (string.IsNullOrEmpty(xProperty.Value))
                                {
                                    value = string.Empty;
                                }
                                else
                                {
                                    value = (string)xProperty;
                                }
                            }
                            else if (propInfo.PropertyType == typeof(LookColor))
                            {
                                // Colours are written in their text form (LookColor.ToString),
                                // which the XSD reader cannot convert; LookColor reads it back.
                                value = new LookColor((string)xProperty);
                            }
                            else
                            {
                                if (xProperty.Value == null)
                                    continue;

                                XmlReader prop = xProperty.CreateReader();

                                // Serializable types were written inside an element named after
                                // the type. The reader is moved to that element, and a new
                                // instance made with the parameterless constructor reads itself.
                                if (propInfo.PropertyType.GetInterface("IXmlSerializable") != null)
                                {
                                    prop.ReadToFollowing(propInfo.PropertyType.Name);
                                    value = Activator.CreateInstance(propInfo.PropertyType);
                                    ((IXmlSerializable)value).ReadXml(prop);
                                }
                                else
                                {
                                    // CreateReader starts before the Property element, so this
                                    // moves onto it before its content is read.
                                    prop.ReadToFollowing("Property");
                                    // Nullable properties are read as their underlying type; an
                                    // int? property, for example, is read as int.
                                    var nullableType = Nullable.GetUnderlyingType(propInfo.PropertyType);

                                    if (null != nullableType)
                                    {
                                        value = prop.ReadElementContentAs(nullableType, null);
                                    }
                                    else
                                    {
                                        value = prop.ReadElementContentAs(propInfo.PropertyType, null);
                                    }
                                }
                            }

                            // Values are stored under the XML key, without checking them against
                            // the field yet; ToField applies them later.
                            Properties.Add(new KeyValuePair<string, object>(key, value));
                        }
                        break;

                    case "Children":
                        // Each child element recursively fills a fresh serializer, which rebuilds
                        // the same tree that WriteFieldXml produced.
                        foreach (XElement xChild in xelem.Elements("Field"))
                        {
                            XmlFieldSerializer child = new XmlFieldSerializer();

                            child.ReadXml(xChild);

                            Children.Add(child);
                        }
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            var xml = WriteFieldXml();
            // Writes the Field element directly into the writer's current position, with no
            // wrapper of its own.
            xml.WriteTo(writer);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502")]
        private XElement WriteFieldXml()
        {        
            XElement xfield = new XElement("Field");

            // ControlType comes first because ReadXml needs it before it reaches Properties.
            xfield.Add(new XElement("ControlType", ControlType));

            if (!string.IsNullOrEmpty(CLSID))
            {
                xfield.Add(new XElement("CLSID", CLSID));
            }

            xfield.Add(new XElement("HostRow", HostRow));

            xfield.Add(new XElement("HostColumn", HostColumn));

            xfield.Add(new XElement("HostLength", HostLength));

            // Empty strings and null layout values are omitted, and on reading the constructor
            // defaults fill them back in.
            if (!string.IsNullOrEmpty(HostText))
            {
                xfield.Add(new XElement("HostText", HostText));
            }

            xfield.Add(new XElement("ID", ID));

            if (!string.IsNullOrEmpty(Name))
            {
                xfield.Add(new XElement("Name", Name));
            }

            if (Left.HasValue)
            {
                xfield.Add(new XElement("Left", Left.Value));
            }

            if (Top.HasValue)
            {
                xfield.Add(new XElement("Top", Top.Value));
            }

            if (Width.HasValue)
            {
                xfield.Add(new XElement("Width", Width.Value));
            }

            if (Height.HasValue)
            {
                xfield.Add(new XElement("Height", Height.Value));
            }

            xfield.Add(new XElement("ZOrder", ZOrder));

            xfield.Add(new XElement("FFW", (short)FFW));

            if (!string.IsNullOrEmpty(ChoiceValues))
            {
                xfield.Add(new XElement("ChoiceValues", ChoiceValues));
            }

            if (!string.IsNullOrEmpty(ChoiceDescriptions))
            {
                xfield.Add(new XElement("ChoiceDescriptions", ChoiceDescriptions));
            }

            // Properties are resolved against the metadata for ControlType; entries with unknown
            // keys or null values are left out.
            ObjectMetaInfo metaInfo = ObjectMetaInfoRegistry.Get(ControlType);

            XElement xprops = new XElement("Properties");

            foreach (KeyValuePair<string, object> pair in Properties)
            {
                PropertyMetaInfo propInfo = metaInfo.Properties.Find(pair.Key);

                if (propInfo == null || pair.Value == null) continue;

                XElement xprop = new XElement("Property", new XAttribute("Key", pair.Key));

                // Enums are stored by name, serializable types as a nested element named after the
                // type, and everything else through SetValue's text form.
                if (propInfo.PropertyType.IsEnum)
                {
                    xprop.SetValue(Enum.GetName(propInfo.PropertyType, pair.Value));
                }
                else if (propInfo.PropertyType.GetInterface("IXmlSerializable") != null)
                {
                    XElement xelem = new XElement(propInfo.PropertyType.Name);
                    using (XmlWriter xwriter = xelem.CreateWriter())
                    {
                        ((IXmlSerializable)pair.Value).WriteXml(xwriter);
                    }
                    xprop.Add(xelem);
                }
                else
                {
                    xprop.SetValue(pair.Value);
                }

                xprops.Add(xprop);
            }

            xfield.Add(xprops);

            // Children is always written, even when it is empty, with each child written
            // recursively through the same method.
            XElement xChildren = new XElement("Children");

            foreach (XmlFieldSerializer child in Children)
            {
                XElement xChild = child.WriteFieldXml();
                xChildren.Add(xChild);
            }

            xfield.Add(xChildren);

            return xfield;
        }
    }
}
