/*
 * Models a combo box on a form that is tied to a HostField on the screen's host screen. Most
 * properties keep their values in the field's property store, read and written through the string
 * indexer and typed getters, with defaults taken from the host field, its format word or the host
 * screen. List entries can have the form "value=description". When values are hidden, the Text
 * setter and validation turn a typed description back into its value before storing it. Every Text
 * change then re-syncs the list index, raises change notifications and updates the bound variable.
 */
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;
using System;
using System.ComponentModel;
using System.Drawing;

namespace ixrinia.ApplicationContext
{


/// <summary>
/// Registers the class as a form element of combo box type, with Text as the default property shown
/// in property grids and the DDS keyword mapping given in the attribute.
/// </summary>
[ObjectClass(ObjectClass.FormElement), ControlType(ControlType.ComboBox, true), DefaultProperty("Text"), DDS("COMBO", 10)]
public class ComboBoxField: ListBasedField, IComboBoxField, IListBasedField, IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IFontFacet, IColorsFacet, IBackColorFacet, ITextFacet, IVariableFacet, IChangeFacet
{
    /// <summary>
    /// Creates a new HostField on the screen's HostScreen, marks it as a combo box, then chains to
    /// the two-argument constructor, so a combo box built this way always owns its own host field.
    /// </summary>
    public ComboBoxField(Screen screen): this(screen, new HostField(screen.HostScreen){Type = FieldType.ComboBox})
    {
    }
    public ComboBoxField(Screen screen, HostField hostField): base(screen, hostField)
    {
    }
    /// <summary>
    /// Sealing the override stops subclasses from replacing how the host field is stored, while get
    /// and set still go straight to the base class.
    /// </summary>
    public sealed override HostField HostField { get => base.HostField; set => base.HostField = value; }
    /// <summary>
    /// The getter reads a short stored under the TextAlignment code, falls back to AlignmentDefault
    /// cast to short, and converts the result back to SimpleAlignment. The setter writes through
    /// the indexer instead, so reads and writes take different paths into the store.
    /// </summary>
    [PropertyCategory("Appearance"), Description("Gets or sets the text alignment."), DefaultValue(SimpleAlignment.Low), PropertyCode(FieldPropertyCodes.TextAlignment), TypeConverter(typeof(SimpleAlignmentTypeConverter)), Advanced] public SimpleAlignment Alignment { get => SimpleAlignmentTypeConverter.Convert(GetShort(FieldPropertyCodes.TextAlignment, (short)AlignmentDefault)); set => this[nameof(Alignment)] = value; }
    /// <summary>
    /// The default is High when the format word says right-aligned or the host field is numeric,
    /// and Low otherwise. For example, a numeric host field that is not right-aligned still
    /// defaults to High.
    /// </summary>
    public SimpleAlignment AlignmentDefault => (FFW.IsRightAligned || HostField.IsNumeric ? SimpleAlignment.High : SimpleAlignment.Low);
    [Browsable(true)] public override string AlignToGridColumn { get => base.AlignToGridColumn; set => base.AlignToGridColumn = value; }
    /// <summary>
    /// The getter asks GetColor with this class's BackColorDefault as fallback, while the setter
    /// goes to the base implementation.
    /// </summary>
    [PropertyCategory("Appearance"), Description("Gets or sets the background color of the control."), DefaultValue(0xffffff), TypeConverter(typeof(LookColorConverter)), PropertyCode(FieldPropertyCodes.BackColor)] public override LookColor BackColor { get => GetColor(FieldPropertyCodes.BackColor, BackColorDefault); set => base.BackColor = value; }
    [PropertyCategory("Font"), Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set."), PropertyCode(FieldPropertyCodes.CCSID), PropertyEditor("CCSIDPropertyEditor"), Advanced] public override int CCSID { get => base.CCSID; set => base.CCSID = value; }
    [PropertyCategory("Data"), Description("Gets or sets the name of a field in a data source to bind to."), DefaultValue(""), DesignOnly(true), PropertyCode(FieldPropertyCodes.DataField)] public override string DataField { get => base.DataField; set => base.DataField = value; }
    /// <summary>
    /// Explicit interface members like this one forward to the public overrides, so callers through
    /// IComboBoxField get the same attributes and logic.
    /// </summary>
    string IComboBoxField.DataField { get => DataField; set => DataField = value; }
    [PropertyCategory("Data"), Description("Gets or sets the name of the data source."), DefaultValue(""), DesignOnly(true), PropertyCode(FieldPropertyCodes.DataSource)] public override string DataSource { get => base.DataSource; set => base.DataSource = value; }
    string IComboBoxField.DataSource { get => DataSource; set => DataSource = value; }
    [DefaultValue(""), Browsable(false)] public override string Description
    {
        get
        {
            // With no list stored as a Collection there is nothing to look up, so the description
            // is just the current text.
            if(List is not Collection lst)
            {
                return Text;
            }
            foreach(var item in lst)
            {
                // Entries are split on '='. For an entry "A=Apple" and Text "A" the result is
                // "Apple". Entries without '=' are skipped, and for "A=B=C" only "B" is returned,
                // because just the second piece is used.
                var li = item.ToString().Split('=');
                if(li.Length == 1)
                {
                    continue;
                }
                if(Text == li[0])
                {
                    return li[1];
                }
            }
            // When no entry's value matches Text, the text itself serves as the description.
            return Text;
        }
    }
    [PropertyCategory("Misc"), Description("Gets or sets the text display format string."), DefaultValue(""), PropertyCode(FieldPropertyCodes.DisplayFormat), Advanced] public string DisplayFormat { get => (string)this["DisplayFormat"]; set => this["DisplayFormat"] = value; }
    [PropertyCategory("Font"), Description("Gets or sets a value which determines if text should be shown in a bold font."), DefaultValue(false), PropertyCode(FieldPropertyCodes.FontBold)] public override bool FontBold { get => base.FontBold; set => base.FontBold = value; }
    [PropertyCategory("Font"), Description("Gets or sets a value which determines if text should be shown with an italic style."), DefaultValue(false), PropertyCode(FieldPropertyCodes.FontItalic)] public override bool FontItalic { get => base.FontItalic; set => base.FontItalic = value; }
    [PropertyCategory("Font"), Description("Gets or sets the name of the font family used to display text."), DefaultValue(""), PropertyCode(FieldPropertyCodes.FontFamilyName), PropertyEditor("FontNamePropertyEditor")] public override string FontName { get => base.FontName; set => base.FontName = value; }
    [PropertyCategory("Font"), Description("Gets or sets the font point size used to display text."), DefaultValue(11), PropertyCode(FieldPropertyCodes.FontSize), PropertyEditor("FontSizePropertyEditor")] public override int FontSize { get => base.FontSize; set => base.FontSize = value; }
    [PropertyCategory("Font"), Description("Gets or sets a value which determines if text should be shown underlined."), DefaultValue(false), PropertyCode(FieldPropertyCodes.FontUnderline)] public override bool FontUnderline { get => base.FontUnderline; set => base.FontUnderline = value; }
    [PropertyCategory("Appearance"), Description("Gets or sets the foreground (text) color of the control."), DefaultValue(0x000000), TypeConverter(typeof(LookColorConverter)), PropertyCode(FieldPropertyCodes.ForeColor)] public override LookColor ForeColor { get => base.ForeColor; set => base.ForeColor = value; }
    /// <summary>
    /// The default format comes from the host field's FieldShiftEdit in its format word.
    /// Assignments are dropped silently unless the screen is in design mode or the field is an
    /// added one.
    /// </summary>
    [PropertyCategory("Misc"), Description("Gets or sets the data type format which determines which characters are allowed for user input."), DefaultValue(0), PropertyCode(FieldPropertyCodes.Format), TypeConverter(typeof(EnumConverter<Format>))] public Format Format { get { var defaults = (short)HostField.FieldFormatWord.FieldShiftEdit; return (Format)GetShort(FieldPropertyCodes.Format, defaults); } set { if(Screen.IsDesignMode || IsAdded) { this[nameof(Format)] = value; } } }
    [PropertyCategory("Misc"), Description("Gets or sets the format text."), DefaultValue(""), PropertyCode(FieldPropertyCodes.FormattedText), Browsable(false)] public string FormattedText { get => (string)this["FormattedText"]; }
    [PropertyCategory("Behaviour"), Description("Gets or sets a value which specifies the start of a group of controls."), DefaultValue(false), PropertyCode(FieldPropertyCodes.GroupStart), Advanced, NewlookObsolete(true)] public bool GroupStart { get => (bool)this["GroupStart"]; set => this["GroupStart"] = value; }
    [Browsable(false)] public bool HasChanged { get; set; }
    [PropertyCategory("Misc"), Description("Gets or sets a type of HTML5 input element."), SupportedProduct(SupportedProduct.Html5), DefaultValue(InputType.Text), TypeConverter(typeof(EnumConverter<InputType>)), PropertyCode(FieldPropertyCodes.InputType), Advanced] public InputType InputType { get => (InputType)this["InputType"]; set => this["InputType"] = value; }
    [PropertyCategory("List"), Description("Gets or sets a value which determines if the drop-down listbox height is adjusted to not show partial items."), DefaultValue(true), PropertyCode(FieldPropertyCodes.IntegralHeight), NewlookObsolete(true)] public bool IntegralHeight { get => (bool)this["IntegralHeight"]; set => this["IntegralHeight"] = value; }
    /// <summary>
    /// True only for host fields of type ProtectedComboEdit and only when the SmartCommandEntry
    /// preference is on.
    /// </summary>
    [Browsable(false)] public bool IsAutoSendEnter => HostField.Type == FieldType.ProtectedComboEdit && Screen.Settings.Preferences.SmartCommandEntry;
    [PropertyCategory("List"), Description("Gets or sets the data associated with each item in the List property."), DefaultValue(""), PropertyCode(FieldPropertyCodes.RuntimeItemData), Advanced, RuntimeOnly] public override object ItemData { get => base.ItemData; set => base.ItemData = value; }
    [PropertyCategory("List"), DefaultValue(""), PropertyCode(FieldPropertyCodes.ItemData), DisplayName("ItemData"), Advanced, DesignOnly(true)] public override string DesignerItemData { get => base.DesignerItemData; set => base.DesignerItemData = value; }
    /// <summary>
    /// Two columns (value and description) are shown only when values are not hidden and the list
    /// has descriptions.
    /// </summary>
    [Browsable(false)] public bool IsTwoColumnMode => !HideValues && HasDescriptions;
    [PropertyCategory("List"), Description("Gets or sets the list of values to be shown within the drop-down list."), DefaultValue(""), PropertyCode(FieldPropertyCodes.RuntimeList), RuntimeOnly] public override object List { get => base.List; set => base.List = value; }
    /// <summary>
    /// The base designer list is turned into a string with ToString, so the designer always sees
    /// and edits the list as text.
    /// </summary>
    [PropertyCategory("List"), DefaultValue(""), PropertyCode(FieldPropertyCodes.List), DisplayName("List"), PropertyEditor("ListPropertyEditor"), DesignOnly(true)] public override string DesignerList { get => base.DesignerList.ToString(); set => base.DesignerList = value; }
    [PropertyCategory("Runtime"), Description("Gets the count of items within the drop-down list."), DefaultValue(null), PropertyCode(FieldPropertyCodes.ListCount), RuntimeOnly] public override int ListCount => base.ListCount;
    [PropertyCategory("Runtime"), Description("Gets or sets the index of the currently selected item."), DefaultValue(-1), PropertyCode(FieldPropertyCodes.ListIndex), RuntimeOnly] public override int ListIndex { get => base.ListIndex; set => base.ListIndex = value; }
    /// <summary>
    /// When no MaxLength is stored, the host field's OutLength is used, so the limit follows the
    /// host field's output length by default.
    /// </summary>
    [PropertyCategory("Behaviour"), Description("Gets or sets the maximum number of characters that can be entered."), DefaultValue(0), PropertyCode(FieldPropertyCodes.MaxLength)] public int MaxLength { get => (int)this["MaxLength", MaxLengthDefault]; set => this["MaxLength"] = value; }
    int MaxLengthDefault => HostField.OutLength;
    int ITextFacet.MaxLength { get => MaxLength; set => MaxLength = value; }
    [PropertyCategory("Runtime"), Description("Gets or sets the index of a new item being added."), DefaultValue(0), PropertyCode(FieldPropertyCodes.NewIndex), RuntimeOnly] public override int NewIndex => base.NewIndex;
    [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the Change event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnChange)] public string OnChange { get => (string)this["OnChange"]; set => this["OnChange"] = value; }
    [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the Click event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnClick), Advanced] public string OnClick { get => (string)this["OnClick"]; set => this["OnClick"] = value; }
    [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnDblClick), Advanced] public string OnDblClick { get => (string)this["OnDblClick"]; set => this["OnDblClick"] = value; }
    [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the DropDown event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnDropDown), SupportedProduct(SupportedProduct.Windows)] public string OnDropDown { get => (string)this["OnDropDown"]; set => this["OnDropDown"] = value; }
    [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnGotFocus), Advanced, SupportedProduct(SupportedProduct.Windows)] public string OnGotFocus { get => (string)this["OnGotFocus"]; set => this["OnGotFocus"] = value; }
    [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.OnLostFocus), Advanced, SupportedProduct(SupportedProduct.Windows)] public string OnLostFocus { get => (string)this["OnLostFocus"]; set => this["OnLostFocus"] = value; }
    [PropertyCategory("Misc"), Description("Gets or sets a short hint (a word or short phrase) intended to aid the user with data entry when the control has no value."), DefaultValue(""), PropertyCode(FieldPropertyCodes.Placeholder), Advanced] public string Placeholder { get => (string)this["Placeholder"]; set => this["Placeholder"] = value; }
    [PropertyCategory("Behaviour"), Description("Gets or sets the read-only status of the control."), DefaultValue(false), PropertyCode(FieldPropertyCodes.ReadOnly)] public override bool ReadOnly { get => base.ReadOnly; set => base.ReadOnly = value; }
    /// <summary>
    /// Reads the stored flag, falling back to the host screen's ShowExComboListValues setting when
    /// none is stored.
    /// </summary>
    [PropertyCategory("List"), Description("Gets or sets a value which determines if the list values are displayed.  This is only applied when the 'Style' property is set to 'ComboDropDownList'."), DefaultValue(true), PropertyCode(FieldPropertyCodes.ShowDropDownListValues)] public bool ShowDropDownListValues { get => (bool)this["ShowDropDownListValues", ShowDropDownListValuesDefault]; set => this["ShowDropDownListValues"] = value; }
    /// <summary>
    /// Values are hidden only in DropDownList style with ShowDropDownListValues off. Every other
    /// style shows values whatever the flag says.
    /// </summary>
    bool HideValues => Style == ComboStyle.DropDownList && !ShowDropDownListValues;
    bool ShowDropDownListValuesDefault => Screen.HostScreen.ShowExComboListValues;
    [PropertyCategory("Behaviour"), Description("Gets or sets a value which determines if the items within the drop-down list are sorted."), DefaultValue(false), PropertyCode(FieldPropertyCodes.Sorted)] public override bool Sorted { get => base.Sorted; set => base.Sorted = value; }
    [PropertyCategory("Appearance"), Description("Gets or sets a value which determines if the combobox is editable."), DefaultValue(ComboStyle.DropDown), PropertyCode(FieldPropertyCodes.Style), TypeConverter(typeof(EnumConverter<ComboStyle>))] public ComboStyle Style { get => (ComboStyle)this["Style", StyleDefault]; set => this["Style"] = value; }
    /// <summary>
    /// The style defaults to DropDownList only when the UseDropDownList property is true, and to
    /// DropDown otherwise.
    /// </summary>
    ComboStyle StyleDefault => UseDropDownList ? ComboStyle.DropDownList : ComboStyle.DropDown;
    /// <summary>
    /// True only when values are hidden and descriptions exist, i.e. the list shows just
    /// descriptions.
    /// </summary>
    [Browsable(false)] public bool ShowOnlyDescriptions => HideValues && HasDescriptions;
    [PropertyCategory("Behaviour"), Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control."), DefaultValue(true), PropertyCode(FieldPropertyCodes.TabStop), Advanced] public override bool TabStop { get => (bool)this["TabStop", TabStopDefault]; set => this["TabStop"] = value; }
    /// <summary>
    /// Nothing happens when the new value equals the current Text. Otherwise, if values are hidden,
    /// a description is mapped to its value first. HasChanged is set, and BaseText is read back so
    /// the later steps use what was stored, not the raw input. In design mode the list is reloaded
    /// and a List change is raised. The index is then set without going back through this setter.
    /// An unnamed field also raises Summary, because its summary depends on the text. Finally the
    /// bound variable is updated.
    /// </summary>
    [PropertyCategory("Misc"), Description("Gets or sets the text content of the control."), DefaultValue(""), PropertyCode(FieldPropertyCodes.Text)] public override string Text { get => BaseText; set { if(Text != value) { var strValue = value; if(HideValues) { strValue = ValueFromDescription(value); } BaseText = strValue; HasChanged = true; strValue = BaseText; if(Screen.IsDesignMode) { LoadInternalList(); OnPropertyChanged("List"); } SetListIndexWithoutChangingText(strValue); if(string.IsNullOrEmpty(Name)) { OnPropertyChanged("Summary"); } UpdateVariableFromValue(Variable, new Value(strValue)); } } }
    string ITextFacet.Text { get => Text; set => Text = value; }
    [PropertyCategory("Misc"), Description("Gets or sets the control's tool-tip text."), DefaultValue(""), PropertyCode(FieldPropertyCodes.ToolTip)] public string ToolTipText { get => (string)this["ToolTipText"]; set => this["ToolTipText"] = value; }
    [PropertyCategory("Misc"), Description("Gets the control's type."), DefaultValue(ControlType.ComboBox), PropertyCode(FieldPropertyCodes.ControlType), TypeConverter(typeof(EnumConverter<ControlType>)), Advanced] public override ControlType Type => ControlType.ComboBox;
    [PropertyCategory("Misc"), Description("Gets or sets a value which causes user input to be converted to uppercase."), DefaultValue(false), PropertyCode(FieldPropertyCodes.Uppercase)] public bool Uppercase { get => (bool)this["Uppercase", UpperCaseDefault]; set => this["Uppercase"] = value; }
    /// <summary>
    /// Uppercase defaults to whatever IsMonoCase reports for this field.
    /// </summary>
    bool UpperCaseDefault => this.IsMonoCase();
    [PropertyCode(FieldPropertyCodes.UseDropDownList), DefaultValue(false), Browsable(false)] public bool UseDropDownList => (bool)this["UseDropDownList"];
    [PropertyCategory("Misc"), Description("Gets or sets the name of the variable that stays synchronized with the contents of the control."), DefaultValue(""), PropertyCode(FieldPropertyCodes.VariableName)] public string Variable { get => base.Variable; set => base.Variable = value; }
    /// <summary>
    /// Reports the current Text as the variable value. For hidden values this is the stored value,
    /// not the description.
    /// </summary>
    public Value? GetVariableValue() => new Value(Text);
    /// <summary>
    /// Goes through the Text setter, so description-to-value mapping, list index sync and
    /// notifications all apply. An unchanged value does nothing because of the setter's equality
    /// check.
    /// </summary>
    public void UpdateVariableValue(Value value) => Text = (string)value;
    [NewlookMethod] public override int AddItem(object value) => base.AddItem(value);
    [NewlookMethod] public override int AddItem(object value, int index) => base.AddItem(value, index);
    [NewlookMethod] public override int RemoveItem(int index) => base.RemoveItem(index);
    [NewlookMethod] public override int Clear() => base.Clear();
    /// <summary>
    /// Applies the same description-to-value mapping as the Text setter before running
    /// ValidateText, so the text is validated in the form it would be stored in. The ref parameter
    /// hands the mapped text back to the caller.
    /// </summary>
    bool ITextFacet.Validate(ref string text, out Exception exception)
    {
        if(HideValues)
        {
            text = ValueFromDescription(text);
        }
        return ValidateText(ref text, out exception);
    }
    /// <summary>
    /// The clone is built with the single-argument constructor, so it gets a fresh HostField of its
    /// own before Copy brings over this field's settings.
    /// </summary>
    public override Field Clone()
    {
        var newControl = new ComboBoxField(Screen);
        newControl.Copy(this);
        return newControl;
    }
    /// <summary>
    /// Fields that are not added report BACKGROUND, and added fields report UNKNOWNPROTECTED.
    /// </summary>
    public override Configuration.DisplayCategory DisplayCategory
    {
        get
        {
            if(!IsAdded)
            {
                return Configuration.DisplayCategory.BACKGROUND;
            }
            return Configuration.DisplayCategory.UNKNOWNPROTECTED;
        }
    }
    /// <summary>
    /// Built on first access and cached in m_ObjectMetaInfo. On generated forms the base meta info
    /// is passed once through DdsUtilities.CustomizeMetaInfo, and later reads return the cached
    /// object.
    /// </summary>
    public override ObjectMetaInfo ObjectMetaInfo
    {
        get
        {
            if(m_ObjectMetaInfo is null)
            {
                m_ObjectMetaInfo = base.ObjectMetaInfo;
                if(Screen.IsGeneratedForm)
                {
                    m_ObjectMetaInfo = OpenAccess.DdsUtilities.CustomizeMetaInfo(m_ObjectMetaInfo);
                }
            }
            return m_ObjectMetaInfo;
        }
    }
    /// <summary>
    /// Sets the modified-data tag on the host field's format word before running the OnChange
    /// script, so the tag is already set while the script runs.
    /// </summary>
    public void Change()
    {
        HostField.FieldFormatWord.IsModifiedDataTag = true;
        this.TriggerEvent("OnChange", OnChange);
    }
    /// <summary>
    /// If OnClick opens as a hyperlink, the OnClick script is not run and the result stays Success.
    /// Either way the result is then bubbled with BubbleClickEvent and returned.
    /// </summary>
    public TriggerResult Click()
    {
        var result = TriggerResult.Success;
        if(!OpenHyperlink(OnClick))
        {
            result = this.TriggerEvent("OnClick", OnClick);
        }
        BubbleClickEvent(result);
        return result;
    }
    /// <summary>
    /// A new combo box is sized 120 by 18 unless something else sets its size.
    /// </summary>
    internal override Size GetDefaultSize() => new Size(120, 18);
    /// <summary>
    /// The explicit IObjectMetaInfoAccessor member returns the base class's ObjectName directly.
    /// </summary>
    string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;
}
}
