/*
 * Models one page of a tab control on a screen as a designable container field that other controls
 * can be placed on. Almost every property reads and writes a named entry through the base field's
 * string-keyed indexer, and its attributes give the property code, category and default. A few
 * members depart from that pattern: BackColor goes through GetColor, BorderWidth stores only
 * absolute values, BackStyle and Type are fixed, and Caption can raise an extra change notice. The
 * child collection and the dropped-file list are created lazily on first read. Click and DblClick
 * run the configured macro or script, then pass the outcome on through the base bubbling methods.
 */
using System;
using System.ComponentModel;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// The attributes mark this type as a designable container whose parent control type is Tab and
    /// give it a named designer and minimum-size sizing. NoCreate and the TabPage control-type flag
    /// are read by code outside this class.
    /// </summary>
    [ObjectClass(ObjectClass.DesignableField), ControlType(ControlType.TabPage, true), ControlParentType(ControlType.Tab), ControlDesigner("TabPageControlDesigner"), ControlSizing(ControlSizingMode.MinimumSize), ControlContainer(true), NoCreate]
    public class TabPageField : Field, ITabPageField, IControlCanvas, IColorsFacet, IBackColorFacet, ICaptionFacet, IIndexedField
    {
        /// <summary>
        /// Makes a new HostField on the screen's HostScreen with its Type set to TabPage, then
        /// hands it to the two-argument constructor. Clone relies on this path, so every clone
        /// starts with its own host field.
        /// </summary>
        public TabPageField(Screen screen) : this(screen, new HostField(screen.HostScreen) { Type = Objects.FieldType.TabPage })
        {
            return;
        }

        /// <summary>
        /// Wraps a host field that already exists. All the work is done by the base Field
        /// constructor.
        /// </summary>
        public TabPageField(Screen screen, HostField hostField) : base(screen, hostField)
        {
            return;
        }

        [PropertyCategory("Behaviour"), Description("Gets or sets a value which allows drag/drop support."), DefaultValue(false), PropertyCode(FieldPropertyCodes.ALLOW_DROP), Advanced]
        public bool AllowDrop
        {
            get
            {
                // The unboxing cast needs the indexer to hold a boxed bool under this key. The
                // same read/write pattern is repeated, with other keys and types, by the plain
                // properties below.
                return (bool)this["AllowDrop"];
            }
            set
            {
                this["AllowDrop"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the background color of the control."),
         DefaultValue(2147483663L), TypeConverter(typeof(LookColorConverter)),
         PropertyCode(FieldPropertyCodes.BACKCOLOR)]
        public override LookColor BackColor
        {
            get
            {
                // Reads through GetColor with BackColorDefault rather than the plain indexer, so
                // the default comes from the base class. The setter is left entirely to the base
                // implementation.
                return base.GetColor(FieldPropertyCodes.BACKCOLOR, BackColorDefault);
            }
            set
            {
                base.BackColor = value;
            }
        }

        /// <summary>
        /// A tab page is always painted opaque.
        /// </summary>
        public override BackStyle BackStyle
        {
            get => BackStyle.Opaque;
            set
            {
                // Every assignment throws, even one that sets Opaque. Code that copies BackStyle
                // generically between fields has to skip this property.
                throw new NotSupportedException();
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the control's border color."),
         DefaultValue(2147483664L), TypeConverter(typeof(LookColorConverter)),
         PropertyCode(FieldPropertyCodes.BORDER_COLOR), Advanced]
        public LookColor BorderColor
        {
            get
            {
                return (LookColor)this["BorderColor"];
            }
            set
            {
                this["BorderColor"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the control's border style."),
         DefaultValue(BorderStyle.None),
         PropertyCode(FieldPropertyCodes.BORDER_STYLE),
         TypeConverter(typeof(Utilities.EnumConverter<BorderStyle>)), Advanced]
        public BorderStyle BorderStyle
        {
            get
            {
                return (BorderStyle)this["BorderStyle"];
            }
            set
            {
                this["BorderStyle"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the width (thickness) of the control's border."), DefaultValue(0), PropertyCode(FieldPropertyCodes.BORDER_WIDTH), Advanced]
        public int BorderWidth
        {
            get
            {
                return (int)this["BorderWidth"];
            }
            set
            {
                // Negative widths are stored as positive, so -3 is saved as 3. Math.Abs throws
                // OverflowException for int.MinValue, so that value never reaches the store.
                this["BorderWidth"] = Math.Abs(value);
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the caption (text) of the control."), DefaultValue("Caption"), PropertyCode(FieldPropertyCodes.CAPTION)]
        public override string Caption
        {
            get
            {
                return base.Caption;
            }
            set
            {
                // The value is stored by the base setter before any extra notice goes out.
                base.Caption = value;
                // A "Summary" change notice is raised only while Name is null or empty. A named
                // page raises only whatever base.Caption raises.
                if (string.IsNullOrEmpty(Name))
                {
                    OnPropertyChanged("Summary");
                }
            }
        }

        /// <summary>
        /// The interface setter goes through the public Caption property, so callers using
        /// ICaptionFacet also get the conditional Summary notice.
        /// </summary>
        string ICaptionFacet.Caption
        {
            get
            {
                return Caption;
            }
            set
            {
                Caption = value;
            }
        }

        /// <summary>
        /// Returns the same lazily built collection as the public Children property, exposed as the
        /// interface type.
        /// </summary>
        IChildControlCollection IControlCanvas.Children
        {
            get { return Children; }
        }


        public ChildControlCollection Children
        {
            // Built on first read and bound to this page's Screen and to this page as owner. Later
            // reads return the same instance.
            get { return m_ChildControlCollection ?? (m_ChildControlCollection = new ChildControlCollection(Screen, this)); }
        }
        ChildControlCollection m_ChildControlCollection;


        [PropertyCode(FieldPropertyCodes.DROPPED_FILES), ReadOnly(true), RuntimeOnly]
        public Collection DroppedFiles
        {
            get
            {
                // If the list is set to null, the next read creates a new empty Collection, so the
                // getter never returns null.
                return m_DroppedFiles ?? (m_DroppedFiles = new Collection());
            }
            set
            {
                // SetProperty receives the backing field by ref, so it is the one that stores the
                // new list.
                SetProperty(ref m_DroppedFiles, value);
            }
        }
        Collection m_DroppedFiles;


        [PropertyCategory("Appearance"), Description("Gets or sets the foreground (text) color of the control."),
         DefaultValue(2147483666L), TypeConverter(typeof(LookColorConverter)),
         PropertyCode(FieldPropertyCodes.FORECOLOR)]
        public LookColor ForeColor
        {
            get
            {
                // Uses the indexer overload that takes ForeColorDefault as a fallback, unlike the
                // other color properties, which pass only the key.
                return (LookColor)this["ForeColor", ForeColorDefault];
            }
            set
            {
                this["ForeColor"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the foreground (text) color of the control when the mouse is over the control."),
         DefaultValue(8388608), TypeConverter(typeof(LookColorConverter)),
         PropertyCode(FieldPropertyCodes.HOVERCOLOR),
         Advanced, SupportedSkin(Skins.Material)]
        public LookColor HoverColor
        {
            get
            {
                // The SupportedSkin attribute limits this property to the Material skin. The
                // getter and setter themselves do not check which skin is active.
                return (LookColor)this["HoverColor"];
            }
            set
            {
                this["HoverColor"] = value;
            }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the index of the image within the ImageList shown when the mouse hovers above the tab."), DefaultValue(-1), PropertyCode(TabPagePropertyCodes.HOVERIMGINDEX), Advanced]
        public int HoverImageIndex
        {
            get
            {
                // The value is not checked against any image list: anything stored is returned as
                // is, with -1 as the declared default.
                return (int)this["HoverImageIndex"];
            }
            set
            {
                this["HoverImageIndex"] = value;
            }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the index of the image within the ImageList shown in the tab."), DefaultValue(-1), PropertyCode(TabPagePropertyCodes.IMGINDEX), Advanced]
        public int ImageIndex
        {
            get
            {
                return (int)this["ImageIndex"];
            }
            set
            {
                this["ImageIndex"] = value;
            }
        }

        [PropertyCategory("Misc"), Description("Gets the index of the tab page."), DefaultValue(-1), PropertyCode(TabPagePropertyCodes.INDEX), ReadOnly(true)]
        public int Index
        {
            get
            {
                // ReadOnly(true) only affects editors that honour that attribute. The public
                // setter still writes the value, and IIndexedField uses it.
                return (int)this["Index"];
            }
            set
            {
                this["Index"] = value;
            }
        }

        int IIndexedField.Index
        {
            get
            {
                // Passes straight through to the public Index, so both views always read and write
                // the same stored entry.
                return Index;
            }
            set
            {
                Index = value;
            }
        }

        /// <summary>
        /// The override does nothing but add Browsable(false), which hides Locked from property
        /// browsing. Behaviour stays with the base class.
        /// </summary>
        [Browsable(false)]
        public override bool Locked
        {
            get
            {
                return base.Locked;
            }
            set
            {
                base.Locked = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the color within a bitmap that should be treated as transparent."), DefaultValue(0), TypeConverter(typeof(LookColorConverter)), PropertyCode(FieldPropertyCodes.MASKCOLOR), Advanced, NewlookObsolete(true)]
        public LookColor MaskColor
        {
            get
            {
                // NewlookObsolete(true) is only metadata. This property still reads and writes the
                // stored value like the others.
                return (LookColor)this["MaskColor"];
            }
            set
            {
                this["MaskColor"] = value;
            }
        }

        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the Click event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.ON_CLICK)]
        public string OnClick
        {
            get
            {
                // The name stored here is what Click passes to OpenHyperlink and, if that returns
                // false, to TriggerEvent.
                return (string)this["OnClick"];
            }
            set
            {
                this["OnClick"] = value;
            }
        }

        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.ON_DBLCLICK)]
        public string OnDblClick
        {
            get
            {
                // DblClick reads this name and passes it straight to TriggerEvent, with no
                // hyperlink attempt first.
                return (string)this["OnDblClick"];
            }
            set
            {
                this["OnDblClick"] = value;
            }
        }

        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the Drop event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.ON_DROP), Advanced]
        public string OnDrop
        {
            get
            {
                // Only stores the name. Nothing in this class reads it to run it.
                return (string)this["OnDrop"];
            }
            set
            {
                this["OnDrop"] = value;
            }
        }

        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the MouseEnter event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.ON_MOUSE_ENTER), Advanced, SupportedProduct(SupportedProduct.Profile)]
        public string OnMouseEnter
        {
            get
            {
                // SupportedProduct(Profile) is attribute metadata. The accessor itself has no
                // product check.
                return (string)this["OnMouseEnter"];
            }
            set
            {
                this["OnMouseEnter"] = value;
            }
        }

        [PropertyCategory("Events"), Description("Gets or sets the name of the macro or script to be run when the MouseExit event occurs."), DefaultValue(""), PropertyCode(FieldPropertyCodes.ON_MOUSE_EXIT), Advanced, SupportedProduct(SupportedProduct.Profile)]
        public string OnMouseExit
        {
            get
            {
                return (string)this["OnMouseExit"];
            }
            set
            {
                this["OnMouseExit"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the image file name."), DefaultValue(""), PropertyCode(FieldPropertyCodes.PICTURE), PropertyEditor("ImageFilePropertyEditor"), Advanced]
        public override string Picture
        {
            get
            {
                // Both accessors defer to the base implementation. The override exists to attach
                // the attributes, including the image-file editor.
                return base.Picture;
            }
            set
            {
                base.Picture = value;
            }
        }

        string ITabPageField.Picture
        {
            get
            {
                // The interface view routes through the public Picture, so it shares the base
                // storage.
                return Picture;
            }
            set
            {
                Picture = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the image alignment."), DefaultValue(PictureAlignment.MiddleLeft), PropertyCode(FieldPropertyCodes.PICTURE_ALIGNMENT), TypeConverter(typeof(Utilities.EnumConverter<PictureAlignment>)), Advanced]
        public PictureAlignment PictureAlignment
        {
            get
            {
                return (PictureAlignment)this["PictureAlignment"];
            }
            set
            {
                this["PictureAlignment"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the image color mapping."), DefaultValue(PictureColor.Standard), PropertyCode(FieldPropertyCodes.PICTURE_COLOR), TypeConverter(typeof(Utilities.EnumConverter<PictureColor>)), Advanced, NewlookObsolete(true)]
        public PictureColor PictureColor
        {
            get
            {
                return (PictureColor)this["PictureColor"];
            }
            set
            {
                this["PictureColor"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the image opacity (percent)."), DefaultValue(100), PropertyCode(FieldPropertyCodes.PICTURE_OPACITY), Advanced]
        public int PictureOpacity
        {
            get
            {
                // The declared default is 100 (percent). The setter does not clamp the value, so
                // anything outside 0–100 is stored unchanged.
                return (int)this["PictureOpacity"];
            }
            set
            {
                this["PictureOpacity"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the image quality."), DefaultValue(PictureQuality.Normal), PropertyCode(FieldPropertyCodes.PICTURE_QUALITY), TypeConverter(typeof(Utilities.EnumConverter<PictureQuality>)), Advanced, NewlookObsolete(true)]
        public PictureQuality PictureQuality
        {
            get
            {
                return (PictureQuality)this["PictureQuality"];
            }
            set
            {
                this["PictureQuality"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the way in which a picture is sized."), DefaultValue(PictureSize.Normal), PropertyCode(FieldPropertyCodes.PICTURE_SIZE), TypeConverter(typeof(Utilities.EnumConverter<PictureSize>)), Advanced]
        public PictureSize PictureSize
        {
            get
            {
                return (PictureSize)this["PictureSize"];
            }
            set
            {
                this["PictureSize"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the way in which a picture is tiled."), DefaultValue(PictureTile.None), PropertyCode(FieldPropertyCodes.PICTURE_TILE), TypeConverter(typeof(Utilities.EnumConverter<PictureTile>)), Advanced, NewlookObsolete(true)]
        public PictureTile PictureTile
        {
            get
            {
                return (PictureTile)this["PictureTile"];
            }
            set
            {
                this["PictureTile"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the foreground (text) color of the selected tab."), DefaultValue(0), TypeConverter(typeof(LookColorConverter)), PropertyCode(FieldPropertyCodes.SELECTED_FORECOLOR), Advanced, SupportedSkin(Skins.Material)]
        public LookColor SelectedForeColor
        {
            get
            {
                return (LookColor)this["SelectedForeColor"];
            }
            set
            {
                this["SelectedForeColor"] = value;
            }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the index of the image within the ImageList shown when the tab is selected."), DefaultValue(-1), PropertyCode(TabPagePropertyCodes.SELECTIMGINDEX), Advanced]
        public int SelectedImageIndex
        {
            get
            {
                return (int)this["SelectedImageIndex"];
            }
            set
            {
                this["SelectedImageIndex"] = value;
            }
        }

        [PropertyCategory("Appearance"), Description("Gets or sets the background color of the tab header."), DefaultValue(2147483663L), TypeConverter(typeof(LookColorConverter)), PropertyCode(FieldPropertyCodes.TAB_COLOR)]
        public LookColor TabColor
        {
            get
            {
                // Uses the same DefaultValue number as BackColor, but reads the plain indexer
                // rather than GetColor.
                return (LookColor)this["TabColor"];
            }
            set
            {
                this["TabColor"] = value;
            }
        }

        [PropertyCategory("Misc"), Description("Gets or sets the control's tool-tip text."), DefaultValue(""), PropertyCode(FieldPropertyCodes.TOOL_TIP_TEXT)]
        public string ToolTipText
        {
            get
            {
                // An empty string is the declared default, set by the attribute rather than by the
                // getter.
                return (string)this["ToolTipText"];
            }
            set
            {
                this["ToolTipText"] = value;
            }
        }

        [PropertyCategory("Misc"), Description("Gets the control's type."), DefaultValue(ControlType.TabPage), PropertyCode(FieldPropertyCodes.TYPE), Advanced, TypeConverter(typeof(Utilities.EnumConverter<ControlType>))]
        public override ControlType Type
        {
            // Always reports TabPage, whatever the host field holds. There is no setter, so the
            // value cannot be changed through this property.
            get => ControlType.TabPage;
        }

        [PropertyCategory("Appearance"), Description("Gets or sets a value which determines whether the MaskColor property should be used."), DefaultValue(false), PropertyCode(FieldPropertyCodes.USE_MASKCOLOR), Advanced, NewlookObsolete(true)]
        public bool UseMaskColor
        {
            get
            {
                return (bool)this["UseMaskColor"];
            }
            set
            {
                this["UseMaskColor"] = value;
            }
        }

        public TriggerResult Click()
        {
            // Starts as None, so if OpenHyperlink handles OnClick, None is what gets bubbled and
            // returned.
            var result = TriggerResult.None;
            // The hyperlink attempt comes first. The named macro or script runs only when
            // OpenHyperlink returns false.
            if (!OpenHyperlink(OnClick))
            {
                result = TriggerEvent("OnClick", OnClick);
            }
            // Bubbles the result on both paths, so parents hear about the click even when only a
            // hyperlink was opened.
            BubbleClickEvent(result);
            return result;
        }

        public TriggerResult DblClick()
        {
            // Unlike Click, the value is always treated as a macro or script name and never tried
            // as a hyperlink.
            TriggerResult result = TriggerEvent("OnDblClick", OnDblClick);
            // The result is bubbled before it is returned, in the same order Click uses.
            BubbleDblClickEvent(result);
            return result;
        }

        public override Field Clone()
        {
            // Goes through the one-argument constructor, so the clone gets a new HostField on the
            // same screen instead of sharing this page's host field.
            var field = new TabPageField(Screen);
            // Copy runs after construction, so state copied from this page overwrites the new
            // field's defaults.
            field.Copy(this);
            return field;
        }

        public override DisplayCategory DisplayCategory
        {
            get
            {
                // Plain string ==, which is ordinal and case-sensitive: "Material" gives
                // BACKGROUND, while "material" or any other skin gives EXTENDED.
                return Screen.Settings.Display.Skin == "Material" ? DisplayCategory.BACKGROUND : DisplayCategory.EXTENDED;
            }
        }

        string IObjectMetaInfoAccessor.ObjectName
        {
            get
            {
                // The explicit interface member only passes through base.ObjectName.
                return base.ObjectName;
            }
        }
    }
}
