/*
 * Models a clickable menu button on a host screen, backed by a HostField that ties it to host
 * screen positions and keys. Most properties are read from and written to the inherited named
 * indexer. Their fallback values come from the host field, such as its output position, key and
 * choice values, or from the screen's display settings for menu images. Create calls
 * FindMenuEntry, which points the host field at a menu entry field so the button can send its
 * choice with Enter. Click runs hyperlinks and scripts, falls back to setting the buddy value, and
 * then bubbles the result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using DisplayCategory = ixrinia.Configuration.DisplayCategory;
using ixrinia.Communications;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Registers the field as the MenuButton control type with its designer. It also takes on the
    /// buddy, caption and mnemonic facets, whose explicit members below only forward to the public
    /// properties.
    /// </summary>
    [ObjectClass(ObjectClass.Recognition | ObjectClass.Application | ObjectClass.Fields)]
    [ControlType(ControlType.MenuButton, true)]
    [ControlDesigner("MenuButtonControlDesigner")]
    [DefaultProperty("Caption")]
    public class MenuButtonField : Field, IMenuButtonField, IObjectMetaInfoAccessor, IBuddyFacet, ICaptionFacet, IMnemonicFacet
    {
        /// <summary>
        /// Builds a fresh HostField of type MenuButton on the screen's host screen and passes it to
        /// the two-argument constructor, so every button owns a host field even when none was
        /// supplied.
        /// </summary>
        public MenuButtonField(Screen screen) : this(screen, new HostField(screen.HostScreen) { Type = FieldType.MenuButton })
        {
        }
        public MenuButtonField(Screen screen, HostField hostField) : base(screen, hostField)
        {
        }

        /// <summary>
        /// Only forwards to the base property; the override is here so the Browsable(true)
        /// attribute can expose it in the property grid.
        /// </summary>
        [Browsable(true)]
        public override string AlignToGridColumn
        {
            get { return base.AlignToGridColumn; }
            set { base.AlignToGridColumn = value; }
        }

        /// <summary>
        /// Like the other overrides that just call base, this adds property-grid metadata
        /// (category, description, default, converter and property code) without changing how the
        /// value is stored.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of the control.")]
        [DefaultValue(0x00FFFFFF)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.BackColor)]
        public override LookColor BackColor { get { return base.BackColor; } set { base.BackColor = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets a style which determines if the control's background is transparent or opaque.")]
        [PropertyCode(FieldPropertyCodes.BackStyle)]
        [TypeConverter(typeof(EnumConverter<BackStyle>))]
        [Advanced]
        public override BackStyle BackStyle { get { return base.BackStyle; } set { base.BackStyle = value; } }

        [PropertyCategory("Behaviour")]
        [Description("Determines whether the caption of the control blinks.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.Blink)]
        [Advanced]
        public bool Blink
        {
            // The value comes back from the named indexer as an object and is unboxed to bool, so
            // whatever is stored or defaulted under "Blink" must be a bool.
            get { return (bool)base["Blink"]; }
            set { base["Blink"] = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the control's border color.")]
        [DefaultValue(0x00000000)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.BorderColor)]
        [Advanced]
        [SupportedSkin(Skins.Default)]
        public LookColor BorderColor { get { return (LookColor)base["BorderColor", BorderColorDefault]; } set { base["BorderColor"] = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the control's border style.")]
        [DefaultValue(BorderStyle.None)]
        [PropertyCode(FieldPropertyCodes.BorderStyle)]
        [TypeConverter(typeof(EnumConverter<BorderStyle>))]
        [Advanced]
        [SupportedSkin(Skins.Default)]
        public BorderStyle BorderStyle { get { return (BorderStyle)base["BorderStyle"]; } set { base["BorderStyle"] = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the width (thickness) of the control's border.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.BorderWidth)]
        [Advanced]
        [SupportedSkin(Skins.Default)]
        public int BorderWidth { get { return (int)base["BorderWidth"]; } set { base["BorderWidth"] = Math.Abs(value); } }

        [PropertyCategory("Buddy")]
        [Description("Gets or sets the control used as the buddy control.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.BuddyControl)]
        [PropertyEditor("BuddyControlPropertyEditor")]
        public override string BuddyControl { get { return (string)base["BuddyControl", BuddyControlDefault]; } set { base.BuddyControl = value; } }
        string IBuddyFacet.BuddyControl { get { return BuddyControl; } set { BuddyControl = value; } }

        /// <summary>
        /// Derives a buddy from the BuddyRow and BuddyColumn codes. Each falls back to the host
        /// field's output row or column, cast to short, and MakeBuddy then turns that position into
        /// a field name or a one-based "row,col" string.
        /// </summary>
        private string BuddyControlDefault
        {
            get
            {
                int buddyRow = GetShort(FieldPropertyCodes.BuddyRow, (short)HostField.OutRow);
                int buddyColumn = GetShort(FieldPropertyCodes.BuddyColumn, (short)HostField.OutColumn);

                return MakeBuddy(buddyRow, buddyColumn);
            }
        }

        [PropertyCategory("Buddy")]
        [Description("Gets or sets the AID key to be sent from the buddy control.")]
        [DefaultValue(HostKey.None)]
        [PropertyCode(FieldPropertyCodes.BuddyKey)]
        [TypeConverter(typeof(EnumConverter<HostKey>))]
        public HostKey BuddyKey { get { return (HostKey)base["BuddyKey", BuddyKeyDefault]; } set { base["BuddyKey"] = value; } }
        /// <summary>
        /// Falls back to the host field's numeric Key, cast to HostKey. FindMenuEntry may already
        /// have set that key to Enter.
        /// </summary>
        private HostKey BuddyKeyDefault { get { return (HostKey)HostField.Key; } }

        [PropertyCategory("Buddy")]
        [Description("Gets or sets the property of the buddy control that is to be modified.")]
        [DefaultValue("Text")]
        [PropertyCode(FieldPropertyCodes.BuddyProperty)]
        public override string BuddyProperty { get { return (string)base["BuddyProperty"]; } set { base.BuddyProperty = value; } }
        string IBuddyFacet.BuddyProperty { get { return BuddyProperty; } set { BuddyProperty = value; } }

        [PropertyCategory("Buddy")]
        [Description("Gets or sets the value that is to be used to modify the buddy control.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.BuddyValue)]
        public string BuddyValue { get { return (string)base["BuddyValue", BuddyValueDefault]; } set { base["BuddyValue"] = value; } }
        /// <summary>
        /// Falls back to the host field's choice values, the same source Choice uses, so by default
        /// the buddy receives the menu option this button stands for.
        /// </summary>
        private string BuddyValueDefault { get { return HostField.ChoiceValues; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the caption (text) of the control.")]
        [DefaultValue("Caption")]
        [PropertyCode(FieldPropertyCodes.Caption)]
        public override string Caption
        {
            // Prefixes the option number only when the menu option numbers setting is on, Choice
            // parses as an integer and Picture is non-empty. For example, Choice "3" and caption
            // "Orders" give "3. Orders", while Choice "A" leaves "Orders" unchanged.
            get
            {
                string caption = base.Caption;
                int iNumber = 0;
                if (this.Screen.Settings.Display.MenuUseOptionNumbers && int.TryParse(this.Choice, out iNumber) && !string.IsNullOrEmpty(this.Picture))
                {
                    caption = this.Choice + ". " + caption;
                }
                return caption;
            }
            set
            {
                // After the caption is stored, listeners are also told that Summary changed, but
                // only when the field has no Name; named fields skip that extra notification.
                base.Caption = value;

                if (string.IsNullOrEmpty(this.Name))
                    OnPropertyChanged("Summary");
            }
        }
        string ICaptionFacet.Caption { get { return this.Caption; } set { this.Caption = value; } }

        [PropertyCategory("Font")]
        [Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
        [PropertyCode(FieldPropertyCodes.CCSID)]
        [PropertyEditor("CCSIDPropertyEditor")]
        [Advanced]
        public override int CCSID { get { return base.CCSID; } set { base.CCSID = value; } }

        /// <summary>
        /// Read-only: the choice is taken from the property bag under the Choice code, with the
        /// host field's choice values as the fallback. Caption uses it to build its number prefix.
        /// </summary>
        public string Choice { get { return PropertyBag.Get((ushort)FieldPropertyCodes.Choice, HostField.ChoiceValues); } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the image file name to be shown when the control is disabled.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.DisabledPicture)]
        [PropertyEditor("ImageFilePropertyEditor")]
        [Advanced]
        public string DisabledPicture { get { return ((string)base["DisabledPicture", this.Screen.Settings.Display.MenuDisabled]).TrimQuotesFromUrls(); } set { base["DisabledPicture"] = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the image file name to be shown when the button is pressed.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.DownPicture)]
        [PropertyEditor("ImageFilePropertyEditor")]
        [Advanced]
        public string DownPicture { get { return ((string)base["DownPicture", this.Screen.Settings.Display.MenuDown]).TrimQuotesFromUrls(); } set { base["DownPicture"] = value; } }

        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown in a bold font.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FontBold)]
        public override bool FontBold { get { return base.FontBold; } set { base.FontBold = value; } }

        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown with an italic style.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FontItalic)]
        public override bool FontItalic { get { return base.FontItalic; } set { base.FontItalic = value; } }

        [PropertyCategory("Font")]
        [Description("Gets or sets the name of the font family used to display text.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.FontName)]
        [PropertyEditor("FontNamePropertyEditor")]
        public override string FontName { get { return base.FontName; } set { base.FontName = value; } }

        [PropertyCategory("Font")]
        [Description("Gets or sets the font point size used to display text.")]
        [DefaultValue(11)]
        [PropertyCode(FieldPropertyCodes.FontSize)]
        [PropertyEditor("FontSizePropertyEditor")]
        public override int FontSize { get { return base.FontSize; } set { base.FontSize = value; } }

        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown underlined.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.FontUnderline)]
        public override bool FontUnderline { get { return base.FontUnderline; } set { base.FontUnderline = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground (text) color of the control.")]
        [DefaultValue(0x00000080)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.ForeColor)]
        public LookColor ForeColor { get { return (LookColor)base["ForeColor", ForeColorDefault]; } set { base["ForeColor"] = value; } }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which specfies the start of a group of controls.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.GroupStart)]
        [Advanced]
        [NewlookObsolete(true)]
        public bool GroupStart { get { return (bool)base["GroupStart"]; } set { base["GroupStart"] = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground (text) color of the control when the mouse is over the control.")]
        [DefaultValue(0x00FF0000)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.HoverColor)]
        public LookColor HoverColor { get { return (LookColor)base["HoverColor", HoverColorDefault]; } set { base["HoverColor"] = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the image file name to be shown when the button is pressed.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.HoverPicture)]
        [PropertyEditor("ImageFilePropertyEditor")]
        [Advanced]
        public string HoverPicture { get { return ((string)base["HoverPicture", this.Screen.Settings.Display.MenuHover]).TrimQuotesFromUrls(); } set { base["HoverPicture"] = value; } }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the hyperlink URL.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.HyperlinkUrl)]
        public string Hyperlink { get { return (string)base["Hyperlink"]; } set { base["Hyperlink"] = value; } }

        /// <summary>
        /// True when an opaque background has a non-transparent color. It is also true for
        /// right-to-left layout, for an explicitly set Width, BackColor or BorderStyle, or for a
        /// reverse-image host attribute. Width uses this flag to decide whether it shows a value at
        /// design time.
        /// </summary>
        public bool IsFixedWidth
        {
            get
            {
                // Checked first because an opaque, non-transparent background is fixed-width on
                // its own, whatever the other conditions below are.
                if (this.BackStyle == BackStyle.Opaque && this.BackColor != LookColor.Transparent)
                {
                    return true;
                }

                return (this.IsRightToLeft) || (this.HasPropertyValue("Width")) || (this.HasPropertyValue("BackColor")) || (this.HasPropertyValue("BorderStyle")) || (this.HostField.HostAttribute.IsReverseImage);
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the color within a bitmap that should be treated as transparent.")]
        [DefaultValue(0x00000000)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.MaskColor)]
        [Advanced]
        [NewlookObsolete(true)]
        public LookColor MaskColor { get { return (LookColor)base["MaskColor", MaskColorDefault]; } set { base["MaskColor"] = value; } }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnClick)]
        public string OnClick { get { return (string)base["OnClick"]; } set { base["OnClick"] = value; } }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnGotFocus)]
        [Advanced]
        [SupportedProduct(SupportedProduct.BlueZone)]
        public string OnGotFocus { get { return (string)base["OnGotFocus"]; } set { base["OnGotFocus"] = value; } }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnLostFocus)]
        [Advanced]
        [SupportedProduct(SupportedProduct.BlueZone)]
        public string OnLostFocus { get { return (string)base["OnLostFocus"]; } set { base["OnLostFocus"] = value; } }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the MouseEnter event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnMouseEnter)]
        [Advanced]
        [SupportedProduct(SupportedProduct.BlueZone)]
        public string OnMouseEnter { get { return (string)base["OnMouseEnter"]; } set { base["OnMouseEnter"] = value; } }

        [PropertyCategory("Events")]
        [Description("Gets or sets the name of the macro or script to be run when the MouseExit event occurs.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnMouseExit)]
        [Advanced]
        [SupportedProduct(SupportedProduct.BlueZone)]
        public string OnMouseExit { get { return (string)base["OnMouseExit"]; } set { base["OnMouseExit"] = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the image file name.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.Picture)]
        [PropertyEditor("ImageFilePropertyEditor")]
        public override string Picture { get { return base.Picture; } set { base.Picture = value; } }

        /// <summary>
        /// The normal image falls back to the screen's MenuNormal display setting, alongside the
        /// disabled, down and hover settings used above.
        /// </summary>
        public override string PictureDefault { get { return this.Screen.Settings.Display.MenuNormal; } }

        string IMenuButtonField.Picture { get { return Picture; } set { Picture = value; } }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.TabStop)]
        [Advanced]
        public override bool TabStop { get { return (bool)base["TabStop", TabStopDefault]; } set { base["TabStop"] = value; } }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which specifies if the control will receive focus when the user clicks on it.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.TakeFocusOnClick)]
        [Advanced]
        public bool TakeFocusOnClick { get { return (bool)base["TakeFocusOnClick"]; } set { base["TakeFocusOnClick"] = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the text style of the control.")]
        [DefaultValue(TextStyle.Normal)]
        [PropertyCode(FieldPropertyCodes.TextStyle)]
        [TypeConverter(typeof(EnumConverter<TextStyle>))]
        [Advanced]
        public TextStyle TextStyle { get { return (TextStyle)base["TextStyle"]; } set { base["TextStyle"] = value; } }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the control's tool-tip text.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.ToolTipText)]
        public string ToolTipText { get { return (string)base["ToolTipText"]; } set { base["ToolTipText"] = value; } }

        [PropertyCategory("Misc")]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.MenuButton)]
        [PropertyCode(FieldPropertyCodes.ControlType)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type { get { return ControlType.MenuButton; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets a value which determines whether the HoverColor property should be used.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.UseHoverColor)]
        public bool UseHoverColor { get { return (bool)base["UseHoverColor"]; } set { base["UseHoverColor"] = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets a value which determines whether the MaskColor property should be used.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.UseMaskColor)]
        [Advanced]
        [NewlookObsolete(true)]
        public bool UseMaskColor { get { return (bool)base["UseMaskColor"]; } set { base["UseMaskColor"] = value; } }

        [PropertyCategory("Misc")]
        [Description("Gets or sets a value which signals the controls keystroke mnemonic is embedded within the text.")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.UseMnemonic)]
        [Advanced]
        public bool UseMnemonic
        {
            get { return (bool)base["UseMnemonic"]; }
            set
            {
                base["UseMnemonic"] = value;
                // Caption listeners are notified because the mnemonic facet derives its character
                // from the caption only while UseMnemonic is true.
                OnPropertyChanged("Caption");
            }
        }
        bool IMnemonicFacet.        UseMnemonic { get { return this.UseMnemonic; } set { this.UseMnemonic = value; } }
        /// <summary>
        /// Returns '\0' when mnemonics are off. Otherwise GetMnemonic reads the displayed Caption,
        /// which may include an option-number prefix such as "3. ".
        /// </summary>
        char IMnemonicFacet.Mnemonic
        {
            get
            {
                if (!this.UseMnemonic)
                    return '\0';
                
                return GetMnemonic(this.Caption);
            }
        }
        [Browsable(false)]
        public bool UseMenuNumbers { get { return Screen.Settings.Display.MenuUseOptionNumbers; } }

        [PropertyCategory("Position")]
        [Description("Gets or sets the width of the control (in pixels).")]
        [DefaultValue(80)]
        [PropertyCode(FieldPropertyCodes.Width)]
        [PropertyTypeCode(PropertyTypeCode.Int32)]
        [PropertyEditor("IntegerPropertyEditor")]
        public int? Width
        {
            // Yields a width only when Layout is an IFixedLayout. At run time the layout width is
            // always returned. In design mode it is returned only when IsFixedWidth holds, so an
            // auto-sized button shows no width there.
            get
            {
                var layout = this.Layout as IFixedLayout;
                if (null != layout)
                {
                    if (this.IsFixedWidth || !this.Screen.IsDesignMode)
                    {
                        return layout.Width;
                    }
                }
                return null;
            }
            // A value with a fixed layout writes straight to the layout width and returns. A null
            // value, or a layout that is not fixed, resets the stored Width property instead.
            set
            {
                if (value.HasValue)
                {
                    var layout = this.Layout as IFixedLayout;
                    if (null != layout)
                    {
                        layout.Width = value.Value;
                        return;
                    }
                }

                this.ResetPropertyValue(FieldPropertyCodes.Width);
            }
        }

        /// <summary>
        /// The clone gets its own new HostField through the one-argument constructor, and Copy then
        /// brings over this field's settings.
        /// </summary>
        public override Field Clone()
        {
            MenuButtonField field = new MenuButtonField(this.Screen);
            field.Copy(this);
            return field;
        }

        /// <summary>
        /// FindMenuEntry runs after the base creation step, linking the new button's host field to
        /// a menu entry field on the same screen.
        /// </summary>
        internal override void Create()
        {
            base.Create ();
            FindMenuEntry();
        }

        public override DisplayCategory DisplayCategory { get { return DisplayCategory.EXTENDED; } }

        /// <summary>
        /// 80 by 16 pixels; the 80 matches the DefaultValue declared on Width.
        /// </summary>
        internal override Size GetDefaultSize()
        {
            return new Size(80, 16);
        }

        /// <summary>
        /// OnClick is first tried as a hyperlink. If that opens, the script is not triggered and
        /// result stays NotHandled. Otherwise Hyperlink is opened and OnClick is triggered as a
        /// script. When result is still NotHandled, the buddy value is set. BubbleClickEvent runs
        /// in every case.
        /// </summary>
        public TriggerResult Click()
        {
            TriggerResult result = TriggerResult.NotHandled;

            if (!OpenHyperlink(OnClick))
            {
                OpenHyperlink(Hyperlink);
                
                result = TriggerEvent("OnClick", OnClick, null);
            }
            
            if (result == TriggerResult.NotHandled)
            {
                SetBuddyValue();
            }

            BubbleClickEvent(result);

            return result;
        }

        /// <summary>
        /// This handler and the three below run their script only when a name is set for the event,
        /// so an empty or null name skips TriggerEvent entirely.
        /// </summary>
        public void GotFocus()
        {
            if (!string.IsNullOrEmpty(this.OnGotFocus))
                TriggerEvent("OnGotFocus", this.OnGotFocus, null);
        }

        public void LostFocus()
        {
            if (!string.IsNullOrEmpty(this.OnLostFocus))
                TriggerEvent("OnLostFocus", this.OnLostFocus, null);
        }

        public void MouseEnter()
        {
            if (!string.IsNullOrEmpty(this.OnMouseEnter))
                TriggerEvent("OnMouseEnter", this.OnMouseEnter, null);
        }

        public void MouseExit()
        {
            if (!string.IsNullOrEmpty(this.OnMouseExit))
                TriggerEvent("OnMouseExit", this.OnMouseExit, null);
        }

        /// <summary>
        /// IsFixedWidth partly depends on whether Width has a stored value, so a Width change
        /// announces IsFixedWidth first. A BackColor or BorderStyle change, after its own
        /// notification, also announces IsFixedWidth and Width, because both depend on those
        /// properties.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == "Width")
            {
                base.OnPropertyChanged("IsFixedWidth");
            }
            base.OnPropertyChanged(propertyName);
            if (propertyName == "BackColor" || propertyName == "BorderStyle")
            {
                base.OnPropertyChanged("IsFixedWidth");
                base.OnPropertyChanged("Width");
            }
        }
        
        /// <summary>
        /// Links this button's host field to a menu entry field. It tries three searches in order,
        /// each running only while no index has been found: an explicit
        /// MenuEntryRow/MenuEntryColumn position, then the link of an existing input field, then
        /// the first visible entry field. A value of -1 means the code is not set.
        /// </summary>
        private void FindMenuEntry()
        {
            int i;
            int menuEntryIndex = -1;
            Screen parentScreen = this.Screen;
            int menuEntryRow = this.GetShort(FieldPropertyCodes.MenuEntryRow, (short)-1);
            int menuEntryCol = this.GetShort(FieldPropertyCodes.MenuEntryColumn, (short)-1);

            // With neither position code set and a Link already present, the existing link is kept
            // and no search runs.
            if (menuEntryRow == -1 && menuEntryCol == -1 && this.Link != null) return;  // no need to look for menu entry, as there's already one

            // If only one coordinate is set, the other comes from the host field's output
            // position. For example, MenuEntryRow 5 with no column and OutColumn 10 searches for
            // the field at row 5, column 10. The first field whose host Row and Column match is
            // taken.
            if (menuEntryRow != -1 || menuEntryCol != -1)
            {
                if (menuEntryRow == -1)
                {
                    menuEntryRow = this.HostField.OutRow;
                }
                if (menuEntryCol == -1)
                {
                    menuEntryCol = this.HostField.OutColumn;
                }
                
                for (i = 0; menuEntryIndex == -1 && i < this.Screen.FieldCount; i++)
                {
                    if (parentScreen[i].HostField.Row == menuEntryRow && parentScreen[i].HostField.Column == menuEntryCol)
                    {
                        menuEntryIndex = i;
                    }
                }
            }

            // try to find an existing linked field
            for (i = 0; menuEntryIndex == -1 && i < parentScreen.FieldCount; i++)
            {
                // Skips this button and zapped fields. The first input field with a Link gives the
                // index of its linked host field, which is then used to index the screen.
                if (parentScreen[i] != this && !parentScreen[i].HostField.IsZapped)
                {
                    if (parentScreen[i].HostField.Is(FieldClass.Input))
                    {
                        if (parentScreen[i].Link != null)
                        {
                            menuEntryIndex = parentScreen[i].Link.HostField.Index;
                        }
                    }
                }
            }

            // try to find a visible field
            for (i = 0; menuEntryIndex == -1 && i < parentScreen.FieldCount; i++)
            {
                // Last resort: the first other non-zapped field that is unprotected or a web field
                // becomes the menu entry.
                if (parentScreen[i] != this && !parentScreen[i].HostField.IsZapped)
                {
                    if (parentScreen[i].HostField.Is(FieldClass.UnProtected) || parentScreen[i].HostField.Is(FieldClass.Web))
                    {
                        menuEntryIndex = i;
                    }
                }
            }

            // When nothing is found, the host field is left unchanged. Otherwise it takes the
            // entry's link, output row, column and length, uses Enter as its key and is marked
            // unprotected.
            if (menuEntryIndex != -1)
            {
                this.HostField.Link = parentScreen[menuEntryIndex].HostField;
                this.HostField.OutRow = parentScreen[menuEntryIndex].HostField.OutRow;
                this.HostField.OutColumn = parentScreen[menuEntryIndex].HostField.OutColumn;
                this.HostField.OutLength = parentScreen[menuEntryIndex].HostField.OutLength;
                this.HostField.Key = (short) HostKey.Enter;
                this.HostField.HostAttribute.IsProtected = false;
            }
        }

        /// <summary>
        /// Returns the name of the field at the zero-based position when it has one, a one-based
        /// "row,col" string when it is unnamed (row 4, column 9 gives "5,10"), and an empty string
        /// when no field is there.
        /// </summary>
        private string MakeBuddy(int iRow, int iCol)
        {
            Field field = (Field)this.Screen.FindFieldByRowCol(iRow, iCol);
            if (field != null)
            {
                string name = field.Name;
                if (!string.IsNullOrEmpty(name))
                    return name;

                return string.Format("{0},{1}", iRow + 1, iCol + 1);
            }

            return string.Empty;
        }

        /// <summary>
        /// The explicit facet member only forwards to SetBuddyValue, the same call Click makes when
        /// no handler handled the click.
        /// </summary>
        void IBuddyFacet.SetBuddyValue()
        {
            this.SetBuddyValue();
        }

        /// <summary>
        /// Exposes the inherited ObjectName through the metadata accessor interface.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName
        {
            get { return base.ObjectName; }
        }
    }
}
