/*
 * Binds a check box control on a screen to a host field, keeping the check state, the host field's
 * output text, a bound variable and an optional buddy control in step. Most properties read and
 * write a keyed store on the base Field, and some fall back to defaults taken from the host field
 * or from repository options. A check state travels as an integer code: 1 is checked, 0 unchecked
 * and 2 indeterminate. CheckValue derives that code from text, and CheckBoxValueFromControl turns
 * it back into text by asking Scan.ForValue for position 0, 1 or 2 of the semicolon-separated
 * Choices. The Value setter, the IsChecked setter and UpdateVariableValue all end in
 * SetCheckValue, which marks the host field modified, rewrites the stored text and variable, and
 * may submit Enter. Click, Change and the focus methods run the configured event scripts.
 */
namespace ixrinia.ApplicationContext
{
  using ixrinia.Utilities;
  using ixrinia.Fields;
  using ixrinia.Objects;
  using ixrinia.OpenAccess;
  using ixrinia.Repository;
  using ixrinia.Utilities;
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using ixrinia.Communications;

  /// <summary>
  /// The explicit facet implementations below forward to the public members, so setter side effects
  /// such as change notices run whichever interface a caller goes through.
  /// </summary>
  [ControlType(ControlType.CheckBox, true), ControlDesigner("CheckBoxControlDesigner"), System.ComponentModel.DefaultProperty("Caption"), ObjectClass(ObjectClass.Variable), DDS("CHECK", 1)]
  public class CheckBoxField : Field, ICheckBoxField, IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, IFontFacet, IColorsFacet, IBackColorFacet, ICaptionFacet, IVariableFacet, IExtendedBuddyFacet, IBuddyFacet, IMnemonicFacet
  {
    /// <summary>
    /// Creates a new host field of check box type on the screen's host screen, so a field built
    /// this way is not tied to an existing recognized host field; Clone relies on this before
    /// copying state.
    /// </summary>
    public CheckBoxField(Screen screen) : this(screen, new ixrinia.Recognition.HostField(screen.HostScreen) { Type = FieldType.CheckBox })
    {
    }
    
    /// <summary>
    /// Wraps an existing recognized host field; every host read below, such as OutputText,
    /// ChoiceValues and IsProtected, goes through it.
    /// </summary>
    public CheckBoxField(Screen screen, ixrinia.Recognition.HostField hostField) 
      : base(screen, hostField)
    {
    }

    /// <summary>
    /// Overridden only to apply the Browsable attribute; storage and behavior stay in the base
    /// class.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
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
    /// Pass-through overrides like this one exist to attach this control's designer attributes;
    /// reading and writing stay in Field.
    /// </summary>
    [DefaultValue(16777215), PropertyCode(FieldPropertyCodes.BackColor), Description("Gets or sets the background color of the control."), PropertyCategory("Appearance"), TypeConverter(typeof (LookColorConverter))]
    public override LookColor BackColor
    {
      get
      {
        return base.BackColor;
      }
      set
      {
        base.BackColor = value;
      }
    }

    [PropertyCategory("Appearance"), Description("Gets or sets a style which determines if the control's background is transparent or opaque."), PropertyCode(FieldPropertyCodes.BackStyle), TypeConverter(typeof (EnumConverter<BackStyle>)), Advanced]
    public override BackStyle BackStyle
    {
      get
      {
        return base.BackStyle;
      }
      set
      {
        base.BackStyle = value;
      }
    }

    [DefaultValue(false), Description("Determines whether the caption of the control blinks."), PropertyCategory("Behaviour"), PropertyCode(FieldPropertyCodes.Blink), Advanced]
    public bool Blink
    {
      get
      {
        return (bool) base["Blink"];
      }
      set
      {
        base["Blink"] = value;
      }
    }

    [PropertyCategory("Appearance"), TypeConverter(typeof (LookColorConverter)), DefaultValue(0), Description("Gets or sets the control's border color."), PropertyCode(FieldPropertyCodes.BorderColor), Advanced]
    public LookColor BorderColor
    {
      get
      {
        // Passes BorderColorDefault to the indexer overload that takes a default, unlike
        // single-argument reads such as BorderStyle below.
        return (LookColor) base["BorderColor", BorderColorDefault];
      }
      set
      {
        base["BorderColor"] = value;
      }
    }

