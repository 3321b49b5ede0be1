/*
 * Defines a frame control that sits on a Screen and is backed by a HostField; when no host field
 * is supplied, a new one of type Frame is created. Most properties read and write the field's
 * string-keyed indexer, and the rest forward to base overrides so they can carry their own
 * designer attributes. ForeColor and TabStop give the indexer a computed default, and TabStop's
 * default comes from the host field's protection attribute. The Caption and UseMnemonic setters
 * raise extra change notifications for values that depend on them. Clone builds a fresh frame on
 * the same Screen and then copies this one's state into it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ixrinia.Fields;
using ixrinia.Configuration;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Objects;
using ClearFields = ixrinia.Fields.FieldPropertyCodes;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.VisibleControl)]
    [ControlType(ControlType.FrameField, true)]
    [ControlDesigner("FrameControlDesigner")]
    [DefaultProperty("Caption")]
    public class FrameField : Field, IFrameField
    {
        /// <summary>
        /// Creates a new HostField on the screen's HostScreen with Type set to Frame, so a frame
        /// built this way never shares a host field with another control; Clone relies on this
        /// overload.
        /// </summary>
        public FrameField(Screen screen):this(screen, new HostField(screen.HostScreen){Type = FieldType.Frame})
        {
        }

        /// <summary>
        /// Wraps a HostField supplied by the caller instead of creating one, so the frame's host
        /// state comes entirely from that object.
        /// </summary>
        public FrameField(Screen screen, HostField hostField) : base(screen, hostField)
        {
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of the control.")]
        [DefaultValue(16777215)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(ClearFields.BackColor)]
        public override LookColor BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets a style which determines if the control's background is transparent or opaque.")]
        [PropertyCode(ClearFields.BackStyle)]
        [TypeConverter(typeof(EnumConverter<BackStyle>))]
        [NewlookObsolete(true)]
        public override BackStyle BackStyle
        {
            // The getter returns BackStyleDefault whatever has been assigned, while the setter
            // still forwards each assignment to the base property.
            get { return BackStyleDefault; }
            set { base.BackStyle = value; }
        }

        [PropertyCategory("Behaviour")]
        [Description("Determines whether the caption of the control blinks.")]
        [DefaultValue(false)]
        [PropertyCode(ClearFields.Blink)]
        [Advanced]
        public bool Blink
        {
            // The cast unboxes the stored object, so the value under "Blink" must be a bool for
            // this read to succeed.
            get { return (bool)this["Blink"]; }
            set { this["Blink"] = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the control's border color.")]
        [DefaultValue(14016485)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(ClearFields.BorderColor)]
        public LookColor BorderColor
        {
            // Like the other indexer-backed properties, the key string must match the property
            // name the indexer stores under, or reads and writes go to different entries.
            get { return (LookColor)this["BorderColor"]; }
            set { this["BorderColor"] = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the control's border style.")]
        [DefaultValue(BorderStyle.Raised)]
        [PropertyCode(ClearFields.BorderStyle)]
        [TypeConverter(typeof(EnumConverter<BorderStyle>))]
        public BorderStyle BorderStyle
        {
            get
            {
                return (BorderStyle) this["BorderStyle"];
            }
            set
            {
                this["BorderStyle"] = value;
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the width (thickness) of the control's border.")]
        [DefaultValue(1)]
        [PropertyCode(ClearFields.BorderWidth)]
        [NewlookObsolete(true)]
        public int BorderWidth
        {
            get { return (int)this["BorderWidth"]; }
            // Negative widths are stored as their absolute value, so assigning -3 stores 3;
            // Math.Abs throws OverflowException for int.MinValue, so that value never reaches the
            // indexer.
            set { this["BorderWidth"] = Math.Abs(value); }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the caption (text) of the control.")]
        [DefaultValue("Caption")]
        [PropertyCode(ClearFields.Caption)]
        public override string Caption
        {
            get
            {
                return base.Caption;
            }
            set 
            {
                // The base setter stores the caption first, so any listener reacting to the
                // Summary notification below already sees the new text.
                base.Caption = value;
                // The Summary notification is raised only when Name is null or empty; a named
                // frame raises only what base.Caption itself raises.
                if (String.IsNullOrEmpty(Name)) OnPropertyChanged("Summary");
            }
        }

        /// <summary>
        /// Forwards to the public Caption property rather than to base.Caption, so callers using
        /// ICaptionFacet also trigger the Summary notification.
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

        [PropertyCategory("Font")]
        [Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
        [PropertyCode(ClearFields.CCSID)]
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

        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown in a bold font.")]
        [DefaultValue(false)]
        [PropertyCode(ClearFields.FontBold)]
        public override bool FontBold
        {
            get { return base.FontBold; }
            set { base.FontBold = value; }
        }

        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown with an italic style.")]
        [DefaultValue(false)]
        [PropertyCode(ClearFields.FontItalic)]
        public override bool FontItalic
        {
            get { return base.FontItalic; }
            set { base.FontItalic = value; }
        }

        [PropertyCategory("Font")]
        [Description("Gets or sets the name of the font family used to display text.")]
        [DefaultValue("")]
        [PropertyCode(ClearFields.FontName)]
        [PropertyEditor("FontNamePropertyEditor")]
        public override string FontName
        {
            get { return base.FontName; }
            set { base.FontName = value; }
        }

        [PropertyCategory("Font")]
        [Description("Gets or sets the font point size used to display text.")]
        [DefaultValue(11)]
        [PropertyCode(ClearFields.FontSize)]
        [PropertyEditor("FontSizePropertyEditor")]
        public override int FontSize
        {
            get { return base.FontSize; }
            set { base.FontSize = value; }
        }

        [PropertyCategory("Font")]
        [Description("Gets or sets a value which determines if text should be shown underlined.")]
        [DefaultValue(false)]
        [PropertyCode(ClearFields.FontUnderline)]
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

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground (text) color of the control.")]
        [DefaultValue(0)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(ClearFields.ForeColor)]
        public LookColor ForeColor
        {
            // Passes ForeColorDefault to the indexer along with the key, as TabStop does with
            // TabStopDefault, so the read is tied to a computed default instead of a fixed one.
            get { return (LookColor)this["ForeColor", ForeColorDefault]; }
            set { this["ForeColor"] = value; }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which specfies the start of a group of controls.")]
        [DefaultValue(false)]
        [PropertyCode(ClearFields.GroupStart)]
        [Advanced]
        [NewlookObsolete(true)]
        public bool GroupStart
        {
            get { return (bool)this["GroupStart"]; }
            set { this["GroupStart"] = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the image file name.")]
        [DefaultValue("")]
        [PropertyCode(ClearFields.Picture)]
        [PropertyEditor("ImageFilePropertyEditor")]
        public override string Picture
        {
            get
            {
                return base.Picture;
            }
            set
            {
                base.Picture = value;
            }
        }

        /// <summary>
        /// Routes IFrameField callers through the public override, so they get the same base
        /// behaviour as direct callers.
        /// </summary>
        string IFrameField.Picture
        {
            get
            {
                return Picture;
            }
            set
            {
                Picture = value;
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the image alignment.")]
        [DefaultValue(PictureAlignment.MiddleCenter)]
        [PropertyCode(ClearFields.PictureAlignment)]
        [TypeConverter(typeof(EnumConverter<PictureAlignment>))]
        [Advanced]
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

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the image color mapping.")]
        [DefaultValue(PictureColor.Normal)]
        [PropertyCode(ClearFields.PictureColor)]
        [TypeConverter(typeof(EnumConverter<PictureColor>))]
        [Advanced, NewlookObsolete(true)]
        public PictureColor PictureColor
        {
            get { return (PictureColor)this["PictureColor"]; }
            set { this["PictureColor"] = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the image opacity (percent).")]
        [DefaultValue(100)]
        [PropertyCode(ClearFields.PictureOpacity)]
        [Advanced]
        public int PictureOpacity
        {
            get { return (int)this["PictureOpacity"]; }
            set { this["PictureOpacity"] = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the image quality.")]
        [DefaultValue(PictureQuality.Normal)]
        [PropertyCode(ClearFields.PictureQuality)]
        [TypeConverter(typeof(EnumConverter<PictureQuality>))]
        [Advanced, NewlookObsolete(true)]
        public PictureQuality PictureQuality
        {
            get { return (PictureQuality)this["PictureQuality"]; }
            set { this["PictureQuality"] = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the way in which a picture is sized.")]
        [DefaultValue(PictureSize.Clip)]
        [PropertyCode(ClearFields.PictureSize)]
        [TypeConverter(typeof(EnumConverter<PictureSize>))]
        [Advanced]
        public PictureSize PictureSize
        {
            get { return (PictureSize)this["PictureSize"]; }
            set { this["PictureSize"] = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the way in which a picture is tiled.")]
        [DefaultValue(PictureTile.None)]
        [PropertyCode(ClearFields.PictureTile)]
        [TypeConverter(typeof(EnumConverter<PictureTile>))]
        [Advanced, NewlookObsolete(true)]
        public PictureTile PictureTile
        {
            get { return (PictureTile)this["PictureTile"]; }
            set { this["PictureTile"] = value; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the frame visual style.")]
        [DefaultValue(FrameStyle.Flat)]
        [PropertyCode(ClearFields.Style)]
        [TypeConverter(typeof(EnumConverter<FrameStyle>))]
        public FrameStyle Style
        {
            get
            {
                return (FrameStyle)this["Style"];
            }
            set
            {
                this["Style"] = value;
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [DefaultValue(false)]
        [PropertyCode(ClearFields.TabStop)]
        [Advanced]
        public override bool TabStop
        {
            // Supplies TabStopDefault to the indexer together with the key, so the result depends
            // on the host field until a value is stored.
            get { return (bool)this["TabStop", TabStopDefault]; }
            set { this["TabStop"] = value; }
        }

        protected override bool TabStopDefault
        {
            get
            {
                // A frame whose host attribute is protected gets false here and is left out of
                // tabbing; an unprotected one gets true.
                return !HostField.HostAttribute.IsProtected;
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the text style of the control.")]
        [DefaultValue(TextStyle.None)]
        [PropertyCode(ClearFields.TextStyle)]
        [TypeConverter(typeof(EnumConverter<TextStyle>))]
        [Advanced]
        public TextStyle TextStyle
        {
            get
            {
                return (TextStyle)this["TextStyle"];
            }
            set
            {
                this["TextStyle"] = value;
            }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the control's tool-tip text.")]
        [DefaultValue("")]
        [PropertyCode(ClearFields.ToolTipText)]
        public string ToolTipText
        {
            get { return (string)this["ToolTipText"]; }
            set { this["ToolTipText"] = value; }
        }

        [PropertyCategory("Misc")]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.FrameField)]
        [PropertyCode(ClearFields.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type
        {
            get
            {
                // The type is fixed and has no setter, so every FrameField reports FrameField
                // whatever its HostField's type is.
                return ControlType.FrameField;
            }
        }


        [PropertyCategory("Misc")]
        [Description("Gets or sets a value which signals the controls keystroke mnemonic is embedded within the text.")]
        [DefaultValue(false)]
        [PropertyCode(ClearFields.UseMnemonic)]
        [Advanced]
        public bool UseMnemonic
        {
            get { return (bool)this["UseMnemonic"]; }
            set
            {
                // The value is stored before the Caption notification is raised, so listeners that
                // re-read Caption or the mnemonic see the new setting.
                this["UseMnemonic"] = value;
                // Raises a Caption change whenever UseMnemonic is assigned, even if the value is
                // the same, so anything bound to Caption is refreshed.
                OnPropertyChanged("Caption");
            }
        }

        bool IMnemonicFacet.UseMnemonic
        {
            get { return UseMnemonic; }
            set { UseMnemonic = value; }
        }

        char IMnemonicFacet.Mnemonic
        {
            get
            {
                // Returns the null character when mnemonics are off; otherwise the mnemonic comes
                // from GetMnemonic applied to the current Caption.
                return !UseMnemonic ? '\0' : GetMnemonic(Caption);
            }
        }

        public override Field Clone()
        {
            // Uses the single-argument constructor, so the clone starts with its own newly created
            // Frame HostField rather than this field's.
            var clone = new FrameField(Screen);
            // Copy runs after construction so the copied values replace those the new instance was
            // created with.
            clone.Copy(this);
            return clone;
        }

        internal override Size GetDefaultSize()
        {
            // A frame created without an explicit size gets 120 by 120 from this override.
            return new Size(120, 120);
        }

        public override DisplayCategory DisplayCategory
        {
            // Every frame reports the EXTENDED display category, whatever its property values.
            get { return DisplayCategory.EXTENDED; }
        }

        string IObjectMetaInfoAccessor.ObjectName
        {
            // The explicit interface member reads base.ObjectName, so any ObjectName member hidden
            // in a derived class is bypassed here.
            get { return base.ObjectName; }
        }
    }
}
