/*
 * Exposes a host screen input field as an editable text box control whose designer properties are
 * kept in a property store. Values are read by name through this["..."] or by property code
 * through GetShort, GetText and GetColor, and unset properties fall back to defaults taken from
 * the host field: FFW alignment and monocase flags, numeric type, output length, display attribute
 * and field class. The Text setter writes through to the base, notifies listeners, pushes the
 * value into the bound variable and sets HasChanged. The getter can reflow text by inserting
 * newlines wherever the host field wraps past the screen's last column. Change and Click set
 * host-side state and run the configured OnChange and OnClick macros.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Text;
using System.Xml.Linq;

using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Repository.Interfaces;
using ixrinia.OpenAccess;

namespace ixrinia.ApplicationContext
{
    ///<summary>
    /// TextBoxField acts as an IField that can be utilized to control input/output operations of basic string input fields to a Host Screen.
    ///</summary>
    [ObjectClass(ObjectClass.TextBox)]
    [ControlType(ControlType.TextBox, true)]
    [ControlDesigner("TextBoxControlDesigner")]
    [System.ComponentModel.DefaultProperty("Text")]
    [DDS("TEXTBOX", 10)]
    public class TextBoxField : Field, ITextBoxField
    {
        /// <summary>
        /// Builds a new HostField on the screen's host screen for a control that has no recognized
        /// host field, and passes it to the two-argument constructor.
        /// </summary>
        public TextBoxField(Screen screen)
            : this(screen, new HostField(screen.HostScreen) { Type = FieldType.TextBox })
        {
            // Runs after the chained constructor has already handed the new host field to the
            // base, so the base sees it with only Type set; Class is assigned here, and Type is
            // set again.
            HostField.Class = FieldClass.Regular;
            HostField.Type = FieldType.TextBox;
        }
        /// <summary>
        /// Mask string that PasswordChar falls back to when the underline attribute value it reads
        /// is nonzero.
        /// </summary>
        private string PasswordCharDefault = "●";

        /// <summary>
        /// Used when a HostField already exists; the one-argument constructor and, through it,
        /// Clone also end up here.
        /// </summary>
        public TextBoxField(Screen screen, HostField hostField)
            : base(screen, hostField)
        {
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the text alignment.")]
        [DefaultValue(SimpleAlignment.Left)]
        [PropertyCode(FieldPropertyCodes.Alignment)]
        [TypeConverter(typeof(SimpleAlignmentTypeConverter))]
        [Advanced]
        public SimpleAlignment Alignment
        {
            // The stored short under the Alignment code wins; otherwise AlignmentDefault is cast
            // through int to short and converted back to SimpleAlignment. The setter stores the
            // value by the name "Alignment".
            get { return SimpleAlignmentTypeConverter.Convert(GetShort<FieldPropertyCodes>(FieldPropertyCodes.Alignment, (short)(int)AlignmentDefault)); }
            set { this["Alignment"] = value; }
        }
        public SimpleAlignment AlignmentDefault
        {
            // Right when the FFW marks the field right-aligned or the host field is numeric,
            // otherwise Left; for example, a numeric field without the right-aligned flag still
            // defaults to Right.
            get { return FFW.IsRightAligned || HostField.IsNumeric ? SimpleAlignment.Right : SimpleAlignment.Left; }
        }

        [Browsable(true)]
        public override string AlignToGridColumn
        {
            // Passes straight through to the base; the override exists only to make the property
            // browsable.
            get { return base.AlignToGridColumn; }
            set { base.AlignToGridColumn = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of the control.")]
        [DefaultValue(16777215)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.BackColor)]
        public override LookColor BackColor
        {
            // Reads by property code with BackColorDefault as the fallback, while the setter goes
            // through the base property.
            get { return GetColor(FieldPropertyCodes.BackColor, BackColorDefault); }
            set { base.BackColor = value; }
        }

        public override ixrinia.Fields.BackStyle BackStyle
        {
            // Always Opaque, and any assignment throws NotSupportedException, so generic code that
            // sets properties on fields has to leave this one out for text boxes.
            get { return ixrinia.Fields.BackStyle.Opaque; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// This and the other overrides that only call the base let the class attach its own
        /// category, description, property code and editor attributes.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
        [PropertyCode(FieldPropertyCodes.CCSID)]
        [PropertyEditor("CCSIDPropertyEditor")]
        [Advanced]
        public override int CCSID
        {
            get { return base.CCSID; }
            set { base.CCSID = value; }
        }

        [PropertyCategory("Data")]
        [Description("Gets or sets the name of a field in a data source to bind to.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.DataField)]
        public override string DataField
        {
            get { return base.DataField; }
            set { base.DataField = value; }
        }
        /// <summary>
        /// Explicit interface members forward to the public overrides, so interface callers get the
        /// same behaviour as direct callers.
        /// </summary>
        string ITextBoxField.DataField
        {
            get { return DataField; }
            set { DataField = value; }
        }

        [PropertyCategory("Data")]
        [Description("Gets or sets the name of the data source.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.DataSource)]
        public override string DataSource
        {
            get { return base.DataSource; }
            set { base.DataSource = value; }
        }
        string ITextBoxField.DataSource
        {
            get { return DataSource; }
            set { DataSource = value; }
        }
        [PropertyCategory("Misc")]
        [Description("Gets or sets the text display format string.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.DisplayFormat)]
        [Advanced]
        public string DisplayFormat
        {
            get { return (string)this["DisplayFormat"]; }
            set { this["DisplayFormat"] = value; }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether newlines should be inserted to match host line breaks (Multi-line entry fields only).")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.DisplayHostLineBreak)]
        [Advanced]
        public bool DisplayHostLineBreak
        {
            // The two-argument indexer supplies false when nothing is stored.
            get { return (bool)this["DisplayHostLineBreak", false]; }
            set
            {
                this["DisplayHostLineBreak"] = value;
                // Text is reported as changed because the Text getter inserts line breaks only
                // while this flag is set.
                OnPropertyChanged("Text");
            }
        }

        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown in a bold font.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FontBold)]
        public override bool FontBold
        {
            get { return base.FontBold; }
            set { base.FontBold = value; }
        }
        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown with an italic style.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FontItalic)]
        public override bool FontItalic
        {
            get { return base.FontItalic; }
            set { base.FontItalic = value; }
        }
        [PropertyCategory("Font")]
        [Description("Gets or sets the name of the font family used to display text.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.FontName)]
        [PropertyEditor("FontNamePropertyEditor")]
        public override string FontName
        {
            get { return base.FontName; }
            set { base.FontName = value; }
        }

        [PropertyCategory("Font")]
        [Description("Gets or sets the font point size used to display text.")]
        [DefaultValue(11)]
        [PropertyCode(FieldPropertyCodes.FontSize)]
        [PropertyEditor("FontSizePropertyEditor")]
        public override int FontSize
        {
            get { return base.FontSize; }
            set { base.FontSize = value; }
        }
        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown underlined.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FontUnderline)]
        public override bool FontUnderline
        {
            get { return base.FontUnderline; }
            set { base.FontUnderline = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground (text) color of the control.")]
        [DefaultValue(0)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.ForeColor)]
        public LookColor ForeColor
        {
            // Falls back to ForeColorDefault when no colour is stored.
            get { return (LookColor)this["ForeColor", ForeColorDefault]; }
            set { this["ForeColor"] = value; }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the data type format which determines which characters are allowed for user input.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.Format)]
        [TypeConverter(typeof(EnumConverter<Format>))]
        public Format Format
        {
            get
            {
                // The default comes from the host field format word's shift edit value, so an
                // unset Format follows the host field's own data type.
                short Default = (short)HostField.FieldFormatWord.FieldShiftEdit;
                return ValueConverter.ToEnum<Format>(GetShort(FieldPropertyCodes.Format, Default));
            }
            set
            {
                // Outside design mode, assignments are ignored unless the field IsAdded, so the
                // Format of a field read from the host screen cannot be changed at run time.
                if (Screen.IsDesignMode || this.IsAdded)
                {
                    this["Format"] = value;
                }
            }
        }
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which specfies the start of a group of controls.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.GroupStart)]
        [NewlookObsolete(true)]
        [Advanced]
        public bool GroupStart
        {
            get { return (bool)this["GroupStart"]; }
            set { this["GroupStart"] = value; }
        }

        /// <summary>
        /// Set to true by the Text setter whenever the text really changes; nothing in this class
        /// resets it.
        /// </summary>
        [Browsable(false)]
        public bool HasChanged { get; set; }

        [PropertyCategory("Misc")]
        [Description("Gets or sets a type of HTML5 input element. Multiline and Password textbox are not supported.")]
        [DefaultValue(InputType.Text)]
        [TypeConverter(typeof(EnumConverter<InputType>))]
        [PropertyCode(FieldPropertyCodes.InputType)]
        [SupportedProduct(SupportedProduct.BeyondScreen)]
        [Advanced]
        public InputType InputType
        {
            get { return (InputType)this["InputType"]; }
            set { this["InputType"] = value; }
        }

        public bool IsPassword
        {
            get
            {
                string passwordChar = PasswordChar;
                // A PasswordChar of null, an empty string or one starting with '\0' (the designer
                // default) means no masking.
                return !string.IsNullOrEmpty(passwordChar) && passwordChar[0] != '\0';
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the maximum number of characters that can be entered.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.MaxLength)]
        public int MaxLength
        {
            // Falls back to the host field's output length, so an unset MaxLength matches the host
            // field's width.
            get { return (int)this["MaxLength", MaxLengthDefault]; }
            set { this["MaxLength"] = value; }
        }
        private int MaxLengthDefault
        {
            get { return HostField.OutLength; }
        }
        /// <summary>
        /// Forwards to the public property so ITextFacet callers get the same default.
        /// </summary>
        int ITextFacet.MaxLength
        {
            get { return MaxLength; }
            set { MaxLength = value; }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets value which determines if multiple lines of text can be entered.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.MultiLine)]
        public bool MultiLine
        {
            get { return (bool)this["MultiLine", MultiLineDefault]; }
            set { this["MultiLine"] = value; }
        }
        private bool MultiLineDefault
        {
            // Only DatePickerInput fields default to multi-line.
            get { return HostField.Class == FieldClass.DatePickerInput; }
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Change event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnChange)]
        public string OnChange
        {
            get { return (string)this["OnChange"]; }
            set { this["OnChange"] = value; }
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnClick)]
        public string OnClick
        {
            get { return (string)this["OnClick"]; }
            set { this["OnClick"] = value; }
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnDblClick)]
        public string OnDblClick
        {
            get { return (string)this["OnDblClick"]; }
            set { this["OnDblClick"] = value; }
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnGotFocus)]
        [Advanced]
        [SupportedProduct(SupportedProduct.JavaScreenDropin)]
        public string OnGotFocus
        {
            get { return (string)this["OnGotFocus"]; }
            set { this["OnGotFocus"] = value; }
        }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnLostFocus)]
        [Advanced]
        [SupportedProduct(SupportedProduct.JavaScreenDropin)]
        public string OnLostFocus
        {
            get { return (string)this["OnLostFocus"]; }
            set { this["OnLostFocus"] = value; }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the replacement display character used when entering passwords.")]
        [DefaultValue("\0")]
        [PropertyCode(FieldPropertyCodes.PasswordChar)]
        [Advanced]
        public string PasswordChar
        {
            get
            {
                var defaultValue = string.Empty;
                // The underline attribute defaults to 0 for host fields whose attribute IsDisplay
                // and to 1 otherwise. A non-display field therefore gets the "●" mask unless a
                // stored AttributeUnderline value of 0 turns it off.
                var attributeUnderline = GetShort(FieldPropertyCodes.AttributeUnderline, (short)(HostField.HostAttribute.IsDisplay ? 0 : 1));
                if (attributeUnderline != 0)
                {
                    defaultValue = PasswordCharDefault;
                }
                // A PasswordChar stored explicitly under its property code overrides the default
                // worked out above.
                return GetText(FieldPropertyCodes.PasswordChar, defaultValue);
            }
            set { this["PasswordChar"] = value; }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets a short hint (a word or short phrase) intended to aid the user with data entry when the control has no value.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.Placeholder)]
        [Advanced]
        public string Placeholder
        {
            get { return (string)this["Placeholder"]; }
            set { this["Placeholder"] = value; }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the read-only status of the control.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.ReadOnly)]
        public override bool ReadOnly
        {
            get { return base.ReadOnly; }
            set { base.ReadOnly = value; }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether spell checking is enabled.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.SpellCheck)]
        [SupportedProduct(SupportedProduct.JavaScreenDropin)]
        public bool SpellCheck
        {
            get { return (bool)this["SpellCheck"]; }
            set { this["SpellCheck"] = value; }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.TabStop)]
        [Advanced]
        public override bool TabStop
        {
            // Falls back to TabStopDefault when nothing is stored.
            get { return (bool)this["TabStop", TabStopDefault]; }
            set { this["TabStop"] = value; }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the text content of the control.")]
        [DefaultValue("Text")]
        [PropertyCode(FieldPropertyCodes.Text)]
        [PropertyEditor("MultiLinePropertyEditor")]
        public override string Text
        {
            get
            {
                string text = base.Text;
                // Reflowing happens on every read, so the base keeps the unformatted text.
                if (DisplayHostLineBreak)
                {
                    text = FormatHostLineBreaks(text);
                }
                return text;
            }
            set
            {
                // Compares against both the raw and the reflowed text, so writing back text just
                // read from this getter, newlines included, does not count as a change.
                if (base.Text != value && Text != value)
                {
                    base.Text = value;

                    // Listeners of Summary are notified only when Name is null or empty.
                    if(string.IsNullOrEmpty(Name))
                    {
                        OnPropertyChanged("Summary");
                    }    

                    // Pushes the new text into the variable named by Variable before marking the
                    // field changed.
                    UpdateVariableFromValue(Variable, new Value(value));
                    HasChanged = true;
                }
            }
        }
        string ITextFacet.Text
        {
            get { return Text; }
            set { Text = value; }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the control's tool-tip text.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.ToolTip)]
        public string ToolTipText
        {
            get { return (string)this["ToolTipText"]; }
            set { this["ToolTipText"] = value; }
        }

        [PropertyCategory("Misc")]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.TextBox)]
        [PropertyCode(FieldPropertyCodes.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type
        {
            // Fixed as TextBox with no setter.
            get { return ControlType.TextBox; }
        }

        public bool Fixed
        {
            // True only for fields whose Class is FixedLayoutScreen.
            get { return Class == FieldClass.FixedLayoutScreen; }
        }
        [PropertyCategory("Misc")]
        [Description("Gets or sets a value which causes user input to be converted to uppercase.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.Uppercase)]
        public bool Uppercase
        {
            get { return (bool)this["Uppercase", UppercaseDefault]; }
            set { this["Uppercase"] = value; }
        }
        private bool UppercaseDefault
        {
            // Monocase host fields default to uppercase input.
            get { return FFW.IsMonocase; }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the name of the variable that stays synchronized with the contents of the control.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.Variable)]
        public string Variable
        {
            get { return base.Variable; }
            set { base.Variable = value; }
        }

        bool ITextFacet.Validate(ref string text, out Exception exception)
        {
            // Validation is delegated entirely to the base ValidateText, which may rewrite the
            // text through the ref parameter.
            return ValidateText(ref text, out exception);
        }

        public override Field Clone()
        {
            // The one-argument constructor makes a fresh HostField for the clone, and Copy(this)
            // then fills the clone from this instance.
            var textBoxField = new TextBoxField(Screen);
            textBoxField.Copy(this);
            return textBoxField;
        }

        public override DisplayCategory DisplayCategory
        {
            // Checked in order: the MultiLine code read directly (default true only for
            // DatePickerInput) gives UNKNOWNUNPROTECTED; otherwise an added field gives
            // UNKNOWNUNPROTECTED; otherwise a FixedLayoutScreen or UnProtected class gives
            // FIXEDUNPROTECTED; anything else gives UNKNOWNUNPROTECTED.
            get { return GetBoolean(FieldPropertyCodes.MultiLine, Class == FieldClass.DatePickerInput) ? DisplayCategory.UNKNOWNUNPROTECTED : IsAdded ? DisplayCategory.UNKNOWNUNPROTECTED : Class == FieldClass.FixedLayoutScreen || Class == FieldClass.UnProtected ? DisplayCategory.FIXEDUNPROTECTED : DisplayCategory.UNKNOWNUNPROTECTED; }
        }

        public override ObjectMetaInfo ObjectMetaInfo
        {
            get
            {
                // Computed on first access and cached in m_ObjectMetaInfo, so the generated-form
                // customization is applied at most once and later changes to IsGeneratedForm are
                // not picked up.
                if (m_ObjectMetaInfo == null)
                {
                    m_ObjectMetaInfo = base.ObjectMetaInfo;
                    if (Screen.IsGeneratedForm)
                    {
                        m_ObjectMetaInfo = DdsUtilities.CustomizeMetaInfo(m_ObjectMetaInfo);
                    }
                }
                return m_ObjectMetaInfo;
            }
        }

        public void Change()
        {
            // Sets the modified data tag in the host field format word before the OnChange macro
            // runs, so the macro already sees the field as modified.
            HostField.FieldFormatWord.IsModifiedDataTag = true;
            TriggerEvent("OnChange", OnChange, null);
        }

        public ixrinia.Utilities.TriggerResult Click()
        {
            // If OnClick opens as a hyperlink, no OnClick event is triggered and the result passed
            // on and returned stays Failed.
            var result = TriggerResult.Failed;
            if (!OpenHyperlink(OnClick))
            {
                result = TriggerEvent("OnClick", OnClick, null);
            }
            // Runs whether or not the hyperlink opened, passing on the click result.
            BubbleClickEvent(result);
            return result;
        }

        public Value? GetVariableValue()
        {
            // Wraps the current Text, so with DisplayHostLineBreak set the variable receives the
            // reflowed text with its inserted newlines.
            return new Value(Text);
        }
        public void UpdateVariableValue(Value value)
        {
            // Goes through the Text setter, so an unchanged value does nothing, while a changed
            // one sets HasChanged and updates the variable again.
            Text = (string)value;
        }

        internal override Size GetDefaultSize()
        {
            // Size in pixels used when no size has been set, 120 wide by 18 high.
            return new Size(120, 18);
        }
        private string FormatHostLineBreaks(string text)
        {
            // No reflow is needed when the field ends within its starting row; for example, with
            // 80 columns, OutColumn 70 and OutLength 30, 70 + 30 = 100 > 80, so the text wraps and
            // is reflowed.
            if (HostField.OutColumn + HostField.OutLength <= Screen.PsCols)
            {
                return text;
            }

            StringBuilder formatText = new StringBuilder(text);

            // Counts one screen column per character from the field's start column. lineStart
            // marks the position just after the last non-space character, which is where a break
            // goes.
            int currentScreenCol = HostColumn;
            int lineStart = 0;
            for (int pos = 0; pos < formatText.Length; pos++)
            {
                // At the row end, the trailing spaces from lineStart to pos are removed and
                // Environment.NewLine is inserted in their place. The column resets to 0 and the
                // character now at pos is handled in this same iteration.
                if (currentScreenCol >= Screen.PsCols)
                {
                    // Example with 80 columns, HostColumn 77 and text "ab cd": at pos 3 the column
                    // reaches 80, the space at index 2 is removed, a newline is inserted there and
                    // "cd" continues at column 0, giving "ab", newline, "cd".
                    if (pos > lineStart)
                    {
                        formatText.Remove(lineStart, pos - lineStart);
                    }
                    formatText.Insert(lineStart, Environment.NewLine);
                    pos = lineStart + Environment.NewLine.Length;
                    currentScreenCol = 0;
                    lineStart = pos;
                }

                // Spaces never move lineStart, so runs of trailing spaces before a row end are the
                // part that gets dropped.
                if (formatText[pos] != ' ')
                {
                    lineStart = pos + 1;
                }
                currentScreenCol++;
            }

            return formatText.ToString();
        }

        /// <summary>
        /// Forwards to the class's ObjectName for IObjectMetaInfoAccessor callers.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName
        {
            get { return ObjectName; }
        }
    }
}