    [DefaultValue(BorderStyle.None), PropertyCode(FieldPropertyCodes.BorderStyle), Description("Gets or sets the control's border style."), PropertyCategory("Appearance"), TypeConverter(typeof (EnumConverter<BorderStyle>)), Advanced]
    public BorderStyle BorderStyle
    {
      get
      {
        return (BorderStyle) base["BorderStyle"];
      }
      set
      {
        base["BorderStyle"] = value;
      }
    }

    [DefaultValue(0), PropertyCategory("Appearance"), Description("Gets or sets the width (thickness) of the control's border."), PropertyCode(FieldPropertyCodes.BorderWidth), Advanced]
    public int BorderWidth
    {
      get
      {
        return (int) base["BorderWidth"];
      }
      set
      {
        // Stores the magnitude, so -3 is kept as 3; Math.Abs throws OverflowException for
        // int.MinValue.
        base["BorderWidth"] = System.Math.Abs(value);
      }
    }

    [DefaultValue(""), PropertyCode(FieldPropertyCodes.BuddyControl), Description("Gets or sets the control used as the buddy control."), PropertyCategory("Buddy"), PropertyEditor("BuddyControlPropertyEditor")]
    public override string BuddyControl
    {
      get
      {
        return base.BuddyControl;
      }
      set
      {
        base.BuddyControl = value;
      }
    }

    /// <summary>
    /// Forwards to the public override, so the interface and the property grid share one stored
    /// value.
    /// </summary>
    string IBuddyFacet.BuddyControl
    {
      get
      {
        return this.BuddyControl;
      }
      set
      {
        this.BuddyControl = value;
      }
    }

    [DefaultValue(HostKey.None), PropertyCode(FieldPropertyCodes.BuddyKey), TypeConverter(typeof (EnumConverter<HostKey>)), Description("Gets or sets the AID key to be sent from the buddy control."), PropertyCategory("Buddy")]
    public HostKey BuddyKey
    {
      get
      {
        return (HostKey) base["BuddyKey"];
      }
      set
      {
        base["BuddyKey"] = value;
      }
    }

    [DefaultValue(""), PropertyCode(FieldPropertyCodes.BuddyProperty), Description("Gets or sets the property of the buddy control that is to be modified."), PropertyCategory("Buddy")]
    public override string BuddyProperty
    {
      get
      {
        return base.BuddyProperty;
      }
      set
      {
        base.BuddyProperty = value;
      }
    }

    string IBuddyFacet.BuddyProperty
    {
      get
      {
        return this.BuddyProperty;
      }
      set
      {
        this.BuddyProperty = value;
      }
    }

    [DefaultValue(""), PropertyCategory("Buddy"), Description("Gets or sets the value that is to be used to modify the buddy control."), PropertyCode(FieldPropertyCodes.BuddyValue)]
    public string BuddyValue
    {
      get
      {
        return (string) base["BuddyValue"];
      }
      set
      {
        base["BuddyValue"] = value;
      }
    }

    /// <summary>
    /// Reading through this facet does not return the stored text but the BuddyValue entry that
    /// matches the current IsChecked state, while writing stores the raw semicolon list; with
    /// BuddyValue "Y;N" and the box checked, the read yields "Y".
    /// </summary>
    string IExtendedBuddyFacet.BuddyValue
    {
      get
      {
        return this.ConvertToBuddyString(this.IsChecked);
      }
      set
      {
        this.BuddyValue = value;
      }
    }

    [DefaultValue(""), PropertyCategory("Appearance"), Description("Gets or sets the caption (text) of the control."), PropertyCode(FieldPropertyCodes.Caption)]
    public override string Caption
    {
      get
      {
        return (string) base["Caption"];
      }
      set
      {
        base["Caption"] = value;
        // Summary is announced as changed only when Name is null or empty; with a Name set, a
        // caption edit raises no Summary notice.
        if (System.String.IsNullOrEmpty(this.Name))
        {
          this.OnPropertyChanged("Summary");
        }
      }
    }

