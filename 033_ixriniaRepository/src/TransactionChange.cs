/*
 * Represents one change on a transaction path: a literal, an input field or an output field at a
 * zero-based screen row and column, with its length, value and display flags. The XML constructor
 * reads the element name to pick the change type and then copies any attributes that are present.
 * ToXElement writes the same attribute names back, so a saved change can be reloaded. The
 * ObjectMetaInfo property hands the property grid a variant of the metadata that masks Value
 * whenever Password is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Resources;

namespace ixrinia.Repository
{
    [DebuggerDisplay("TransactionChange({Name}, Value=\"{Value}\")")]
    public class TransactionChange : IDataErrorInfo, IObjectMetaInfoAccessor
    {
        /// <summary>
        /// Unknown is the zero value, so a default-constructed change starts as Unknown. The
        /// aliases below share numeric values with the main members, so Input == InputField and
        /// ConstantFieldType == Literal compare equal.
        /// </summary>
        public enum ChangeTypes
        {
            Unknown,
            Literal,
            InputField,
            OutputField,
            // Names callers use for the types above.
            Input = InputField,
            Output = OutputField,
            ConstantFieldType = Literal,
            InputFieldType = InputField,
            OutputFieldType = OutputField
        }

        /// <summary>
        /// ShowDefault means the setting is not overridden, and ToXElement then omits the "show"
        /// attribute. LoadXElement casts any integer to this type, so values other than these three
        /// are kept as they are.
        /// </summary>
        public enum ShowType
        {
            ShowDefault = -1,
            HideInDialog = 0,
            ShowInDialog = 1,
        }

        /// <summary>
        /// Built once for the type and returned whenever Password is false.
        /// </summary>
        private static readonly ObjectMetaInfo s_ObjectMetaInfo = new ObjectMetaInfo(typeof(TransactionChange));
        /// <summary>
        /// Built on the first read of ObjectMetaInfo while Password is set, then reused by every
        /// instance.
        /// </summary>
        private static ObjectMetaInfo s_ObjectMetaInfoWithPassword = null;

        /// <summary>
        /// Ordinary is treated as the default, and ToXElement writes "controltype" only for other
        /// values.
        /// </summary>
        private ControlType m_ControlType = ControlType.Ordinary;
        private FieldFormatWord m_Ffw = new FieldFormatWord();
        private FieldControlWord m_Fcw = new FieldControlWord();

        // --- [PropertyCode(1)] Name
        [PropertyCode(1)]
        [PropertyCategory(nameof(UIStrings.General))]
        [ParenthesizePropertyName]
        public string Name { set; get; } = "";

        // --- [PropertyCode(9)] Hide in dialog
        [PropertyCode(9)]
        [PropertyCategory("Offline Data")]
        public ShowType ShowInDialog { set; get; } = ShowType.ShowDefault;

        // --- [PropertyCode(10)] Value
        [PropertyCode(10)]
        [PropertyCategory(nameof(UIStrings.General))]
        public string Value { set; get; } = "";


        /// <summary>
        /// Leaves Type as Unknown, strings empty and numbers zero.
        /// </summary>
        public TransactionChange() { }

        public TransactionChange(XElement changeElement)
        {
            LoadXElement(changeElement);
        }


        // --- [PropertyCode(2)] Change type [ChangeTypes]
        [PropertyCode(2)]
        [PropertyCategory(nameof(UIStrings.General))]
        public ChangeTypes Type { set; get; }

        // --- [PropertyCode(3)] Field ID
        [PropertyCode(3)]
        [Browsable(false)]
        public int FieldID { set; get; }

        // --- [PropertyCode(4)] Row
        [PropertyCode(4)]
        [Browsable(false)]
        public int Row { set; get; }
        /// <summary>
        /// One-based view of the zero-based Row for the property grid. For example, Row 0 shows as
        /// 1, and entering 5 stores Row 4.
        /// </summary>
        [PropertyCode(104)]
        [DisplayName(nameof(UIStrings.Row))]
        [PropertyCategory(nameof(UIStrings.General))]
        public int RowOneBased
        {
            get => Row + 1;
            set => Row = value - 1;
        }

        // --- [PropertyCode(5)] Column
        [PropertyCode(5)]
        [Browsable(false)]
        public int Column { set; get; }
        /// <summary>
        /// One-based view of Column. For example, Column 9 shows as 10, and entering 1 stores
        /// Column 0.
        /// </summary>
        [PropertyCode(105)]
        [DisplayName(nameof(UIStrings.Column))]
        [PropertyCategory(nameof(UIStrings.General))]
        public int ColumnOneBased
        {
            get => Column + 1;
            set => Column = value - 1;
        }

        // --- [PropertyCode(6)] Length
        [PropertyCode(6)]
        [PropertyCategory(nameof(UIStrings.General))]
        public int Length { set; get; }

        // --- [PropertyCode(7)] Mandatory enter
        [PropertyCode(7)]
        [PropertyCategory("Offline Data")]
        public bool MandatoryEnter { set; get; }

        // --- [PropertyCode(8)] Value must be hidden when user types
        [PropertyCode(8)]
        [PropertyCategory(nameof(UIStrings.General))]
        [RefreshProperties(RefreshProperties.All)]
        public bool Password { set; get; }

        // --- [PropertyCode(11)] Record number
        [PropertyCode(11)]
        [PropertyCategory(nameof(UIStrings.General))]
        [ReadOnly(true)]
        public int RecordNumber { set; get; }

        /// <summary>
        /// Backed by an explicit field so that LoadXElement can pass it as the out argument of
        /// Enum.TryParse.
        /// </summary>
        public ControlType ControlType
        {
            get { return m_ControlType; }
            set { m_ControlType = value; }
        }

        public short DataFormat
        {
            get;
            set;
        }
        public bool UpperCase
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the field by reference, so assigning through it replaces m_Ffw itself, not a
        /// copy.
        /// </summary>
        public ref FieldFormatWord Ffw => ref m_Ffw;

        public ref FieldControlWord Fcw => ref m_Fcw;

        /// <summary>
        /// Shallow copy of every field made by MemberwiseClone; TransactionPath.Clone uses it for
        /// each change.
        /// </summary>
        public TransactionChange Clone()
        {
            return (TransactionChange)MemberwiseClone();
        }

        /// <summary>
        /// An unrecognised element name sets Unknown and returns before any attribute is read, so
        /// every other property keeps its current value. An absent attribute also leaves its
        /// property unchanged. The explicit XAttribute casts throw FormatException when the text is
        /// not a number.
        /// </summary>
        private void LoadXElement(XElement changeElement)
        {
            // --- Determine change type
            switch (changeElement.Name.LocalName)
            {
                case "Literal":
                    Type = ChangeTypes.Literal;
                    break;
                case "Input":
                    Type = ChangeTypes.InputField;
                    break;
                case "Output":
                    Type = ChangeTypes.OutputField;
                    break;
                default:
                    Type = ChangeTypes.Unknown;
                    return;
            }

            // --- Load optional attributes
            if (changeElement.Attribute("row") != null)
                Row = (int)changeElement.Attribute("row");
            if (changeElement.Attribute("col") != null)
                Column = (int)changeElement.Attribute("col");
            if (changeElement.Attribute("len") != null)
                Length = (int)changeElement.Attribute("len");
            if (changeElement.Attribute("id") != null)
                FieldID = (int)changeElement.Attribute("id");
            if (changeElement.Attribute("ffw") != null)
                m_Ffw = new FieldFormatWord((ushort)(uint)changeElement.Attribute("ffw"));
            if (changeElement.Attribute("fcw") != null)
                m_Fcw = new FieldControlWord((ushort)(uint)changeElement.Attribute("fcw"));
            if (changeElement.Attribute("name") != null)
                Name = (string)changeElement.Attribute("name");
            if (changeElement.Attribute("value") != null)
                Value = (string)changeElement.Attribute("value");
            if (changeElement.Attribute("password") != null)
                Password = (int)changeElement.Attribute("password") != 0;
            if (changeElement.Attribute("mandatory") != null)
                MandatoryEnter = (int)changeElement.Attribute("mandatory") != 0;
            if (changeElement.Attribute("show") != null)
                ShowInDialog = (ShowType)(int)changeElement.Attribute("show");
            if (changeElement.Attribute("recnum") != null)
                RecordNumber = (int)changeElement.Attribute("recnum");
            if (changeElement.Attribute("controltype") != null)
                Enum.TryParse<ControlType>(changeElement.Attribute("controltype")?.Value, out m_ControlType);
            if (changeElement.Attribute("dataformat") != null)
                DataFormat = (short)(int)changeElement.Attribute("dataformat");
            if (changeElement.Attribute("uppercase") != null)
                UpperCase = (int)changeElement.Attribute("uppercase") != 0;
        }

        /// <summary>
        /// Unknown and Literal are both written as a "Literal" element, so reloading an Unknown
        /// change yields a Literal. The first eight attributes are always written. The rest are
        /// written only when they differ from their defaults, because a fresh instance loaded from
        /// the element would already hold those defaults.
        /// </summary>
        public XElement ToXElement()
        {
            XElement changeElement;
            switch (Type)
            {
                case ChangeTypes.InputField:
                    changeElement = new XElement("Input");
                    break;
                case ChangeTypes.OutputField:
                    changeElement = new XElement("Output");
                    break;
                default:
                    changeElement = new XElement("Literal");
                    break;
            }

            // --- Always have the optional attributes
            changeElement.SetAttributeValue("row", Row);
            changeElement.SetAttributeValue("col", Column);
            changeElement.SetAttributeValue("len", Length);
            changeElement.SetAttributeValue("id", FieldID);
            // Written as a number so that LoadXElement can read it back through the uint cast.
            changeElement.SetAttributeValue("ffw", m_Ffw.ToUInt16());
            changeElement.SetAttributeValue("fcw", m_Fcw.ToUInt16());
            changeElement.SetAttributeValue("name", Name);
            changeElement.SetAttributeValue("value", Value);

            // --- Only add them when they are meaningful
            if (ShowInDialog != ShowType.ShowDefault)
                changeElement.SetAttributeValue("show", (int)ShowInDialog);
            if (Password)
                changeElement.SetAttributeValue("password", 1);
            if (MandatoryEnter)
                changeElement.SetAttributeValue("mandatory", 1);
            // Only positive record numbers are written, so zero or a negative value reloads as 0.
            if (RecordNumber > 0)
                changeElement.SetAttributeValue("recnum", RecordNumber);
            if (m_ControlType != ControlType.Ordinary)
                changeElement.SetAttributeValue("controltype", m_ControlType);
            if (DataFormat != 0)
                changeElement.SetAttributeValue("dataformat", DataFormat);
            if (UpperCase)
                changeElement.SetAttributeValue("uppercase", 1);

            return changeElement;
        }

        /// <summary>
        /// Delegates to the indexer with a null name, which returns an empty string, so no
        /// object-level error is ever reported.
        /// </summary>
        virtual public string Error => this[null];

        /// <summary>
        /// Returns an empty string for every property name, so no property shows a validation
        /// error.
        /// </summary>
        virtual public string this[string propertyName]
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Password carries RefreshProperties.All, so the property grid re-reads this metadata
        /// after Password is toggled. The masked variant copies the standard property list and
        /// replaces the Value entry with one that also carries PasswordPropertyTextAttribute(true),
        /// which makes the grid show masking characters. If no Value entry is found, the list is
        /// used unchanged.
        /// </summary>
        public ObjectMetaInfo ObjectMetaInfo
        {
            get
            {
                // --- We need to mask the Value property in the PropertyGrid
                //     if it has a password value.
                if (Password)
                {
                    // --- Initialize object meta-info with password value property override.
                    if (s_ObjectMetaInfoWithPassword == null)
                    {
                        // --- Create an object meta-info from standard object meta-info.
                        var objectMetaInfo = new ObjectMetaInfo(typeof(TransactionChange));
                        // --- Convert all property meta-info to a list of PropertyMetaInfo.
                        var list = objectMetaInfo.Properties.Cast<PropertyMetaInfo>().Select(property => property).ToList();
                        // --- Find Value property from the list.
                        PropertyMetaInfo? valuePropertyMetaInfo = objectMetaInfo.Properties["Value"];
                        if (valuePropertyMetaInfo != null)
                        {
                            // --- Find index of value in the list.
                            int index = list.IndexOf(valuePropertyMetaInfo);
                            // --- Convert existing attribute collection to a list.
                            List<Attribute> attributes = valuePropertyMetaInfo.Attributes.Cast<Attribute>().Select(attribute => attribute).ToList();
                            // --- Add password property text visibility attribute.
                            // --- NOTE:  There should be no BrowsableAttribute(false) so it displays in property grid
                            attributes.Add(new PasswordPropertyTextAttribute(true));
                            // --- Replace value of MetaPropertyInfo in the list.
                            list[index] = new PropertyMetaInfo(valuePropertyMetaInfo, attributes.ToArray());
                        }
                        // --- Create new ObjectMetaInfo from existing ObjectMetaInfo but with the overrides.
                        s_ObjectMetaInfoWithPassword = new ObjectMetaInfo(objectMetaInfo.ObjectType, list);
                    }
                    // --- Return object meta-info with the Value property visibility override.
                    return s_ObjectMetaInfoWithPassword;
                }
                // --- Return default object meta-info
                return s_ObjectMetaInfo;
            }
        }

        /// <summary>
        /// Name used to identify this object through IObjectMetaInfoAccessor.
        /// </summary>
        public string ObjectName => Name;
    }
}
