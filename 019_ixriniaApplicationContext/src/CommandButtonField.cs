using System;
using System.ComponentModel;
using System.Drawing;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Communications;

namespace ixrinia.ApplicationContext;

[ObjectClass(ObjectClass.ButtonControl)]
[ControlType(ControlType.Button, true)]
[ControlDesigner("CommandButtonControlDesigner")]
[DefaultProperty("Caption")]
public sealed class CommandButtonField : Field, ICommandButtonField
{
	public CommandButtonField(Screen screen)
		: this(screen, new HostField(screen.HostScreen) { Type = FieldType.Button, Class = FieldClass.ControlButton })
	{
	}

	public CommandButtonField(Screen screen, HostField hostField)
		: base(screen, hostField)
	{
	}

	/// <summary>
	/// Gets or sets the text alignment.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the text alignment.")]
	[DefaultValue(Alignment.Center)]
	[PropertyCode(FieldPropertyCodes.HorizontalAlignment)]
	[TypeConverter(typeof(EnumConverter<Alignment>))]
	public new Alignment Alignment
	{
		get { return (Alignment)this["Alignment"]; }
		set { this["Alignment"] = value; }
	}

	[Browsable(true)]
	public override string AlignToGridColumn
	{
		get { return base.AlignToGridColumn; }
		set { base.AlignToGridColumn = value; }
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
			// A link button always paints with the screen's background color. A value set here is
			// stored, but it is not returned while the button is a link.
			if (IsHyperlink) return Screen.BackColor;
			return base.BackColor;
		}
		set { base.BackColor = value; }
	}

	/// <summary>
	/// Gets or sets a style which determines if the control's background is transparent or opaque.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets a style which determines if the control's background is transparent or opaque.")]
	[PropertyCode(FieldPropertyCodes.BackStyle)]
	[Advanced]
	[NewlookObsolete]
	[TypeConverter(typeof(EnumConverter<BackStyle>))]
	public override BackStyle BackStyle
	{
		get { return BackStyleDefault; }
		set { base.BackStyle = value; }
	}

	public override BackStyle BackStyleDefault
	{
		get
		{
			return BackStyle.Opaque;
		}
	}

	/// <summary>
	/// Determines whether the caption of the control blinks.
	/// </summary>
	[PropertyCategory("Behaviour")]
	[Description("Determines whether the caption of the control blinks.")]
	[DefaultValue(false)]
	[PropertyCode(FieldPropertyCodes.FlashReverse)]
	[Advanced]
	public bool Blink
	{
		get { return (bool)this["Blink"]; }
		set { this["Blink"] = value; }
	}

	/// <summary>
	/// Gets or sets the control's border color.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the control's border color.")]
	[DefaultValue(0)]
	[TypeConverter(typeof(LookColorConverter))]
	[PropertyCode(FieldPropertyCodes.BorderColor)]
	[Advanced]
	[SupportedSkin(Skins.XP)]
	public LookColor BorderColor
	{
		// Reads the stored color, or BorderColorDefault when none is stored.
		get { return (LookColor)this["BorderColor", BorderColorDefault]; }
		set { this["BorderColor"] = value; }
	}

	/// <summary>
	/// Gets or sets the control's border style.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the control's border style.")]
	[DefaultValue(BorderStyle.Raised)]
	[PropertyCode(FieldPropertyCodes.BorderStyle)]
	[TypeConverter(typeof(EnumConverter<BorderStyle>))]
	[Advanced]
	[SupportedSkin(Skins.XP)]
	public BorderStyle BorderStyle
	{
		get { return (BorderStyle)this["BorderStyle", BorderStyleDefault]; }
		set { this["BorderStyle"] = value; }
	}

	private BorderStyle BorderStyleDefault
	{
		// Link buttons default to having no border, and all other buttons default to a raised
		// border.
		get { return IsHyperlink ? BorderStyle.None : BorderStyle.Raised; }
	}

	/// <summary>
	/// Gets or sets the width (thickness) of the control's border.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the width (thickness) of the control's border.")]
	[DefaultValue(2)]
	[PropertyCode(FieldPropertyCodes.BorderWidth)]
	[Advanced]
	[SupportedSkin(Skins.XP)]
	public int BorderWidth
	{
		get { return (int)this["BorderWidth"]; }
		// Negative widths are stored as their magnitude, so -3 becomes 3. Math.Abs throws
		// OverflowException for int.MinValue.
		set { this["BorderWidth"] = Math.Abs(value); }
	}

	/// <summary>
	/// Gets or sets the control used as the buddy control.
	/// </summary>
	[PropertyCategory("Buddy")]
	[Description("Gets or sets the control used as the buddy control.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.LinkName)]
	[PropertyEditor("BuddyControlPropertyEditor")]
	public override string BuddyControl
	{
		// An explicitly stored name always takes precedence over the derived buddy reference.
		get { return (string)this["BuddyControl", BuddyControlDefault]; }
		set { base.BuddyControl = value; }
	}
	/// <summary>
	/// The explicit interface members pass through the public properties, so callers using the
	/// interface get the same prompt and link defaults.
	/// </summary>
	string IBuddyFacet.BuddyControl
	{
		get { return BuddyControl; }
		set { BuddyControl = value; }
	}

	private string BuddyControlDefault
	{
		// A link button names itself as its own buddy, while other buttons name the field held in
		// Link. Either way this is only the fallback used when no BuddyControl value has been
		// stored.
		get { return IsHyperlink ? MakeBuddy(this) : MakeBuddy(Link); }
	}

	/// <summary>
	/// Gets or sets the AID key to be sent from the buddy control.
	/// </summary>
	[PropertyCategory("Buddy")]
	[Description("Gets or sets the AID key to be sent from the buddy control.")]
	[DefaultValue(HostKey.None)]
	[PropertyCode(FieldPropertyCodes.LinkEndKey)]
	[TypeConverter(typeof(EnumConverter<HostKey>))]
	public HostKey BuddyKey
	{
		get { return (HostKey)this["BuddyKey", BuddyKeyDefault]; }
		set { this["BuddyKey"] = value; }
	}

	private HostKey BuddyKeyDefault
	{
		// Unless a BuddyKey is stored, the key sent is the host field's own key, converted to
		// HostKey.
		get { return ValueConverter.ToEnum<HostKey>(HostField.Key); }
	}

	/// <summary>
	/// Gets or sets the property of the buddy control that is to be modified.
	/// </summary>
	[PropertyCategory("Buddy")]
	[Description("Gets or sets the property of the buddy control that is to be modified.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.LinkProperty)]
	public override string BuddyProperty
	{
		// A prompt button reads its buddy property through GetText, with the repository's
		// prompt-button option as the fallback argument. The per-field "BuddyProperty" entry is
		// not read on this path.
		get { return IsPrompt ? GetText<FieldPropertyCodes>(FieldPropertyCodes.LinkProperty, ((PromptButtonOptions)Screen.Repository.PromptButtons).BuddyProperty) : (string)this["BuddyProperty"]; }
		set { base.BuddyProperty = value; }
	}
	/// <summary>
	/// Routed through the public property so that prompt buttons resolve the value the same way
	/// here.
	/// </summary>
	string IBuddyFacet.BuddyProperty
	{
		get { return BuddyProperty; }
		set { BuddyProperty = value; }
	}

	/// <summary>
	/// Gets or sets the value that is to be used to modify the buddy control.
	/// </summary>
	[PropertyCategory("Buddy")]
	[Description("Gets or sets the value that is to be used to modify the buddy control.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.LinkValue)]
	public string BuddyValue
	{
		// Same rule as BuddyProperty: prompt buttons take the value from GetText with the
		// repository option passed in, and the stored "BuddyValue" entry is read only for other
		// buttons.
		get { return IsPrompt ? GetText<FieldPropertyCodes>(FieldPropertyCodes.LinkValue, ((PromptButtonOptions)Screen.Repository.PromptButtons).BuddyValue) : (string)this["BuddyValue"]; }
		set { this["BuddyValue"] = value; }
	}

	/// <summary>
	/// Gets or sets the caption (text) of the control.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the caption (text) of the control.")]
	[DefaultValue("Caption")]
	[PropertyCode(FieldPropertyCodes.Caption)]
	public override string Caption
	{
		// Prompt buttons resolve their caption from GetText, with the repository's button caption
		// as the fallback argument. Other buttons use the stored caption.
		get { return IsPrompt ? GetText<FieldPropertyCodes>(FieldPropertyCodes.Caption, ((PromptButtonOptions)Screen.Repository.PromptButtons).ButtonCaption) : base.Caption; }
		set
		{
			base.Caption = value;
			// Summary is announced as changed only when Name is null or empty.
			if (String.IsNullOrEmpty(Name)) OnPropertyChanged("Summary");
		}
	}
	/// <summary>
	/// Routed through the public property so that prompt captions and the Summary notification
	/// apply here too.
	/// </summary>
	string ICaptionFacet.Caption
	{
		get { return Caption; }
		set { Caption = value; }
	}

	/// <summary>
	/// Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and 
	/// character set.
	/// </summary>
	[PropertyCategory("Font")]
	[Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
	[PropertyCode(FieldPropertyCodes.Ccsid)]
	[PropertyEditor("CCSIDPropertyEditor")]
	[Advanced]
	public override int CCSID
	{
		get { return base.CCSID; }
		set { base.CCSID = value; }
	}

	/// <summary>
	/// Gets or sets the image file name to be shown when the control is disabled.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the image file name to be shown when the control is disabled.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.DisabledPicture)]
	[Advanced]
	[PropertyEditor("ImageFilePropertyEditor")]
	public string DisabledPicture
	{
		// Quotes around URL values are removed on every read, whatever form was stored.
		get { return ((string)this["DisabledPicture"]).TrimQuotesFromUrls(); }
		set { this["DisabledPicture"] = value; }
	}

	/// <summary>
	/// Gets or sets the image file name to be shown when the button is pressed.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the image file name to be shown when the button is pressed.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.UpPicture)]
	[Advanced]
	[PropertyEditor("ImageFilePropertyEditor")]
	public string DownPicture
	{
		// Quotes around URL values are removed on read, the same as for the other picture
		// properties.
		get { return ((string)this["DownPicture"]).TrimQuotesFromUrls(); }
		set { this["DownPicture"] = value; }
	}

	/// <summary>
	/// Gets or sets a value which determines if text should be shown in a bold font.
	/// </summary>
	[PropertyCategory("Font")]
	[Description("Gets or sets a value which determines if text should be shown in a bold font.")]
	[DefaultValue(false)]
	[PropertyCode(FieldPropertyCodes.Bold)]
	public override bool FontBold
	{
		get { return base.FontBold; }
		set { base.FontBold = value; }
	}

	/// <summary>
	/// Gets or sets a value which determines if text should be shown with an italic style.
	/// </summary>
	[PropertyCategory("Font")]
	[Description("Gets or sets a value which determines if text should be shown with an italic style.")]
	[DefaultValue(false)]
	[PropertyCode(FieldPropertyCodes.Italic)]
	public override bool FontItalic
	{
		get { return base.FontItalic; }
		set { base.FontItalic = value; }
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
		get { return base.FontName; }
		set { base.FontName = value; }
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
		get { return base.FontSize; }
		set { base.FontSize = value; }
	}

	/// <summary>
	/// Gets or sets a value which determines if text should be shown underlined.
	/// </summary>
	[PropertyCategory("Font")]
	[Description("Gets or sets a value which determines if text should be shown underlined.")]
	[DefaultValue(false)]
	[PropertyCode(FieldPropertyCodes.Underline)]
	public override bool FontUnderline
	{
		get { return base.FontUnderline; }
		set { base.FontUnderline = value; }
	}

	/// <summary>
	/// Gets or sets the foreground (text) color of the control.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the foreground (text) color of the control.")]
	[DefaultValue(2147483666L)]
	[TypeConverter(typeof(LookColorConverter))]
	[PropertyCode(FieldPropertyCodes.ForegroundColor)]
	public LookColor ForeColor
	{
		// Reads the stored color, or ForeColorDefault when none is stored.
		get { return (LookColor)this["ForeColor", ForeColorDefault]; }
		set { this["ForeColor"] = value; }
	}

	/// <summary>
	/// Gets or sets a value which specfies the start of a group of controls.
	/// </summary>
	[PropertyCategory("Behaviour")]
	[Description("Gets or sets a value which specfies the start of a group of controls.")]
	[DefaultValue(false)]
	[PropertyCode(FieldPropertyCodes.GroupStart)]
	[Advanced]
	[NewlookObsolete]
	public bool GroupStart
	{
		get { return (bool)this["GroupStart"]; }
		set { this["GroupStart"] = value; }
	}

	/// <summary>
	/// Gets or sets the foreground (text) color of the control when the mouse is over the control.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the foreground (text) color of the control when the mouse is over the control.")]
	[DefaultValue(16711680)]
	[TypeConverter(typeof(LookColorConverter))]
	[PropertyCode(FieldPropertyCodes.HoverColor)]
	[Advanced]
	[SupportedSkin(Skins.XP)]
	public LookColor HoverColor
	{
		// Reads the stored color, or HoverColorDefault when none is stored.
		get { return (LookColor)this["HoverColor", HoverColorDefault]; }
		set { this["HoverColor"] = value; }
	}

	/// <summary>
	/// Gets or sets the image file name to be shown when the button is pressed.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the image file name to be shown when the button is pressed.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.HoverPicture)]
	[Advanced]
	[PropertyEditor("ImageFilePropertyEditor")]
	public string HoverPicture
	{
		// Quotes around URL values are removed on read, the same as for the other picture
		// properties.
		get { return ((string)this["HoverPicture"]).TrimQuotesFromUrls(); }
		set { this["HoverPicture"] = value; }
	}

	/// <summary>
	/// Gets a value which determines if the control represents a link button field on the host screen.
	/// </summary>
	[Browsable(false)]
	public bool IsHyperlink
	{
		// The host field class alone decides link behavior. A field cannot be both a link button
		// and a prompt button, because each check compares against a single class.
		get { return HostField.Class == FieldClass.ControlLinkButton; }
	}

	/// <summary>
	/// Gets a value which determines if the control represents a prompt button field on the host screen.
	/// </summary>
	[Browsable(false)]
	public bool IsPrompt
	{
		// Prompt-button state also drives Caption, BuddyProperty, BuddyValue, Picture, TabStop and
		// TakeFocusOnClick.
		get { return HostField.Class == FieldClass.PromptButton; }
	}

	/// <summary>
	/// Gets or sets the color wtihin a bitmap that should be treated as transparent.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the color wtihin a bitmap that should be treated as transparent.")]
	[DefaultValue(0)]
	[TypeConverter(typeof(LookColorConverter))]
	[PropertyCode(FieldPropertyCodes.MaskColor)]
	[Advanced]
	[NewlookObsolete]
	public LookColor MaskColor
	{
		get { return (LookColor)this["MaskColor", MaskColorDefault]; }
		set { this["MaskColor"] = value; }
	}

	/// <summary>
	/// Gets or sets the name of the macro or script to be run when the Click event occurs.
	/// </summary>
	[PropertyCategory("Events")]
	[Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.OnClick)]
	public string OnClick
	{
		get { return (string)this["OnClick"]; }
		set { this["OnClick"] = value; }
	}

	/// <summary>
	/// Gets or sets the name of the macro or script to be run when the GotFocus event occurs.
	/// </summary>
	[PropertyCategory("Events")]
	[Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.OnGotFocus)]
	[Advanced]
	[SupportedProduct(SupportedProduct.IntegratedWindows)]
	public string OnGotFocus
	{
		get { return (string)this["OnGotFocus"]; }
		set { this["OnGotFocus"] = value; }
	}

	/// <summary>
	/// Gets or sets the name of the macro or script to be run when the LostFocus event occurs.
	/// </summary>
	[PropertyCategory("Events")]
	[Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.OnLostFocus)]
	[Advanced]
	[SupportedProduct(SupportedProduct.IntegratedWindows)]
	public string OnLostFocus
	{
		get { return (string)this["OnLostFocus"]; }
		set { this["OnLostFocus"] = value; }
	}

	/// <summary>
	/// Gets or sets the name of the macro or script to be run when the MouseEnter event occurs.
	/// </summary>
	[PropertyCategory("Events")]
	[Description("Gets or sets the name of the macro or script to be run when the MouseEnter event occurs.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.OnMouseEnter)]
	[Advanced]
	[SupportedProduct(SupportedProduct.IntegratedWindows)]
	public string OnMouseEnter
	{
		get { return (string)this["OnMouseEnter"]; }
		set { this["OnMouseEnter"] = value; }
	}

	/// <summary>
	/// Gets or sets the name of the macro or script to be run when the MouseExit event occurs.
	/// </summary>
	[PropertyCategory("Events")]
	[Description("Gets or sets the name of the macro or script to be run when the MouseExit event occurs.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.OnMouseExit)]
	[Advanced]
	[SupportedProduct(SupportedProduct.IntegratedWindows)]
	public string OnMouseExit
	{
		get { return (string)this["OnMouseExit"]; }
		set { this["OnMouseExit"] = value; }
	}

	/// <summary>
	/// Gets or sets the image file name.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the image file name.")]
	[DefaultValue("")]
	[PropertyCode(FieldPropertyCodes.Picture)]
	[PropertyEditor("ImageFilePropertyEditor")]
	public override string Picture
	{
		get { return base.Picture; }
		set { base.Picture = value; }
	}
	/// <summary>
	/// Routed through the public property so that any override behavior of Picture applies to
	/// interface callers too.
	/// </summary>
	string ICommandButtonField.Picture
	{
		get { return Picture; }
		set { Picture = value; }
	}

	public override string PictureDefault
	{
		get
		{
			// Only prompt and link buttons have a default picture; plain command buttons default
			// to none.
			if (IsPrompt) return PicturePromptButtonDefault;
			if (IsHyperlink) return PictureHyperlinkDefault;
			return String.Empty;
		}
	}

	public string PictureHyperlinkDefault
	{
		get
		{
			// A link button with a caption shows just the text. Only a link with an empty caption
			// gets the built-in link image.
			if (!String.IsNullOrEmpty(Caption)) return String.Empty;
			return HyperlinkButtonImageConstant;
		}
	}
	public const string HyperlinkButtonImageConstant = "Images/Link.svg";

	public string PicturePromptButtonDefault
	{
		get
		{
			// The image set in the repository's prompt-button options wins over everything, even
			// when the button has a caption.
			var repo = Screen.Repository;
			if (!String.IsNullOrEmpty(((PromptButtonOptions)repo.PromptButtons).ButtonImage)) return ((PromptButtonOptions)repo.PromptButtons).ButtonImage;
			// The built-in search image is a fallback only under the "Classic" skin; other skins
			// fall back to no picture.
			String defaultPicture = Screen.Settings.Display.Skin == "Classic" ? PromptButtonImageConstant : String.Empty;
			// When there is a caption, no fallback image is used, so the caption is never drawn
			// over a default icon.
			if (!String.IsNullOrEmpty(Caption)) return String.Empty;
			return defaultPicture;
		}
	}
	public const string PromptButtonImageConstant = "Images/Search.svg";

	/// <summary>
	/// Gets or sets the image alignment.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the image alignment.")]
	[DefaultValue(ButtonPictureAlignment.Center)]
	[PropertyCode(FieldPropertyCodes.PictureAlignment)]
	[PropertyEditor("PictureAlignmentPropertyEditor")]
	[TypeConverter(typeof(EnumConverter<ButtonPictureAlignment>))]
	[Advanced]
	public ButtonPictureAlignment PictureAlignment
	{
		get { return (ButtonPictureAlignment)this["PictureAlignment"]; }
		set { this["PictureAlignment"] = value; }
	}

	/// <summary>
	/// Gets or sets the image color mapping.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the image color mapping.")]
	[DefaultValue(PictureColor.Default)]
	[PropertyCode(FieldPropertyCodes.FloodColor)]
	[TypeConverter(typeof(EnumConverter<PictureColor>))]
	[Advanced]
	[NewlookObsolete]
	public PictureColor PictureColor
	{
		get { return (PictureColor)this["PictureColor"]; }
		set { this["PictureColor"] = value; }
	}

	/// <summary>
	/// Gets or sets the image opacity (percent).
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the image opacity (percent).")]
	[DefaultValue(100)]
	[PropertyCode(FieldPropertyCodes.PictureOpacity)]
	[PropertyTypeCode(PropertyTypeCode.Percentage)]
	[Advanced]
	public int PictureOpacity
	{
		get { return (int)this["PictureOpacity"]; }
		set { this["PictureOpacity"] = value; }
	}

	/// <summary>
	/// Gets or sets the image quality.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the image quality.")]
	[DefaultValue(PictureQuality.Default)]
	[PropertyCode(FieldPropertyCodes.PictureQuality)]
	[TypeConverter(typeof(EnumConverter<PictureQuality>))]
	[Advanced]
	[NewlookObsolete]
	public PictureQuality PictureQuality
	{
		get { return (PictureQuality)this["PictureQuality"]; }
		set { this["PictureQuality"] = value; }
	}

	/// <summary>
	/// Gets or sets the way in which a picture is sized.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the way in which a picture is sized.")]
	[DefaultValue(PictureSize.Normal)]
	[PropertyCode(FieldPropertyCodes.PictureSize)]
	[TypeConverter(typeof(EnumConverter<PictureSize>))]
	[Advanced]
	public PictureSize PictureSize
	{
		get { return (PictureSize)this["PictureSize"]; }
		set { this["PictureSize"] = value; }
	}

	/// <summary>
	/// Gets or sets the way in which a picture is tiled.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the way in which a picture is tiled.")]
	[DefaultValue(PictureTile.None)]
	[PropertyCode(FieldPropertyCodes.PictureTile)]
	[TypeConverter(typeof(EnumConverter<PictureTile>))]
	[Advanced]
	[NewlookObsolete]
	public PictureTile PictureTile
	{
		get { return (PictureTile)this["PictureTile"]; }
		set { this["PictureTile"] = value; }
	}

	/// <summary>
	/// Gets or sets a value which determines whether the Tab key can be used to set focus to the control.
	/// </summary>
	[PropertyCategory("Behaviour")]
	[Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
	[DefaultValue(false)]
	[PropertyCode(FieldPropertyCodes.TabStop)]
	[Advanced]
	public override bool TabStop
	{
		get { return (bool)this["TabStop", TabStopDefault]; }
		set { this["TabStop"] = value; }
	}

	protected override bool TabStopDefault
	{
		// Prompt buttons default to not being tab stops, and every other button defaults to being
		// one. A stored TabStop value overrides this default.
		get { return !IsPrompt; }
	}

	/// <summary>
	/// Gets or sets a value which specifies if the control will receive focus when the user clicks on it.
	/// </summary>
	[PropertyCategory("Behaviour")]
	[Description("Gets or sets a value which specifies if the control will receive focus when the user clicks on it.")]
	[DefaultValue(false)]
	[PropertyCode(FieldPropertyCodes.TakeFocusOnClick)]
	[Advanced]
	public bool TakeFocusOnClick
	{
		// A prompt button always takes focus on click. The setter still stores the value, but for
		// prompt buttons the getter ignores it.
		get { return IsPrompt ? true : (bool)this["TakeFocusOnClick"]; }
		set { this["TakeFocusOnClick"] = value; }
	}

	/// <summary>
	/// Gets or sets the text style of the control.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets the text style of the control.")]
	[DefaultValue(TextStyle.Flat)]
	[PropertyCode(FieldPropertyCodes.TextStyle)]
	[TypeConverter(typeof(EnumConverter<TextStyle>))]
	[Advanced]
	public TextStyle TextStyle
	{
		get { return (TextStyle)this["TextStyle"]; }
		set { this["TextStyle"] = value; }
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
		get { return (string)this["ToolTipText"]; }
		set { this["ToolTipText"] = value; }
	}

	/// <summary>
	/// Gets the control's type.
	/// </summary>
	[PropertyCategory("Misc")]
	[Description("Gets the control's type.")]
	[DefaultValue(ControlType.Button)]
	[PropertyCode(FieldPropertyCodes.Type)]
	[TypeConverter(typeof(EnumConverter<FieldType>))]
	[Advanced]
	public override ControlType Type
	{
		// The type is fixed at Button, whatever the class of the host field.
		get { return ControlType.Button; }
	}

	/// <summary>
	/// Gets or sets a value which determines whether the HoverColor property should be used.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets a value which determines whether the HoverColor property should be used.")]
	[DefaultValue(false)]
	[PropertyCode(FieldPropertyCodes.UseHoverColor)]
	[Advanced]
	[SupportedSkin(Skins.XP)]
	public bool UseHoverColor
	{
		get { return (bool)this["UseHoverColor"]; }
		set { this["UseHoverColor"] = value; }
	}

	/// <summary>
	/// Gets or sets a value which determines whether the MaskColor property should be used.
	/// </summary>
	[PropertyCategory("Appearance")]
	[Description("Gets or sets a value which determines whether the MaskColor property should be used.")]
	[DefaultValue(true)]
	[PropertyCode(FieldPropertyCodes.UseMaskColor)]
	[Advanced]
	[NewlookObsolete]
	public bool UseMaskColor
	{
		get { return (bool)this["UseMaskColor"]; }
		set { this["UseMaskColor"] = value; }
	}

	/// <summary>
	/// Gets or sets a value which signals the controls keystroke mnemonic is embedded within the text.
	/// </summary>
	[PropertyCategory("Misc")]
	[Description("Gets or sets a value which signals the controls keystroke mnemonic is embedded within the text.")]
	[DefaultValue(false)]
	[PropertyCode(FieldPropertyCodes.UseMnemonic)]
	[Advanced]
	public bool UseMnemonic
	{
		get { return (bool)this["UseMnemonic", UseMnemonicDefault]; }
		set
		{
			this["UseMnemonic"] = value;
			// Whether the mnemonic is used changes how the caption is shown, so listeners of
			// Caption are told to refresh as well.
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
		// '\0' means there is no mnemonic. It is returned whenever UseMnemonic is false, whatever
		// the caption holds.
		get { return UseMnemonic ? GetMnemonic(Caption) : '\0'; }
	}

	[Browsable(true)]
	public override bool UseSecondaryColor
	{
		get { return base.UseSecondaryColor; }
		set { base.UseSecondaryColor = value; }
	}

	/// <summary>
	/// Gets or sets a value which turns on word-wrapping.
	/// </summary>
	[PropertyCategory("Misc")]
	[Description("Gets or sets a value which turns on word-wrapping.")]
	[DefaultValue(true)]
	[PropertyCode(FieldPropertyCodes.WordWrap)]
	[Advanced]
	public bool WordWrap
	{
		get { return (bool)this["WordWrap"]; }
		set { this["WordWrap"] = value; }
	}

	public override Field Clone()
	{
		// The clone starts from a fresh button on the same screen, and Copy then brings over the
		// state of this button.
		var clone = new CommandButtonField(Screen);
		clone.Copy(this);
		return clone;
	}

	public override DisplayCategory DisplayCategory
	{
		get { return DisplayCategory.EXTENDED; }
	}

	internal override Size GetDefaultSize()
	{
		// This is the size, 79 by 23, given to a newly placed button before any sizing by the
		// user.
		return new Size(79, 23);
	}

	/// <summary>
	/// Invokes the control's click event.
	/// </summary>
	public TriggerResult Click()
	{
		// Starting from Success means a button with no OnClick script still passes its value to
		// the buddy control and still bubbles the click.
		var result = TriggerResult.Success;
		if (!String.IsNullOrEmpty(OnClick))
		{
			result = TriggerEvent("OnClick", OnClick);
		}
		// The buddy value is pushed only when the script succeeded, or when there was no script; a
		// failed script leaves the buddy control untouched.
		if (result == TriggerResult.Success)
		{
			SetBuddyValue();
		}
		// The click is always bubbled, even on failure, and carries the script's result so
		// handlers further up can tell what happened.
		BubbleClickEvent(result);
		return result;
	}

	/// <summary>
	/// Raises the got-focus event.
	/// </summary>
	public void GotFocus()
	{
		if (!String.IsNullOrEmpty(OnGotFocus))
		{
			TriggerEvent("OnGotFocus", OnGotFocus);
		}
	}

	/// <summary>
	/// Raises the lost-focus event.
	/// </summary>
	public void LostFocus()
	{
		if (!String.IsNullOrEmpty(OnLostFocus))
		{
			TriggerEvent("OnLostFocus", OnLostFocus);
		}
	}

	/// <summary>
	/// Raises the mouse-enter event.
	/// </summary>
	public void MouseEnter()
	{
		if (!String.IsNullOrEmpty(OnMouseEnter))
		{
			TriggerEvent("OnMouseEnter", OnMouseEnter);
		}
	}

	/// <summary>
	/// Raises the mouse-exit event.
	/// </summary>
	public void MouseExit()
	{
		if (!String.IsNullOrEmpty(OnMouseExit))
		{
			TriggerEvent("OnMouseExit", OnMouseExit);
		}
	}

	/// <summary>
	/// Interface callers reach the same SetBuddyValue that Click uses.
	/// </summary>
	void IBuddyFacet.SetBuddyValue()
	{
		SetBuddyValue();
	}

	/// <summary>
	/// Returns a reference to the control: its Name when that holds non-blank text, otherwise its
	/// 1-based host position as "row,column". A null link yields an empty string.
	/// </summary>
	private string MakeBuddy(Field link)
	{
		if (link == null) return String.Empty;
		if (!String.IsNullOrWhiteSpace(link.Name)) return link.Name;
		// Out positions are zero-based, so OutRow 4 and OutColumn 9 give "5,10".
		return String.Format("{0},{1}", link.HostField.OutRow + 1, link.HostField.OutColumn + 1);
	}

	string IObjectMetaInfoAccessor.ObjectName
	{
		get { return base.ObjectName; }
	}
}