    string ICaptionFacet.Caption
    {
      get
      {
        return this.Caption;
      }
      set
      {
        this.Caption = value;
      }
    }

    [PropertyCode(FieldPropertyCodes.CCSID), Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set."), PropertyCategory("Font"), PropertyEditor("CCSIDPropertyEditor"), Advanced]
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

    [DefaultValue(""), PropertyCode(FieldPropertyCodes.Choices), Description("Gets or sets the Checked and Unchecked values of the Check box."), PropertyCategory("Choices")]
    public string Choices
    {
      get
      {
        // Passes ChoicesDefault as the default for this entry, so an unset Choices is derived from
        // the host field.
        return (string) base["Choices", ChoicesDefault];
      }
      set
      {
        base["Choices"] = value;
      }
    }

    private string ChoicesDefault
    {
      get
      {
        // Turns each '|' in the host field's choice values into ';', the separator CheckValue
        // splits on, so "Y|N" becomes "Y;N".
        return this.HostField.ChoiceValues.Replace('|', ';');
      }
    }

    public override bool Enabled
    {
      get
      {
        // A protected host field disables the control unless the control is marked as added, in
        // which case the stored Enabled value applies.
        if (this.HostField.IsProtected && !this.IsAdded)
        {
          return false;
        }
        return base.Enabled;
      }
      set
      {
        base.Enabled = value;
      }
    }

    [DefaultValue(false), Description("Gets or sets a value which determines if text should be shown in a bold font."), PropertyCategory("Font"), PropertyCode(FieldPropertyCodes.FontBold)]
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

    [Description("Gets or sets a value which determines if text should be shown with an italic style."), PropertyCategory("Font"), DefaultValue(false), PropertyCode(FieldPropertyCodes.FontItalic)]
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

    [PropertyCategory("Font"), PropertyEditor("FontNamePropertyEditor"), DefaultValue(""), PropertyCode(FieldPropertyCodes.FontName), Description("Gets or sets the name of the font family used to display text.")]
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

    [PropertyEditor("FontSizePropertyEditor"), PropertyCode(FieldPropertyCodes.FontSize), DefaultValue(11), Description("Gets or sets the font point size used to display text."), PropertyCategory("Font")]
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

    [Description("Gets or sets a value which determines if text should be shown underlined."), PropertyCategory("Font"), PropertyCode(FieldPropertyCodes.FontUnderline), DefaultValue(false)]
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

    [TypeConverter(typeof (LookColorConverter)), PropertyCode(FieldPropertyCodes.ForeColor), DefaultValue(128), PropertyCategory("Appearance"), Description("Gets or sets the foreground (text) color of the control.")]
    public LookColor ForeColor
    {
      get
      {
        return (LookColor) base["ForeColor", ForeColorDefault];
      }
      set
      {
        base["ForeColor"] = value;
      }
    }

    [PropertyCategory("Behaviour"), PropertyCode(FieldPropertyCodes.GroupStart), Description("Gets or sets a value which specfies the start of a group of controls."), NewlookObsolete(true), DefaultValue(false), Advanced]
    public bool GroupStart
    {
      get
      {
        return (bool) base["GroupStart"];
      }
      set
      {
        base["GroupStart"] = value;
      }
    }

    [Description("Gets or sets the name of the macro or script to be run when the Change event occurs."), PropertyCategory("Events"), PropertyCode(FieldPropertyCodes.OnChange), DefaultValue("")]
    public string OnChange
    {
      get
      {
        return (string) base["OnChange"];
      }
      set
      {
        base["OnChange"] = value;
      }
    }

    [DefaultValue(""), PropertyCode(FieldPropertyCodes.OnClick), Description("Gets or sets the name of the macro or script to be run when the Click event occurs."), PropertyCategory("Events")]
    public string OnClick
    {
      get
      {
        return (string) base["OnClick"];
      }
      set
      {
        base["OnClick"] = value;
      }
    }

    [PropertyCategory("Events"), PropertyCode(FieldPropertyCodes.OnGotFocus), DefaultValue(""), Advanced, Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs."), SupportedProduct(SupportedProduct.SPProducts)]
    public string OnGotFocus
    {
      get
      {
        return (string) base["OnGotFocus"];
      }
      set
      {
        base["OnGotFocus"] = value;
      }
    }

    [PropertyCode(FieldPropertyCodes.OnLostFocus), DefaultValue(""), Advanced, PropertyCategory("Events"), SupportedProduct(SupportedProduct.SPProducts), Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
    public string OnLostFocus
    {
      get
      {
        return (string) base["OnLostFocus"];
      }
      set
      {
        base["OnLostFocus"] = value;
      }
    }

    [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control."), PropertyCategory("Behaviour"), PropertyCode(FieldPropertyCodes.TabStop), DefaultValue(true), Advanced]
    public override bool TabStop
    {
      get
      {
        return (bool) base["TabStop", TabStopDefault];
      }
      set
      {
        base["TabStop"] = value;
      }
    }

    [PropertyCategory("Behaviour"), Description("Gets or sets a value which specifies if the control will receive focus when the user clicks on it."), PropertyCode(FieldPropertyCodes.TakeFocusOnClick), DefaultValue(true), Advanced]
    public bool TakeFocusOnClick
    {
      get
      {
        return (bool) base["TakeFocusOnClick"];
      }
      set
      {
        base["TakeFocusOnClick"] = value;
      }
    }

    [TypeConverter(typeof (EnumConverter<TextStyle>)), PropertyCode(FieldPropertyCodes.TextStyle), Advanced, DefaultValue(TextStyle.Raised), PropertyCategory("Appearance"), Description("Gets or sets the text style of the control.")]
    public TextStyle TextStyle
    {
      get
      {
        return (TextStyle) base["TextStyle"];
      }
      set
      {
        base["TextStyle"] = value;
      }
    }

    [DefaultValue(""), PropertyCode(FieldPropertyCodes.ToolTipText), Description("Gets or sets the control's tool-tip text."), PropertyCategory("Misc")]
    public string ToolTipText
    {
      get
      {
        return (string) base["ToolTipText"];
      }
      set
      {
        base["ToolTipText"] = value;
      }
    }

    [PropertyCategory("Choices"), Description("Gets or sets a value which allows the Check box to have an indeterminate state."), PropertyCode(FieldPropertyCodes.TriState), DefaultValue(false)]
    public bool TriState
    {
      get
      {
        // Unless set, this follows the repository's UseTriState check field option; the cast
        // throws InvalidCastException if Repository.CheckFields is not a CheckFieldOptions.
        return (bool) base["TriState", TriStateDefault];
      }
      set
      {
        base["TriState"] = value;
      }
    }

    private bool TriStateDefault
    {
      get
      {
        return ((CheckFieldOptions) this.Screen.Repository.CheckFields).UseTriState;
      }
    }

    [Description("Gets the control's type."), PropertyCategory("Misc"), TypeConverter(typeof (EnumConverter<ControlType>)), DefaultValue(ControlType.CheckBox), PropertyCode(FieldPropertyCodes.Type), Advanced]
    public override ControlType Type
    {
      get
      {
        // Always CheckBox, with no setter, matching the class attribute.
        return ControlType.CheckBox;
      }
    }

    [DefaultValue(false), PropertyCategory("Misc"), PropertyCode(FieldPropertyCodes.UseMnemonic), Advanced, Description("Gets or sets a value which signals the controls keystroke mnemonic is embedded within the text.")]
    public bool UseMnemonic
    {
      get
      {
        return (bool) base["UseMnemonic"];
      }
      set
      {
        base["UseMnemonic"] = value;
        // Also raises a Caption change notice, since the Mnemonic facet derives its character from
        // Caption only while this flag is on.
        this.OnPropertyChanged("Caption");
      }
    }

    bool IMnemonicFacet.UseMnemonic
    {
      get
      {
        return this.UseMnemonic;
      }
      set
      {
        this.UseMnemonic = value;
      }
    }

    char IMnemonicFacet.Mnemonic
    {
      get
      {
        // Returns '\0' when mnemonics are off; otherwise base.GetMnemonic is asked for the
        // character in Caption.
        if (!this.UseMnemonic)
        {
          return '\0';
        }
        return base.GetMnemonic(this.Caption);
      }
    }

    [PropertyCode(FieldPropertyCodes.UseSwitchButton), SupportedSkin(Skins.Office2007), Description("Gets or sets whether to use a switch button (toggle) appearance."), DesignOnly(true), PropertyCategory("Appearance"), DefaultValue(false)]
    public bool UseSwitchButton
    {
      get
      {
        // Passes false as the default for this entry.
        return (bool) base["UseSwitchButton", false];
      }
      set
      {
        base["UseSwitchButton"] = value;
      }
    }

    [DefaultValue(""), PropertyCategory("Misc"), Description("Gets or sets the check state of the Check box."), PropertyCode(FieldPropertyCodes.Value)]
    public string Value
    {
      get
      {
        return (string) base["Value", ValueDefault];
      }
      set
      {
        // Text equal to the current Value is ignored, so no modified flag, variable update or
        // Enter submit happens. Numeric text is taken as the state code itself: "1" calls
        // SetCheckValue(1) even when Choices is "Y;N". Other text is mapped by CheckValue, so "N"
        // with Choices "Y;N" gives 0, and text not in the list also gives 0.
        if (this.Value != value)
        {
          int num;
          if (Int32.TryParse(value, out num))
          {
            this.SetCheckValue(num);
            return;
          }
          else
          {
            this.SetCheckValue(this.CheckValue(value));
          }
        }
      }
    }

    private string ValueDefault
    {
      get
      {
        string value = string.Empty;

        // Fields recognized on the host start from their current output text; fields marked as
        // added start from the designer default for Value.
        if (!HostField.IsAdded)
          value = HostField.OutputText;
        else
          value = (string)this.GetDefaultValue(FieldPropertyCodes.Value);
        
        // Round-trips through the state code so the default reads in Choices form: with Choices
        // "Y;N" and host text "Y", CheckValue gives 1 and the result is what Scan.ForValue returns
        // for position 0.
        return this.CheckBoxValueFromControl(this.CheckValue(value));
      }
    }

    [DefaultValue(""), Description("Gets or sets the name of the variable that stays synchronized with the contents of the control."), PropertyCategory("Misc"), PropertyCode(FieldPropertyCodes.Variable)]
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

    public override Field Clone()
    {
      // The copy gets its own new host field from the one-argument constructor, and Copy then
      // brings over this field's state.
      CheckBoxField checkBoxField = new CheckBoxField(this.Screen);
      checkBoxField.Copy(this);
      return checkBoxField;
    }

    public override ixrinia.Configuration.DisplayCategory DisplayCategory
    {
      get
      {
        // Reported as UNKNOWNUNPROTECTED regardless of whether the host field is protected.
        return ixrinia.Configuration.DisplayCategory.UNKNOWNUNPROTECTED;
      }
    }

    protected override bool GetFieldText(out string text)
    {
      // Field text is the host field's output text as it stands, and the lookup always reports
      // success.
      text = this.HostField.OutputText;
      return true;
    }

    public override ObjectMetaInfo ObjectMetaInfo
    {
      get
      {
        // Built on the first read and cached in m_ObjectMetaInfo; the generated-form customization
        // is decided at that point, so a later change to IsGeneratedForm does not alter the cached
        // value.
        if (this.m_ObjectMetaInfo == null)
        {
          m_ObjectMetaInfo = base.ObjectMetaInfo;
          if (this.Screen.IsGeneratedForm)
          {
            m_ObjectMetaInfo = DdsUtilities.CustomizeMetaInfo(m_ObjectMetaInfo);
          }
        }
        return m_ObjectMetaInfo;
      }
    }

    public void Change()
    {
      // The modified data tag is set before the OnChange script runs and regardless of what the
      // script does.
      this.HostField.FieldFormatWord.IsModifiedDataTag = true;
      this.TriggerEvent("OnChange", this.OnChange, null);
    }

    public TriggerResult Click()
    {
      TriggerResult triggerResult = TriggerResult.None;
      // An OnClick that OpenHyperlink handles replaces running the script; triggerResult then
      // stays None, so the buddy value is still pushed.
      if (!OpenHyperlink(OnClick))
        triggerResult = this.TriggerEvent("OnClick", this.OnClick, null);
      // The buddy update is skipped whenever TriggerEvent returns anything other than None.
      if (triggerResult == TriggerResult.None)
        this.SetBuddyValue();
      // The trigger result reaches only BubbleClickEvent; the caller always gets None. With
      // IsAutoEnter, Enter is submitted after the click has bubbled.
      BubbleClickEvent(triggerResult);
      if (this.IsAutoEnter)
        this.Screen.SubmitEvent(HostKey.Enter);
      return TriggerResult.None;
    }

    public void GotFocus()
    {
      // A null or empty script name skips TriggerEvent entirely; LostFocus below follows the same
      // rule.
      if (String.IsNullOrEmpty(OnGotFocus))
        return;
      this.TriggerEvent("OnGotFocus", this.OnGotFocus, null);
    }

    public void LostFocus()
    {
      if (String.IsNullOrEmpty(OnLostFocus))
        return;
      this.TriggerEvent("OnLostFocus", this.OnLostFocus, null);
    }

    public global::ixrinia.Objects.Value? GetVariableValue()
    {
      // Wraps the current Value text, which falls back to ValueDefault, so the variable receives
      // the stored or default text.
      return new global::ixrinia.Objects.Value(this.Value);
    }

    public void UpdateVariableValue(global::ixrinia.Objects.Value value)
    {
      // Assigning through Value sends the variable's text through the setter's mapping and
      // SetCheckValue, which in turn calls UpdateVariableFromValue for the bound variable; text
      // equal to the current Value changes nothing.
      this.Value = (string) value;
    }

    private string ConvertToBuddyString(bool? isChecked)
    {
      // BuddyValue holds up to three ';' entries for checked, unchecked and indeterminate. With
      // "ON;OFF", true gives "ON", false gives "OFF", and null gives " " because the third entry
      // is missing. An empty BuddyValue splits into one empty entry, so checked gives "".
      string[] split = BuddyValue.Split(';');
      string result;
      if (isChecked.GetValueOrDefault())
        result = split[0];
      else if (isChecked.HasValue && !isChecked.Value)
        result = split.Length >= 2 ? split[1] : " ";
      else
        result = split.Length >= 3 ? split[2] : " ";
      return result;
    }

    internal override Size GetDefaultSize()
    {
      // Fixed 80 by 16 default size, independent of caption or font.
      return new Size(80, 16);
    }

    void IBuddyFacet.SetBuddyValue()
    {
      this.SetBuddyValue();
    }

    protected string CheckBoxValueFromControl(int iCheckValue)
    {
      // Without Choices the code itself is the text, so 2 gives "2". With Choices, code 1 asks
      // Scan.ForValue for position 0 and code 0 for position 1, the reverse of their numeric order
      // and matching CheckValue; any other code, such as 3, leaves "0".
      string str = "0";
      if (System.String.IsNullOrEmpty(this.Choices))
      {
        str = iCheckValue.ToString();
      }
      else
      {
        switch (iCheckValue)
        {
          case 0:
            str = Scan.ForValue(this.Choices, 1);
            break;
          case 1:
            str = Scan.ForValue(this.Choices, 0);
            break;
          case 2:
            str = Scan.ForValue(this.Choices, 2);
            break;
        }
      }
      return str;
    }

    protected void SetCheckValue(int iCheckValue)
    {
      // Order matters here: the host text is written first, the Value property text and the bound
      // variable are set from that same text, and the Enter submit for IsAutoEnter comes last so
      // all of them already hold the new state.
      this.HostField.FieldFormatWord.IsModifiedDataTag = true;
      this.HostField.OutputText = this.CheckBoxValueFromControl(iCheckValue);
      this.SetText(FieldPropertyCodes.Value, this.HostField.OutputText);
      this.UpdateVariableFromValue(this.Variable, new Objects.Value(this.HostField.OutputText));
      if (!this.IsAutoEnter)
        return;
      this.Screen.SubmitEvent(HostKey.Enter);
    }

    protected int CheckValue()
    {
      // Added fields read the stored Value text, with "0" as the default; host-recognized fields
      // read the host output text.
      if (this.HostField.IsAdded)
        return this.CheckValue(this.GetText(FieldPropertyCodes.Value, "0"));
      else
        return this.CheckValue(this.HostField.OutputText);
    }

    protected int CheckValue(string value)
    {
      int num = 0;
      // With the ExtraBlank shift edit, surrounding blanks are trimmed before matching, so " Y "
      // matches "Y".
      if (this.HostField.FieldFormatWord.FieldShiftEdit == ixrinia.Communications.FieldShiftEditCodes.ExtraBlank)
      {
        value = value.Trim();
      }
      if (!String.IsNullOrEmpty(this.Choices))
      {
        // Matching is exact and case-sensitive, and it splits only on ';'. With Choices "Y;N;?",
        // "Y" gives 1, "N" gives 0, "?" gives 0, or 2 when TriState is on, and text not in the
        // list gives 0.
        int index = System.Array.IndexOf<string>(this.Choices.Split(';'), value);
        if (index >= 0)
        {
          num = index == 0 ? 1 : 0;
          if (index == 2 && this.TriState)
            num = 2;
        }
      }
      else
      {
        uint parsed;
        // Without Choices the text must parse as unsigned: "1" gives 1, "-1" and "abc" give 0, and
        // larger numbers such as "7" pass through unchanged.
        num = UInt32.TryParse(value, out parsed) ? (int) parsed : 0;
      }
      return num;
    }

    public bool? IsChecked
    {
      get
      {
        int num;
        // Without Choices the Value is read as a number: 1 is checked, 2 indeterminate, and any
        // other number or non-numeric text unchecked.
        if (System.String.IsNullOrEmpty(this.Choices))
        {
          if (Int32.TryParse(this.Value, out num))
          {
            switch (num)
            {
              case 1:
                return new bool?(true);
              case 2:
                return new bool?();
              default:
                return new bool?(false);
            }
          }
          else
          {
            return new bool?(false);
          }
        }
        else if (System.String.IsNullOrEmpty(this.Value))
        {
          // An empty Value with Choices present is indeterminate under TriState and unchecked
          // otherwise.
          if (!this.TriState)
          {
            return new bool?(false);
          }
          return new bool?();
        }
        else
        {
          // The choices are split on '|' as well as ';', so either separator works here. The first
          // entry means checked, and the third means indeterminate while TriState is on.
          string input = this.Choices.Replace('|', ';');
          string[] values = input.Split(';');
          string value = input;
          if (values.Length >= 1)
          {
            value = values[0];
          }
          // Unlike CheckValue, these comparisons ignore case. With Choices "Y;N;?" and TriState
          // on, Value "?" gives null, "y" gives true, and "N" or any text not in the list gives
          // false.
          if (this.TriState && values.Length >= 3 && System.String.Compare(value, this.Value, System.StringComparison.OrdinalIgnoreCase) != 0 && System.String.Compare(values[2], this.Value, System.StringComparison.OrdinalIgnoreCase) == 0)
          {
            return new bool?();
          }
          return new bool?(System.String.Compare(value, this.Value, System.StringComparison.OrdinalIgnoreCase) == 0);
        }
      }
      set
      {
        // true writes code 1, false writes 0 and null writes 2, all through SetCheckValue; null
        // writes code 2 even when TriState is off.
        if (value.HasValue)
        {
          this.SetCheckValue(value.Value ? 1 : 0);
        }
        else
        {
          this.SetCheckValue(2);
        }
      }
    }

    string IObjectMetaInfoAccessor.ObjectName
    {
      get
      {
        // Forwards to the inherited ObjectName.
        return this.ObjectName;
      }
    }
  }

}
