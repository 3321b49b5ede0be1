using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.Field)]
    [ControlType(ControlType.NumericCombo, true)]
    [DefaultProperty("Text")]
    [SupportedProduct(SupportedProduct.Desktop)]
    public class NumericComboField : Field, INumericComboField
    {
        #region Construction

        /// <summary>
        /// Creates a new field object.
        /// </summary>
        /// <param name="screen">Associated screen object.</param>
        public NumericComboField(Screen screen)
            : this(screen, new HostField(screen.HostScreen) { Type = FieldType.NumericCombo })
        {
        }

        /// <summary>
        /// Creates a new field object based on an existing host field.
        /// </summary>
        /// <param name="screen">Associated screen object.</param>
        /// <param name="hostField">Host field from which to create client field.</param>
        public NumericComboField(Screen screen, HostField hostField)
            : base(screen, hostField)
        {
        }

        #endregion

        #region Appearance

        /// <summary>
        /// Gets or sets the text alignment.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the text alignment.")]
        [DefaultValue(SimpleAlignment.Left)]
        [PropertyCode(FieldPropertyCodes.Alignment)]
        [TypeConverter(typeof(SimpleAlignmentTypeConverter))]
        public SimpleAlignment Alignment
        {
            get
            {
                // The stored value is a short property code, with the computed default used when
                // nothing is stored, and it is converted back to the enum here.
                return SimpleAlignmentTypeConverter.Convert(GetShort(FieldPropertyCodes.Alignment, (short)AlignmentDefault));
            }

            set
            {
                this["Alignment"] = value;
            }
        }

        public SimpleAlignment AlignmentDefault
        {
            get
            {
                // Right alignment is the default when the host format word marks the field as
                // right-aligned or the host field is numeric, so for a recognised numeric field
                // the value normally stays right-aligned unless it is set explicitly. Any other
                // field defaults to left alignment.
                if (FFW.IsRightAligned || HostField.IsNumeric)
                    return SimpleAlignment.Right;
                return SimpleAlignment.Left;
            }
        }

        /// <summary>
        /// Gets or sets a link to an associated grid control.
        /// </summary>
        [Browsable(true)]
        public override string AlignToGridColumn
        {
            get
            {
                return base.AlignToGridColumn;
            }

            set
            {
                base.AlignToGridColumn = value;
            }
        }

        /// <summary>
        /// Gets or sets the background color of the control.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of the control.")]
        [DefaultValue(16777215)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.BackColor)]
        public override LookColor BackColor
        {
            get
            {
                // The computed default is passed in, so an unset colour follows BackColorDefault
                // rather than the attribute's DefaultValue, which only governs designer display
                // and serialisation.
                return base.GetColor(FieldPropertyCodes.BackColor, BackColorDefault);
            }
            set
            {
                base.BackColor = value;
            }
        }

        /// <summary>Gets or sets a value which determines how the field will appear with respect to the background of the host screen.</summary>
        public override BackStyle BackStyle
        {
            get
            {
                // This control always draws an opaque background, whatever value is stored.
                return BackStyle.Fixed;
            }

            set
            {
                // Any attempt to change the back style throws, so property copying or script code
                // must not assign it on this field type.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets or sets the background color of the drop-down calculator control.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of the drop-down calculator control.")]
        [DefaultValue(2147483663L)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.CalculatorBackColor)]
        [Advanced]
        [SupportedSkin(Skins.Default)]
        public LookColor CalculatorBackColor
        {
            get
            {
                // The value stored under the property name is returned if present; otherwise the
                // default property supplies it. The same pattern holds for the other two-argument
                // indexer reads in this class.
                return (LookColor)this["CalculatorBackColor", CalculatorBackColorDefault];
            }

            set
            {
                this["CalculatorBackColor"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the foreground color of the drop-down calculator buttons.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground color of the drop-down calculator buttons.")]
        [DefaultValue(2147483649L)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.CalculatorButtonForeColor)]
        [Advanced]
        [NewlookObsolete(true)]
        public LookColor CalculatorButtonForeColor
        {
            get
            {
                return (LookColor)this["CalculatorButtonForeColor", CalculatorButtonForeColorDefault];
            }

            set
            {
                this["CalculatorButtonForeColor"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the foreground color of the highlighted calculator button.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground color of the highlighted calculator button.")]
        [DefaultValue(2147483663L)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.CalculatorHighlightForeColor)]
        [Advanced]
        [NewlookObsolete(true)]
        public LookColor CalculatorHighlightForeColor
        {
            get
            {
                return (LookColor)this["CalculatorHighlightForeColor", CalculatorHighlightForeColorDefault];
            }

            set
            {
                this["CalculatorHighlightForeColor"] = value;
            }
        }

        #endregion

        #region Font

        /// <summary>
        /// Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
        [PropertyCode(FieldPropertyCodes.CCSID)]
        [PropertyEditor("CCSIDPropertyEditor")]
        [Advanced]
        public override int CCSID
        {
            get
            {
                return base.CCSID;
            }

            set
            {
                base.CCSID = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of a field in a data source to bind to.
        /// </summary>
        [PropertyCategory("Data")]
        [Description("Gets or sets the name of a field in a data source to bind to.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.DataField)]
        public override string DataField
        {
            get
            {
                return base.DataField;
            }

            set
            {
                base.DataField = value;
            }
        }

        /// <summary>
        /// These explicit interface members forward to the public overrides so that attribute
        /// metadata and any override logic apply on both access paths.
        /// </summary>
        string INumericComboField.DataField
        {
            get
            {
                return this.DataField;
            }
            set
            {
                this.DataField = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the data source.
        /// </summary>
        [PropertyCategory("Data")]
        [Description("Gets or sets the name of the data source.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.DataSource)]
        public override string DataSource
        {
            get
            {
                return base.DataSource;
            }

            set
            {
                base.DataSource = value;
            }
        }

        string INumericComboField.DataSource
        {
            get
            {
                return DataSource;
            }
            set
            {
                DataSource = value;
            }
        }

        /// <summary>
        /// Gets or sets the decimal display character.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the decimal display character.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.DecimalSymbol)]
        [Advanced]
        public override string DecimalSymbol
        {
            get
            {
                // An empty stored string is still a stored value, so the default is used only when
                // the property was never set.
                return (string)this["DecimalSymbol", DecimalSymbolDefault];
            }

            set
            {
                this["DecimalSymbol"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the thousands seperator display character.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the thousands seperator display character.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.DigitGroupingSymbol)]
        [Advanced]
        public override string DigitGroupingSymbol
        {
            get
            {
                return (string)this["DigitGroupingSymbol", DigitGroupingSymbolDefault];
            }

            set
            {
                this["DigitGroupingSymbol"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value which determines if text should be shown in a bold font.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown in a bold font.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FontBold)]
        public override bool FontBold
        {
            get
            {
                return base.FontBold;
            }

            set
            {
                base.FontBold = value;
            }
        }

        /// <summary>
        /// Gets or sets a value which determines if text should be shown with an italic style.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown with an italic style.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FontItalic)]
        public override bool FontItalic
        {
            get
            {
                return base.FontItalic;
            }

            set
            {
                base.FontItalic = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the font family used to display text.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets the name of the font family used to display text.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.FontName)]
        [PropertyEditor("FontNamePropertyEditor")]
        public override string FontName
        {
            get
            {
                return base.FontName;
            }

            set
            {
                base.FontName = value;
            }
        }

        /// <summary>
        /// Gets or sets the font point size used to display text.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets the font point size used to display text.")]
        [DefaultValue(11)]
        [PropertyCode(FieldPropertyCodes.FontSize)]
        [PropertyEditor("FontSizePropertyEditor")]
        public override int FontSize
        {
            get
            {
                return base.FontSize;
            }

            set
            {
                base.FontSize = value;
            }
        }

        /// <summary>
        /// Gets or sets a value which determines if text should be shown underlined.
        /// </summary>
        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown underlined.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FontUnderline)]
        public override bool FontUnderline
        {
            get
            {
                return base.FontUnderline;
            }

            set
            {
                base.FontUnderline = value;
            }
        }

        /// <summary>
        /// Gets or sets the foreground (text) color of the control.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground (text) color of the control.")]
        [DefaultValue(0)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.ForeColor)]
        public LookColor ForeColor
        {
            get
            {
                return (LookColor)this["ForeColor", ForeColorDefault];
            }

            set
            {
                this["ForeColor"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the data type format which determines which characters are allowed for user input.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the data type format which determines which characters are allowed for user input.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.Format)]
        [TypeConverter(typeof(EnumConverter<Format>))]
        public Format Format
        {
            get
            {
                // There is no fallback default here, so the property store itself must yield a
                // Format value for the cast to succeed.
                return (Format)this["Format"];
            }
            set
            {
                // Format is only stored in design mode or on a field that was added rather than
                // recognised from the host. For a recognised field at run time the assignment is
                // dropped silently, so the value read back comes from the property store and is
                // unaffected by this call.
                if (Screen.IsDesignMode || IsAdded)
                    this["Format"] = value;
            }

        }

        /// <summary>
        /// Gets or sets a value which specfies the start of a group of controls.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which specfies the start of a group of controls.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.GroupStart)]
        [Advanced]
        [NewlookObsolete(true)]
        public bool GroupStart
        {
            get
            {
                return (bool)this["GroupStart"];
            }

            set
            {
                this["GroupStart"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of characters that can be entered.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the maximum number of characters that can be entered.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.MaxLength)]
        public int MaxLength
        {
            get
            {
                // The two-argument read falls back to the host-derived length whenever no explicit
                // value has been stored. DefaultValue(0) here only affects the designer.
                return (int)this["MaxLength", MaxLengthDefault];
            }

            set
            {
                this["MaxLength"] = value;
            }
        }

        /// <summary>
        /// Interface access reaches the same stored value and host-derived default as the public
        /// property.
        /// </summary>
        int ITextFacet.MaxLength
        {
            get
            {
                return MaxLength;
            }

            set
            {
                MaxLength = value;
            }
        }

        /// <summary>
        /// The result depends on the host field, so two fields with no stored MaxLength can report
        /// different lengths.
        /// </summary>
        private int MaxLengthDefault
        {
            get
            {
                // Use out length, because on a numeric field there is a sign character
                // which is added to the out length but not overall length.
                // For non-sign flip drop-down numeric fields, out length is  one less
                // than field length (on DEC it may be the same as out length), but it
                // does not matter since out length is used for this default regardless.

                return HostField.OutLength;
            }
        }

        /// <summary>
        /// Gets or sets the numeric display format string.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the numeric display format string.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.NumericFormat)]
        public override string NumericFormat
        {
            get
            {
                // When nothing is stored, the base class format is used, so an override in the
                // base still takes effect as the fallback.
                return (string)this["NumericFormat", base.NumericFormat];
            }

            set
            {
                this["NumericFormat"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Change event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Change event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnChange)]
        public string OnChange
        {
            get
            {
                return (string)this["OnChange"];
            }

            set
            {
                this["OnChange"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the Click event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnClick)]
        [Advanced]
        public string OnClick
        {
            get
            {
                return (string)this["OnClick"];
            }

            set
            {
                this["OnClick"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the DblClick event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnDblClick)]
        [Advanced]
        public string OnDblClick
        {
            get
            {
                return (string)this["OnDblClick"];
            }

            set
            {
                this["OnDblClick"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the DropDown event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the DropDown event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnDropDown)]
        [SupportedProduct(SupportedProduct.Desktop)]
        public string OnDropDown
        {
            get
            {
                return (string)this["OnDropDown"];
            }

            set
            {
                this["OnDropDown"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the GotFocus event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnGotFocus)]
        [Advanced]
        [SupportedProduct(SupportedProduct.Desktop)]
        public string OnGotFocus
        {
            get
            {
                return (string)this["OnGotFocus"];
            }

            set
            {
                this["OnGotFocus"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the macro or script to be run when the LostFocus event occurs.
        /// </summary>
        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnLostFocus)]
        [Advanced]
        [SupportedProduct(SupportedProduct.Desktop)]
        public string OnLostFocus
        {
            get
            {
                return (string)this["OnLostFocus"];
            }

            set
            {
                this["OnLostFocus"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the read-only status of the control.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the read-only status of the control.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.ReadOnly)]
        public override bool ReadOnly
        {
            get
            {
                return base.ReadOnly;
            }

            set
            {
                base.ReadOnly = value;
            }
        }

        /// <summary>
        /// Gets or sets a value which determines whether the Tab key can be used to set focus to the control.
        /// </summary>
        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.TabStop)]
        [Advanced]
        public override bool TabStop
        {
            get
            {
                // TabStopDefault is used when nothing has been stored. The designer's
                // DefaultValue(true) only matters if that default also evaluates to true.
                return (bool)this["TabStop", TabStopDefault];
            }

            set
            {
                this["TabStop"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the text content of the control.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the text content of the control.")]
        [DefaultValue("Text")]
        [PropertyCode(FieldPropertyCodes.Text)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // Only a real change is applied, so assigning the same text twice raises no
                // property-changed notification and leaves the bound variable untouched.
                if (Text != value)
                {
                    base.Text = value;

                    // An unnamed field is shown in lists by a summary built from its content, so
                    // the summary must be refreshed whenever the text changes; a named field's
                    // summary does not depend on the text.
                    if (String.IsNullOrEmpty(Name))
                        OnPropertyChanged("Summary");

                    // Every real change to the text is pushed into the bound variable here.
                    // UpdateVariableValue assigns Text in turn, and because this branch only runs
                    // when the value differs, a write that comes back from the variable with the
                    // same text stops at the comparison above instead of looping.
                    UpdateVariableFromValue(Variable, new Value(value));
                }
            }
        }

        /// <summary>
        /// Assignments through the interface go through the public setter, so variable syncing and
        /// summary refresh still happen.
        /// </summary>
        string ITextFacet.Text
        {
            get
            {
                return Text;
            }

            set
            {
                Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the control's tool-tip text.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the control's tool-tip text.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.ToolTipText)]
        public string ToolTipText
        {
            get
            {
                return (string)this["ToolTipText"];
            }

            set
            {
                this["ToolTipText"] = value;
            }
        }

        /// <summary>
        /// Gets the control's type.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.NumericCombo)]
        [PropertyCode(FieldPropertyCodes.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type
        {
            get
            {
                return ControlType.NumericCombo;
            }
        }

        /// <summary>
        /// Gets or sets a value which causes user input to be converted to uppercase.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets a value which causes user input to be converted to uppercase.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.Uppercase)]
        public bool Uppercase
        {
            get
            {
                return (bool)this["Uppercase"];
            }

            set
            {
                this["Uppercase"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the variable that stays synchronized with the contents of the control.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets or sets the name of the variable that stays synchronized with the contents of the control.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.Variable)]
        public string Variable
        {
            get
            {
                return base.Variable;
            }

            set
            {
                base.Variable = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Text validation through the interface uses the same rules as the base field; the text
        /// may be rewritten in place.
        /// </summary>
        bool ITextFacet.Validate(ref string text, out Exception exception)
        {
            return ValidateText(ref text, out exception);
        }

        /// <summary>Occurs when the control is clicked with the pointer device or the selection changes.</summary>
        /// <returns>The result of running the field click handler.</returns>
        public TriggerResult Click()
        {
            // If a URL is specified, open it, else run any OnClick macro/script.
            TriggerResult result = TriggerResult.Skipped;
            // OpenHyperlink gets the first chance at the OnClick value; the macro or script runs
            // only when it returns false. If a hyperlink is opened, the result stays Skipped.
            if (!OpenHyperlink(OnClick))
                result = TriggerEvent("OnClick", OnClick, null);

            // The click is bubbled in both cases, carrying either the script's result or Skipped.
            BubbleClickEvent(result);

            return result;
        }

        /// <summary>
        /// Occurs when the content of the control has changed.
        /// </summary>
        public void Change()
        {
            // If no macro, setting modified DT's should not be necessary, however clearing them when
            // they are not needed will cause hosts to be updated with spurious data changes.
            HostField.FieldFormatWord.IsModifiedDataTag = true;
            // The trigger result is discarded, so Change gives callers no feedback about the
            // script.
            TriggerEvent("OnChange", OnChange, null);
        }

        #endregion

        #region Extending

        /// <summary>
        /// Gets the value of the control.
        /// </summary>
        /// <returns>The text of the control as a value.</returns>
        public Value? GetVariableValue()
        {
            // The text is always wrapped as a value and never yields null, even though the return
            // type permits it.
            return new Value(Text);
        }

        /// <summary>
        /// Updates the variable bound to the control.
        /// </summary>
        /// <param name="value">New value of the variable.</param>
        public void UpdateVariableValue(Value value)
        {
            // The value is converted to string and set through Text, which also updates the bound
            // variable when the text differs.
            Text = (string)value;
        }

        #endregion

        #region Velocity

        /// <summary>
        /// Creates a copy of the field.
        /// </summary>
        /// <returns>A copy of the field.</returns>
        public override Field Clone()
        {
            // The one-argument constructor creates a fresh host field of NumericCombo type, so the
            // clone does not share the source's host field; Copy then transfers the stored
            // properties.
            NumericComboField field = new NumericComboField(Screen);
            field.Copy(this);
            return field;
        }

        #endregion

        #region Internals

        public override DisplayCategory DisplayCategory
        {
            // Added fields are listed as normal objects; fields recognised from the host screen
            // are treated as utility objects.
            get
            {
                return IsAdded ? DisplayCategory.BACKGROUND : DisplayCategory.UNKNOWNUNPROTECTED;
            }
        }

        internal override Size GetDefaultSize()
        {
            // This is the size in pixels a newly placed field gets before the user resizes it.
            return new Size(120, 18);
        }

        #endregion

        #region Implementations

        /// <summary>
        /// The base name is exposed unchanged for metadata lookups.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName
        {
            get
            {
                return base.ObjectName;
            }
        }

        #endregion
    }
}
