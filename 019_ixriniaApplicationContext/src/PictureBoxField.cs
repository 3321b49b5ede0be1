/*
 * Defines the picture-box control field. Most of its settings are properties whose getter and
 * setter read and write a slot named after the property through the inherited string indexer.
 * Attributes on each property give its category, description, numeric property code, default and
 * editor. BackColor, BackStyle, BuddyControl, BuddyProperty, Picture and AlignToGridColumn only
 * forward to the base field, so this class can attach its own attributes to them. Explicit
 * interface members send IBuddyFacet, IPictureBoxField and IObjectMetaInfoAccessor callers back to
 * these same members. Click combines OnClick, Hyperlink and the buddy settings, and DroppedFiles
 * is the one value held in a private field.
 */
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using System;
using System.ComponentModel;
using System.Drawing;
using ixrinia.Communications;

namespace ixrinia.ApplicationContext
{
  /// <summary>
  /// The ControlType attribute names PictureBox, which agrees with the host field type set by the
  /// one-argument constructor and with the constant returned by the Type property, so these three
  /// should be kept in step if the control kind ever changes.
  /// </summary>
  [ObjectClass(ObjectClass.ControlField)]
  [ControlType(ControlType.PictureBox, true)]
  [ControlDesigner("PictureBoxControlDesigner")]
  public class PictureBoxField :
    Field,
    IPictureBoxField,
    IObjectAccessor,
    IObjectMetaInfoAccessor,
    IBuddyFacet
  {
    //===============================================================================================
    public PictureBoxField(Screen screen) :
    this(screen, new Recognition.HostField(screen.HostScreen) { Type = FieldType.PictureBox })
    {
    }

    //===============================================================================================
    public PictureBoxField(Screen screen, Recognition.HostField hostField) :
    base(screen, hostField)
    {
    }

    /// <summary>
    /// Both accessors forward to the base, so this override exists only to attach Browsable(true)
    /// and make the inherited setting visible in the property grid for this control.
    /// </summary>
    [Browsable(true)]
    public override string AlignToGridColumn
    {
      get => base.AlignToGridColumn;
      set => base.AlignToGridColumn = value;
    }

    #region Behaviour

    [PropertyCategory("Behaviour")]
    [Description("Gets or sets a value which allows drag/drop support.")]
    [PropertyCode((FieldPropertyCodes)338)]
    [DefaultValue(false)]
    [Advanced()]
    public bool AllowDrop
    {
      // Unboxing cast: if the indexer returns null or a non-bool object for this key, the cast
      // throws rather than yielding false.
      get => (bool)this[nameof(AllowDrop)];
      set => this[nameof(AllowDrop)] = (object)value;
    }

    //---------------------------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the background color of the control.")]
    [PropertyCode((FieldPropertyCodes)106)]
    [DefaultValue(16777215)]
    [TypeConverter(typeof(LookColorConverter))]
    public override LookColor BackColor { get => base.BackColor; set => base.BackColor = value; }

    //---------------------------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets a style which determines if the control's background is transparent or opaque.")]
    [PropertyCode((FieldPropertyCodes)256)]
    [TypeConverter(typeof(EnumConverter<BackStyle>))]
    [Advanced()]
    public override BackStyle BackStyle { get => base.BackStyle; set => base.BackStyle = value; }
    #endregion

    #region Appearance
    //=================================================================================

    [PropertyCategory("Appearance")]
    [Description("Gets or sets the control's border color.")]
    [PropertyCode((FieldPropertyCodes)258)]
    [DefaultValue(0)]
    [TypeConverter(typeof(LookColorConverter))]
    [Advanced()]
    public LookColor BorderColor
    {
      // Unlike the plain lookups, this getter passes BorderColorDefault as the indexer's second
      // argument; HoverColor, MaskColor and TabStop do the same with their own defaults.
      get => (LookColor)this[nameof(BorderColor), (object)BorderColorDefault];
      set => this[nameof(BorderColor)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the control's border style.")]
    [PropertyCode((FieldPropertyCodes)201)]
    [DefaultValue(BorderStyle.None)]
    [TypeConverter(typeof(EnumConverter<BorderStyle>))]
    [Advanced()]
    public BorderStyle BorderStyle { get => (BorderStyle)this[nameof(BorderStyle)]; set => this[nameof(BorderStyle)] = (object)value; }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the width (thickness) of the control's border.")]
    [PropertyCode((FieldPropertyCodes)257)]
    [DefaultValue(0)]
    [Advanced()]
    public int BorderWidth
    {
      // The stored object is unboxed to int, so it must have been written as an int, which the
      // setter below guarantees.
      get => (int)this[nameof(BorderWidth)];
      // The width is stored as its absolute value, so setting -3 reads back as 3; Math.Abs throws
      // OverflowException for int.MinValue, which has no positive int counterpart.
      set => this[nameof(BorderWidth)] = (object)Math.Abs(value);
    }

    //=================================================================================
    #endregion

    #region Buddy

    //=================================================================================

    [PropertyCategory("Buddy")]
    [Description("Gets or sets the control used as the buddy control.")]
    [PropertyCode((FieldPropertyCodes)121)]
    [PropertyEditor("BuddyControlPropertyEditor")]
    [DefaultValue("")]
    public override string BuddyControl { get => base.BuddyControl; set => base.BuddyControl = value; }

    /// <summary>
    /// Explicit IBuddyFacet member that goes through the public override, so interface callers and
    /// designer callers reach the same base storage.
    /// </summary>
    string IBuddyFacet.BuddyControl { get => this.BuddyControl; set => this.BuddyControl = value; }

    //------------------------------------------------------------------------
    [PropertyCategory("Buddy")]
    [Description("Gets or sets the AID key to be sent from the buddy control.")]
    [PropertyCode((FieldPropertyCodes)122)]
    [TypeConverter(typeof(EnumConverter<HostKey>))]
    [DefaultValue(HostKey.None)]
    public HostKey BuddyKey
    {
      // The key is the property name, so renaming the property changes the stored slot name as
      // well.
      get => (HostKey)this[nameof(BuddyKey)];
      set => this[nameof(BuddyKey)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Buddy")]
    [Description("Gets or sets the property of the buddy control that is to be modified.")]
    [PropertyCode((FieldPropertyCodes)123)]
    [DefaultValue("")]
    public override string BuddyProperty { get => base.BuddyProperty; set => base.BuddyProperty = value; }

    /// <summary>
    /// Same forwarding as the IBuddyFacet.BuddyControl member above, for the property name to be
    /// changed on the buddy control.
    /// </summary>
    string IBuddyFacet.BuddyProperty { get => this.BuddyProperty; set => this.BuddyProperty = value; }

    //------------------------------------------------------------------------
    [PropertyCategory("Buddy")]
    [Description("Gets or sets the value that is to be used to modify the buddy control.")]
    [PropertyCode((FieldPropertyCodes)124)]
    [DefaultValue("")]
    public string BuddyValue
    {
      // Stored and returned as given, with no trimming, unlike the picture-file properties.
      get => (string)this[nameof(BuddyValue)];
      set => this[nameof(BuddyValue)] = (object)value;
    }

    //=================================================================================
    #endregion

    #region Appearance
    //=================================================================================

    [PropertyCategory("Appearance")]
    [DefaultValue("")]
    [PropertyCode((FieldPropertyCodes)265)]
    [PropertyEditor("ImageFilePropertyEditor")]
    [Description("Gets or sets the image file name to be shown when the control is disabled.")]
    [Advanced()]
    public string DisabledPicture
    {
      // The getter passes the stored text through TrimQuotesFromUrls while the setter stores the
      // raw value, so what is read back can differ from what was written.
      get => ((string)this[nameof(DisabledPicture)]).TrimQuotesFromUrls();
      set => this[nameof(DisabledPicture)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [DefaultValue("")]
    [PropertyCode((FieldPropertyCodes)264)]
    [PropertyEditor("ImageFilePropertyEditor")]
    [Description("Gets or sets the image file name to be shown when the button is pressed.")]
    [Advanced()]
    public string DownPicture
    {
      // Same read-side transformation as DisabledPicture; the setter keeps the raw string.
      get => ((string)this[nameof(DownPicture)]).TrimQuotesFromUrls();
      set => this[nameof(DownPicture)] = (object)value;
    }

    /// <summary>
    /// ReadOnly(true) hides editing in the property grid, and RuntimeOnly marks it as a runtime
    /// value, yet code can still assign through the setter below.
    /// </summary>
    [PropertyCode((FieldPropertyCodes)339)]
    [RuntimeOnly()]
    [ReadOnly(true)]
    public Collection DroppedFiles
    {
      // Created on first read, so the getter does not return null even if nothing was ever
      // assigned; after null is assigned, the next read creates a new empty collection.
      get => this.m_DroppedFiles ?? (this.m_DroppedFiles = new Collection());
      // Unlike the indexer-backed properties, this goes through SetProperty with a reference to
      // the backing field, the property name and an empty array of extra names.
      set => this.SetProperty(ref this.m_DroppedFiles, value, nameof(DroppedFiles), new string[0]);
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Behaviour")]
    [Description("Gets or sets a value which specfies the start of a group of controls.")]
    [PropertyCode((FieldPropertyCodes)206)]
    [DefaultValue(false)]
    [Advanced()]
    [NewlookObsolete(true)]
    public bool GroupStart
    {
      // Marked NewlookObsolete, but still read and written through the same indexer slot as the
      // other settings.
      get => (bool)this[nameof(GroupStart)];
      set => this[nameof(GroupStart)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the foreground (text) color of the control when the mouse is over the control.")]
    [PropertyCode((FieldPropertyCodes)253)]
    [DefaultValue(16711680)]
    [TypeConverter(typeof(LookColorConverter))]
    [Advanced()]
    public LookColor HoverColor
    {
      // Only meaningful together with UseHoverColor further down; this getter just returns the
      // stored color or the value resolved with HoverColorDefault.
      get => (LookColor)this[nameof(HoverColor), (object)HoverColorDefault];
      set => this[nameof(HoverColor)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the image file name to be shown when the button is pressed.")]
    [PropertyCode((FieldPropertyCodes)263)]
    [PropertyEditor("ImageFilePropertyEditor")]
    [DefaultValue("")]
    [Advanced()]
    public string HoverPicture
    {
      // Same read-side TrimQuotesFromUrls treatment as the other picture-file properties.
      get => ((string)this[nameof(HoverPicture)]).TrimQuotesFromUrls();
      set => this[nameof(HoverPicture)] = (object)value;
    }

    #endregion

    #region Misc

    //=================================================================================
    [PropertyCategory("Misc")]
    [Description("Gets or sets the hyperlink URL.")]
    [PropertyCode((FieldPropertyCodes)337)]
    [DefaultValue("")]
    public string Hyperlink
    {
      // Read by Click, which passes it to OpenHyperlink only after OpenHyperlink has returned
      // false for OnClick.
      get => (string)this[nameof(Hyperlink)];
      set => this[nameof(Hyperlink)] = (object)value;
    }

    #endregion

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the color within a bitmap that should be treated as transparent.")]
    [PropertyCode((FieldPropertyCodes)203)]
    [DefaultValue(0)]
    [TypeConverter(typeof(LookColorConverter))]
    [Advanced()]
    [NewlookObsolete(true)]
    public LookColor MaskColor
    {
      // Resolved with MaskColorDefault as the indexer's second argument; UseMaskColor further down
      // is the paired flag.
      get => (LookColor)this[nameof(MaskColor), (object)MaskColorDefault];
      set => this[nameof(MaskColor)] = (object)value;
    }

    #region Events
    //=================================================================================

    [PropertyCategory("Events")]
    [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
    [PropertyCode((FieldPropertyCodes)150)]
    [DefaultValue("")]
    public string OnClick
    {
      // Click uses this value twice: first as an argument to OpenHyperlink and, if that returns
      // false, as the script passed to TriggerEvent.
      get => (string)this[nameof(OnClick)];
      set => this[nameof(OnClick)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Events")]
    [Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
    [PropertyCode((FieldPropertyCodes)152)]
    [DefaultValue("")]
    public string OnDblClick
    {
      get => (string)this[nameof(OnDblClick)];
      set => this[nameof(OnDblClick)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Events")]
    [Description("Gets or sets the name of the macro or script to be run when the Drop event occurs.")]
    [PropertyCode((FieldPropertyCodes)169)]
    [DefaultValue("")]
    [Advanced()]
    public string OnDrop
    {
      // The other event-script properties below follow this same pattern: a plain string slot
      // keyed by the property name.
      get => (string)this[nameof(OnDrop)];
      set => this[nameof(OnDrop)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Events")]
    [Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
    [PropertyCode((FieldPropertyCodes)155)]
    [DefaultValue("")]
    [Advanced(), SupportedProduct(SupportedProduct.Plugin)]
    public string OnGotFocus
    {
      // SupportedProduct(Plugin) limits where the designer offers this event; storage is the same
      // as for the other events.
      get => (string)this[nameof(OnGotFocus)];
      set => this[nameof(OnGotFocus)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Events")]
    [Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
    [PropertyCode((FieldPropertyCodes)156)]
    [DefaultValue("")]
    [Advanced(), SupportedProduct(SupportedProduct.Plugin)]
    public string OnLostFocus
    {
      get => (string)this[nameof(OnLostFocus)];
      set => this[nameof(OnLostFocus)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Events")]
    [Description("Gets or sets the name of the macro or script to be run when the MouseEnter event occurs.")]
    [PropertyCode((FieldPropertyCodes)162)]
    [DefaultValue("")]
    [Advanced(), SupportedProduct(SupportedProduct.Plugin)]
    public string OnMouseEnter
    {
      get => (string)this[nameof(OnMouseEnter)];
      set => this[nameof(OnMouseEnter)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Events")]
    [Description("Gets or sets the name of the macro or script to be run when the MouseExit event occurs.")]
    [PropertyCode((FieldPropertyCodes)163)]
    [DefaultValue("")]
    [Advanced(), SupportedProduct(SupportedProduct.Plugin)]
    public string OnMouseExit
    {
      get => (string)this[nameof(OnMouseExit)];
      set => this[nameof(OnMouseExit)] = (object)value;
    }

    #endregion

    #region Appearance
    //=================================================================================

    [PropertyCategory("Appearance")]
    [Description("Gets or sets the image file name.")]
    [PropertyCode((FieldPropertyCodes)266)]
    [PropertyEditor("ImageFilePropertyEditor")]
    [DefaultValue("")]
    public override string Picture { get => base.Picture; set => base.Picture = value; }

    string IPictureBoxField.Picture { get => this.Picture; set => this.Picture = value; }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the image alignment.")]
    [PropertyCode((FieldPropertyCodes)215)]
    [TypeConverter(typeof(EnumConverter<PictureAlignment>))]
    [DefaultValue(PictureAlignment.TopLeft)]
    public PictureAlignment PictureAlignment
    {
      // nameof(this.PictureAlignment) still yields the plain name, so the key matches the pattern
      // of the other properties.
      get => (PictureAlignment)this[nameof(this.PictureAlignment)];
      set => this[nameof(this.PictureAlignment)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the image color mapping.")]
    [PropertyCode((FieldPropertyCodes)271)]
    [TypeConverter(typeof(EnumConverter<PictureColor>))]
    [DefaultValue(PictureColor.Default)]
    [Advanced()]
    [NewlookObsolete(true)]
    public PictureColor PictureColor
    {
      get => (PictureColor)this[nameof(this.PictureColor)];
      set => this[nameof(this.PictureColor)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCode((FieldPropertyCodes)344)]
    [DefaultValue("")]
    [RuntimeOnly()]
    public object PictureData
    {
      // The key is written as a literal rather than nameof, and the value is stored as an untyped
      // object with no cast on either side.
      get => this["PictureData"];
      set => this["PictureData"] = value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the image opacity (percent).")]
    [PropertyCode((FieldPropertyCodes)273)]
    [DefaultValue(100)]
    [Advanced()]
    public int PictureOpacity
    {
      // No range check here, so values outside 0 to 100 are stored as given, unlike BorderWidth,
      // whose setter normalises its input.
      get => (int)this[nameof(this.PictureOpacity)];
      set => this[nameof(this.PictureOpacity)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the image quality.")]
    [PropertyCode((FieldPropertyCodes)272)]
    [TypeConverter(typeof(EnumConverter<PictureQuality>))]
    [DefaultValue(PictureQuality.Default)]
    [Advanced()]
    [NewlookObsolete(true)]
    public PictureQuality PictureQuality
    {
      // Marked NewlookObsolete like PictureColor and PictureTile, but still stored in its own
      // slot.
      get => (PictureQuality)this[nameof(this.PictureQuality)];
      set => this[nameof(this.PictureQuality)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the way in which a picture is sized.")]
    [PropertyCode((FieldPropertyCodes)216)]
    [TypeConverter(typeof(EnumConverter<PictureSize>))]
    [DefaultValue(PictureSize.Normal)]
    [Advanced()]
    public PictureSize PictureSize
    {
      // The cast assumes a PictureSize was stored under this key.
      get => (PictureSize)this[nameof(this.PictureSize)];
      set => this[nameof(this.PictureSize)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets the way in which a picture is tiled.")]
    [PropertyCode((FieldPropertyCodes)262)]
    [TypeConverter(typeof(EnumConverter<PictureTile>))]
    [DefaultValue(PictureTile.None)]
    [Advanced()]
    [NewlookObsolete(true)]
    public PictureTile PictureTile
    {
      get => (PictureTile)this[nameof(this.PictureTile)];
      set => this[nameof(this.PictureTile)] = (object)value;
    }

    //=================================================================================
    #endregion

    //------------------------------------------------------------------------
    [PropertyCategory("Behaviour")]
    [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
    [PropertyCode((FieldPropertyCodes)207)]
    [DefaultValue(false)]
    [Advanced()]
    public override bool TabStop
    {
      // Although this overrides a base property, it keeps its value in this field's own indexer
      // slot, resolved with TabStopDefault, instead of forwarding to the base as BackColor does.
      get => (bool)this[nameof(TabStop), (object)TabStopDefault];
      set => this[nameof(TabStop)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Behaviour")]
    [Description("Gets or sets a value which specifies if the control will receive focus when the user clicks on it.")]
    [PropertyCode((FieldPropertyCodes)202)]
    [DefaultValue(false)]
    [Advanced()]
    public bool TakeFocusOnClick
    {
      // A plain stored flag; nothing in this class reads it.
      get => (bool)this[nameof(TakeFocusOnClick)];
      set => this[nameof(TakeFocusOnClick)] = (object)value;
    }

    #region Misc
    //=================================================================================

    [PropertyCategory("Misc")]
    [Description("Gets or sets the control's tool-tip text.")]
    [PropertyCode((FieldPropertyCodes)267)]
    [DefaultValue("")]
    public string ToolTipText
    {
      // Stored and returned unchanged.
      get => (string)this[nameof(ToolTipText)];
      set => this[nameof(ToolTipText)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Misc")]
    [Description("Gets the control's type.")]
    [PropertyCode((FieldPropertyCodes)118)]
    [DefaultValue(ControlType.PictureBox)]
    [Advanced()]
    [TypeConverter(typeof(EnumConverter<ControlType>))]
    public override ControlType Type => ControlType.PictureBox;

    //=================================================================================
    #endregion

    #region Appearance
    //=================================================================================

    /// <summary>Gets or sets whether the HoverColor property is used to colorize foreground.</summary>
    [PropertyCategory("Appearance")]
    [Description("Gets or sets a value which determines whether the HoverColor property should be used.")]
    [PropertyCode((FieldPropertyCodes)254)]
    [DefaultValue(false)]
    [Advanced()]
    public bool UseHoverColor
    {
      // The paired flag for HoverColor; both are stored separately.
      get => (bool)this[nameof(UseHoverColor)];
      set => this[nameof(UseHoverColor)] = (object)value;
    }

    //------------------------------------------------------------------------
    [PropertyCategory("Appearance")]
    [Description("Gets or sets a value which determines whether the MaskColor property should be used.")]
    [PropertyCode((FieldPropertyCodes)230)]
    [DefaultValue(true)]
    [Advanced()]
    [NewlookObsolete(true)]
    public bool UseMaskColor
    {
      // The paired flag for MaskColor.
      get => (bool)this[nameof(this.UseMaskColor)];
      set => this[nameof(this.UseMaskColor)] = (object)value;
    }

    //===============================================================================================

    private Collection m_DroppedFiles;

    #endregion

    /// <summary>
    /// Builds the copy through the one-argument constructor, so it gets a new HostField of type
    /// PictureBox, and then copies this field's state into it with Copy.
    /// </summary>
    public override Field Clone()
    {
      // Always creates a PictureBoxField, so a subclass that does not override Clone gets a copy
      // of this type, not of its own type.
      PictureBoxField destination = new PictureBoxField(this.Screen);
      destination.Copy(this);
      return (Field)destination;
    }

    /// <summary>
    /// A new picture box gets a 120 by 120 size when no other size is given.
    /// </summary>
    internal override Size GetDefaultSize() => new Size(120, 120);

    /// <summary>
    /// Places the control in the EXTENDED display category.
    /// </summary>
    public override DisplayCategory DisplayCategory => DisplayCategory.EXTENDED;

    //-----------------------------------------------------------------------------------------------
    public TriggerResult Click()
    {
      // Stays NotHandled unless TriggerEvent runs and reports another result.
      TriggerResult result = TriggerResult.NotHandled;
      // OnClick is passed to OpenHyperlink first; if that returns true, neither Hyperlink nor the
      // OnClick script is used, and the result stays NotHandled.
      if (!this.OpenHyperlink(this.OnClick))
      {
        // The return value of this call is ignored, so the OnClick script on the next line runs
        // whether or not Hyperlink was opened.
        this.OpenHyperlink(this.Hyperlink);
        // The event name and the script text are passed separately, so TriggerEvent gets both
        // "OnClick" and the value of the OnClick property.
        result = this.TriggerEvent(nameof(OnClick), this.OnClick, null);
      }
      // Applies the buddy setting only when nothing reported handling the click; that includes the
      // case where OpenHyperlink accepted OnClick and TriggerEvent was skipped.
      if (result == TriggerResult.NotHandled)
        this.SetBuddyValue();
      // The result is passed on whether or not the buddy value was set, so the receiver sees the
      // same value that Click returns.
      this.BubbleClickEvent(result);
      return result;
    }

    /// <summary>
    /// Explicit IBuddyFacet member that calls the SetBuddyValue reachable from this class, the same
    /// one Click uses.
    /// </summary>
    void IBuddyFacet.SetBuddyValue() => this.SetBuddyValue();

    /// <summary>
    /// Calling base.ObjectName binds to Field's implementation directly, so an override in a class
    /// derived from this one would not be used through this interface.
    /// </summary>
    string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;
  }
}
