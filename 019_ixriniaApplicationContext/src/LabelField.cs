/*
 * Represents a recognized or added host-screen field as a Label control and exposes its display,
 * buddy, font, color, event and variable settings as designer properties. Most properties are
 * stored through the base class's string-keyed indexer, and the indexer is given a fallback that
 * is derived from the host field's recognized type, class and attributes or from screen settings.
 * An AllowHtml entry in the application settings is read once per process and takes precedence
 * over the product-version rule for the HTML default. Changes to layout-related properties also
 * raise notifications for IsFixedWidth and Width, because both are computed from those properties.
 * The event methods run the configured script names through TriggerEvent, and Click also handles
 * hyperlinks, the buddy value and bubbling to the parent.
 */
namespace ixrinia.ApplicationContext
{
	using ixrinia.Configuration;
	using ixrinia.Fields;
	using ixrinia.Fields.Interfaces;
	using ixrinia.Objects;
	using ixrinia.Recognition;
	using ixrinia.Runtime;
	using ixrinia.Utilities;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Configuration;
	using System.Drawing;
	using System.Reflection;
	using ixrinia.Communications;

	/// <summary>
	/// The label control is backed by a HostField, which supplies the defaults for many of its
	/// properties, while explicitly set values are kept in the base Field's property store.
	/// </summary>
	[System.Serializable, DefaultProperty("Caption"), ObjectClass(ObjectClass.Field), ControlType(ControlType.Label, true), ControlDesigner("LabelControlDesigner")]
	public class LabelField : Field, ILabelField, IExtendedBuddyFacet, IFontFacet, IColorsFacet, IBackColorFacet, ICaptionFacet, IVariableFacet, IMnemonicFacet
	{
		/// <summary>
		/// Holds the process-wide AllowHtml default from the application settings; it stays null
		/// when the setting is absent or TryGetBoolean rejects it, and the per-screen version rule
		/// then applies.
		/// </summary>
		private static bool? s_AllowHtmlDefault;

		/// <summary>
		/// Runs once, the first time LabelField is used, so the AllowHtml setting is read a single
		/// time per process and later changes to the config file are not seen.
		/// </summary>
		static LabelField()
		{
			if (null != Assembly.GetEntryAssembly())
			{
				ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly()?.Location);
			}
			// AppSettings is read on every path, even when there is no entry assembly, as can
			// happen in some hosted or test runners.
			LoadFromAppConfig(ConfigurationManager.AppSettings);
		}

		/// <summary>
		/// Only a successful boolean parse overwrites the cached default, so a malformed value
		/// behaves as if the key were missing.
		/// </summary>
		private static void LoadFromAppConfig(NameValueCollection nameValueCollection)
		{
			if (nameValueCollection.TryGetBoolean("AllowHtml", out bool allowHtml))
			{
				s_AllowHtmlDefault = allowHtml;
			}
		}

		/// <summary>
		/// Creates a label that has no recognized counterpart: a new Constant host field on the
		/// screen's host screen, classed as Label after the chained constructor has run.
		/// </summary>
		public LabelField(Screen screen) : this(screen, new HostField(screen.HostScreen) { Type = FieldType.Constant })
		{
			this.HostField.Class = ixrinia.Repository.Interfaces.FieldClass.Label;
		}

		/// <summary>
		/// Wraps an existing host field, typically one found by recognition, without changing its
		/// type or class.
		/// </summary>
		public LabelField(Screen screen, HostField hostField) : base(screen, hostField) { }

		/// Alignment facet

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.Alignment)]
		[TypeConverter(typeof(EnumConverter<Alignment>))]
		[Description("Gets or sets the text alignment.")]
		[DefaultValue(Alignment.Left)]
		public Alignment Alignment
		{
			set
			{
				// Compares against the computed getter value, so assigning the alignment that
				// recognition would already derive stores nothing, and the field keeps following
				// the host field.
				if (value != this.Alignment)
				{
					this["Alignment"] = value;
				}
			}
			get
			{
				// A missing stored value comes back as -1 and falls to the default branch, as does
				// any number that is not one of the listed alignments.
				var value = this.GetShort(FieldPropertyCodes.Alignment, -1);
				switch (value) // explicitly evaluate alignment specified properties
				{
					case (short)Alignment.NotSpecified:
						value = (short)Alignment.NotSpecified;
						break;
					case (short)Alignment.Center:
						value = (short)Alignment.Center;
						break;
					case (short)Alignment.Right:
						value = (short)Alignment.Right;
						break;
					case (short)Alignment.Auto:
						value = (short)Alignment.Auto;
						break;
					case (short)Alignment.Left:
						value = (short)Alignment.Left;
						break;
					case (short)Alignment.Wide:
						value = (short)Alignment.Wide;
						break;
					case (short)Alignment.Justify:
						value = (short)Alignment.Justify;
						break;
					case (short)Alignment.AutoWide:
						value = (short)Alignment.AutoWide;
						break;
					case (short)Alignment.Column:
						value = (short)Alignment.Column;
						break;
					case (short)Alignment.Distributed:
						value = (short)Alignment.Distributed;
						break;
					default: // implicitly evaluate alignment default for label controls from recognition info
						// A numeric host field is aligned Auto only when Validate.IsNumber accepts
						// its visible text using this screen's decimal and digit-grouping symbols;
						// numeric fields showing non-numeric text fall through to the format-word
						// checks.
						if (HostField.IsNumeric && Validate.IsNumber(HostField.VisibleText, this.Screen.DecimalSymbol, this.Screen.DigitGroupingSymbol))
						{
							value = (short)Alignment.Auto; // Right
						}
						else if (HostField.FieldFormatWord.IsRightAligned)
						{
							// A right-aligned format word maps to Justify rather than Right.
							value = (short)Alignment.Justify;
						}
						else
						{
							value = (short)Alignment.Left;
						}
						break;
				}
				// Every path leaves value at a listed Alignment member, so the conversion receives
				// only defined enum values.
				return ValueConverter.ToEnum<Alignment>(value);
			}
		}

		[System.ComponentModel.Browsable(true)]
		public override string AlignToGridColumn
		{
			set
			{
				base.AlignToGridColumn = value;
			}
			get
			{
				return base.AlignToGridColumn;
			}
		}

		/// Appearance facet

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.AllowHtml)]
		[SupportedProduct(SupportedProduct.Enterprise)]
		[Description("Gets or sets a value which allows the Label to have HTML.")]
		public bool AllowHtml
		{
			set { this["AllowHtml"] = value; }
			// The fallback comes from AllowHtmlDefault, so an unset label follows the app setting
			// first and then the product version.
			get { return (bool)this["AllowHtml", this.AllowHtmlDefault]; }
		}

		/// <summary>
		/// The configured app setting wins; otherwise the screen's OverrideVersion is used, and
		/// only when that is null is ProductVersion parsed, which throws if that string is null or
		/// not a valid version.
		/// </summary>
		public bool AllowHtmlDefault
		{
			get
			{
				if (s_AllowHtmlDefault.HasValue)
				{
					return s_AllowHtmlDefault.Value;
				}
				if (this.Screen.OverrideVersion == null)
				{
					return VersionHelper.IsEarlierThanVersion103(System.Version.Parse(this.Screen.ProductVersion));
				}
				else
				{
					return VersionHelper.IsEarlierThanVersion103(this.Screen.OverrideVersion);
				}
			}
		}

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.BackColor)]
		[TypeConverter(typeof(LookColorConverter))]
		[Description("Gets or sets the background color of the control.")]
		[DefaultValue(16777215)]
		public override LookColor BackColor
		{
			set { base.BackColor = value; }
			get
			{
				// Applies only while BackColor has not been set explicitly: Output-class labels on
				// screens that show output borders get the system window color, so they look like
				// boxed fields.
				if (!this.IsSet(FieldPropertyCodes.BackColor) && this.Class == ixrinia.Repository.Interfaces.FieldClass.Output && this.Screen.ShowOutputBorders)
				{
					return new LookColor(ixrinia.Utilities.SystemColors.Window);
				}
				return base.BackColor;
			}
		}

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.BackStyle)]
		[TypeConverter(typeof(EnumConverter<BackStyle>))]
		[Description("Gets or sets a style which determines if the control's background is transparent or opaque.")]
		[Advanced]
		public override BackStyle BackStyle
		{
			set { base.BackStyle = value; }
			get
			{
				// Goes with the BackColor rule above: the same unset Output-class labels become
				// Opaque, so the window color is actually painted.
				if (!this.IsSet(FieldPropertyCodes.BackStyle) && this.Class == ixrinia.Repository.Interfaces.FieldClass.Output && this.Screen.ShowOutputBorders)
				{
					return BackStyle.Opaque;
				}
				return base.BackStyle;
			}
		}

		[PropertyCategory("Behaviour")]
		[PropertyCode(FieldPropertyCodes.Blink)]
		[Advanced]
		[DefaultValue(false)]
		[Description("Determines whether the caption of the control blinks.")]
		public bool Blink
		{
			set { this["Blink"] = value; }
			get { return (bool)this["Blink"]; }
		}

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.BorderColor)]
		[TypeConverter(typeof(LookColorConverter))]
		[Description("Gets or sets the control's border color.")]
		[DefaultValue(0)]
		[Advanced]
		public LookColor BorderColor
		{
			set { this["BorderColor"] = value; }
			// BorderColorDefault is inherited; an explicitly stored color takes precedence.
			get { return (LookColor)this["BorderColor", this.BorderColorDefault]; }
		}

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.BorderStyle)]
		[TypeConverter(typeof(EnumConverter<BorderStyle>))]
		[Description("Gets or sets the control's border style.")]
		[DefaultValue(BorderStyle.None)]
		[Advanced]
		public BorderStyle BorderStyle
		{
			set { this["BorderStyle"] = value; }
			// The fallback depends on the host field type through BorderStyleDefault.
			get { return (BorderStyle)this["BorderStyle", this.BorderStyleDefault]; }
		}

		private BorderStyle BorderStyleDefault
		{
			get
			{
				// Starts at the enum's zero value, which is what every field type other than
				// Output and Line receives.
				BorderStyle value = 0;
				switch (this.HostField.Type)
				{
					case FieldType.Output:
						// This reads ShowOutputBorders from the host screen, while the BackColor
						// and BackStyle getters read it from the Screen.
						value = this.Screen.HostScreen.ShowOutputBorders ? BorderStyle.Single : BorderStyle.None;
						break;
					case FieldType.Line:
						value = BorderStyle.Sunken;
						break;
				}
				return value;
			}
		}

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.BorderWidth)]
		[Description("Gets or sets the width (thickness) of the control's border.")]
		[DefaultValue(0)]
		[Advanced]
		public int BorderWidth
		{
			// Negative widths are stored as their magnitude, for example -3 becomes 3;
			// System.Math.Abs throws OverflowException for int.MinValue.
			set { this["BorderWidth"] = System.Math.Abs(value); }
			get { return (int)this["BorderWidth", this.BorderWidthDefault]; }
		}

		private int BorderWidthDefault
		{
			get
			{
				// Output fields get 1 only when output borders are shown, Line fields always get
				// 1, and any other type gets 1 only if the host field was added rather than
				// recognized.
				short value = this.HostField.Type switch
				{
					FieldType.Output => (short)(this.Screen.HostScreen.ShowOutputBorders ? 1 : 0),
					FieldType.Line => 1,
					// return nonzero by default for added global fields.
					_ => (short)(this.HostField.IsAdded ? 1 : 0),
				};
				return value;
			}
		}

		/// Buddy facet

		[PropertyCategory("Buddy")]
		[PropertyCode(FieldPropertyCodes.BuddyControl)]
		[DefaultValue("")]
		[Description("Gets or sets the control used as the buddy control.")]
		[PropertyEditor("BuddyControlPropertyEditor")]
		public override string BuddyControl
		{
			set { base.BuddyControl = value; }
			get { return base.BuddyControl; }
		}

		/// <summary>
		/// The explicit interface members here and below forward to the public properties, so
		/// callers through the facet interfaces get the same overrides and notifications.
		/// </summary>
		string IBuddyFacet.BuddyControl
		{
			get { return BuddyControl; }
			set { BuddyControl = value; }
		}

		[PropertyCategory("Buddy")]
		[PropertyCode(FieldPropertyCodes.BuddyKey)]
		[TypeConverter(typeof(EnumConverter<HostKey>))]
		[DefaultValue(HostKey.NONE)]
		[Description("Gets or sets the AID key to be sent from the buddy control.")]
		public HostKey BuddyKey
		{
			set { this["BuddyKey"] = value; }
			get { return (HostKey)this["BuddyKey"]; }
		}

		[PropertyCategory("Buddy")]
		[PropertyCode(FieldPropertyCodes.BuddyProperty)]
		[DefaultValue("")]
		[Description("Gets or sets the property of the buddy control that is to be modified.")]
		public override string BuddyProperty
		{
			set { base.BuddyProperty = value; }
			get { return base.BuddyProperty; }
		}

		string IBuddyFacet.BuddyProperty
		{
			get { return BuddyProperty; }
			set { BuddyProperty = value; }
		}

		[PropertyCategory("Buddy")]
		[PropertyCode(FieldPropertyCodes.BuddyValue)]
		[DefaultValue("")]
		[Description("Gets or sets the value that is to be used to modify the buddy control.")]
		public string BuddyValue
		{
			set { this["BuddyValue"] = value; }
			get { return (string)this["BuddyValue"]; }
		}

		/// Caption facet

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.Caption)]
		[PropertyEditor("MultiLinePropertyEditor")]
		[DefaultValue(nameof(Caption))]
		[Description("Gets or sets the caption (text) of the control.")]
		public override string Caption
		{
			set
			{
				// The equality guard means that assigning the same text again raises no
				// notifications and does not write to the bound variable.
				if (this.Caption != value)
				{
					base.Caption = value;
					// if we have no name attribute, then propagate the caption change to the summary.
					if (string.IsNullOrEmpty(Name))
					{
						// With no Name, the summary depends on the caption, so bindings to Summary
						// are told to refresh.
						OnPropertyChanged("Summary");
					}
					// Pushes the new caption into the bound variable named by Variable, which
					// keeps the two in step when the caption is edited directly.
					UpdateVariableFromValue(this.Variable, new Value(value));
				}
			}
			get { return base.Caption; }
		}

		string ICaptionFacet.Caption
		{
			get { return Caption; }
			set { Caption = value; }
		}

		/// Font facet

		[PropertyCategory("Font")]
		[PropertyCode(FieldPropertyCodes.CCSID)]
		[PropertyEditor("CCSIDPropertyEditor")]
		[Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
		[Advanced]
		public override int CCSID
		{
			set { base.CCSID = value; }
			get { return base.CCSID; }
		}

		[PropertyCategory("Data")]
		[PropertyCode(FieldPropertyCodes.DataField)]
		[DefaultValue("")]
		[Description("Gets or sets the name of a field in a data source to bind to.")]
		public override string DataField
		{
			set { base.DataField = value; }
			get { return base.DataField; }
		}

		string ILabelField.DataField
		{
			set { this.DataField = value; }
			get { return this.DataField; }
		}

		[PropertyCategory("Data")]
		[PropertyCode(FieldPropertyCodes.DataSource)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the data source.")]
		public override string DataSource
		{
			set { base.DataSource = value; }
			get { return base.DataSource; }
		}

		string ILabelField.DataSource
		{
			set { this.DataSource = value; }
			get { return this.DataSource; }
		}

		[PropertyCategory("Font")]
		[PropertyCode(FieldPropertyCodes.FontBold)]
		[DefaultValue(false)]
		[Description("Gets or sets a value which determines if text should be shown in a bold font.")]
		public override bool FontBold
		{
			set { base.FontBold = value; }
			get { return base.FontBold; }
		}

		[PropertyCategory("Font")]
		[PropertyCode(FieldPropertyCodes.FontItalic)]
		[DefaultValue(false)]
		[Description("Gets or sets a value which determines if text should be shown with an italic style.")]
		public override bool FontItalic
		{
			set { base.FontItalic = value; }
			get { return base.FontItalic; }
		}

		[PropertyCategory("Font")]
		[PropertyCode(FieldPropertyCodes.FontName)]
		[PropertyEditor("FontNamePropertyEditor")]
		[DefaultValue("")]
		[Description("Gets or sets the name of the font family used to display text.")]
		public override string FontName
		{
			set { base.FontName = value; }
			get { return base.FontName; }
		}

		[PropertyCategory("Font")]
		[PropertyCode(FieldPropertyCodes.FontSize)]
		[PropertyEditor("FontSizePropertyEditor")]
		[DefaultValue(11)]
		[Description("Gets or sets the font point size used to display text.")]
		public override int FontSize
		{
			set { base.FontSize = value; }
			get { return base.FontSize; }
		}

		[PropertyCategory("Font")]
		[PropertyCode(FieldPropertyCodes.FontUnderline)]
		[DefaultValue(false)]
		[Description("Gets or sets a value which determines if text should be shown underlined.")]
		public override bool FontUnderline
		{
			set { base.FontUnderline = value; }
			get { return base.FontUnderline; }
		}

		/// Colors facet

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.ForeColor)]
		[TypeConverter(typeof(LookColorConverter))]
		[Description("Gets or sets the foreground (text) color of the control.")]
		[DefaultValue(0)]
		public LookColor ForeColor
		{
			set { this["ForeColor"] = value; }
			// ForeColorDefault is inherited; a stored color takes precedence over it.
			get { return (LookColor)this["ForeColor", this.ForeColorDefault]; }
		}

		[PropertyCategory("Behaviour")]
		[PropertyCode(FieldPropertyCodes.GroupStart)]
		[NewlookObsolete(true)]
		[Advanced]
		[DefaultValue(false)]
		[Description("Gets or sets a value which specfies the start of a group of controls.")]
		public bool GroupStart
		{
			set { this["GroupStart"] = value; }
			get { return (bool)this["GroupStart"]; }
		}

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.HoverColor)]
		[TypeConverter(typeof(LookColorConverter))]
		[Description("Gets or sets the foreground (text) color of the control when the mouse is over the control.")]
		[DefaultValue(0)]
		[Advanced]
		public LookColor HoverColor
		{
			set { this["HoverColor"] = value; }
			get { return (LookColor)this["HoverColor", this.HoverColorDefault]; }
		}

		/// Hyperlink facet

		[PropertyCategory("Misc")]
		[PropertyCode(FieldPropertyCodes.Hyperlink)]
		[DefaultValue("")]
		[Description("Gets or sets the hyperlink URL.")]
		[Advanced]
		public string Hyperlink
		{
			set { this["Hyperlink"] = value; }
			get
			{
				// Hyperlink-class labels default their link target to TextDefault; every other
				// class defaults to an empty string.
				string defaultValue = this.Class == ixrinia.Repository.Interfaces.FieldClass.Hyperlink ? this.TextDefault : string.Empty;
				return (string)this["Hyperlink", defaultValue];
			}
		}

		public bool IsFixedWidth
		{
			get
			{
				// An opaque background with a non-transparent color makes the label fixed width
				// regardless of alignment or other settings.
				if (this.BackStyle == BackStyle.Opaque && this.BackColor != LookColor.Transparent)
				{
					return true;
				}
				// left-alignment, LTR and not width property set, or not an identified input field that supports the width property
				return this.Alignment != Alignment.Left || this.IsRightToLeft || this.HasPropertyValue("Width") || this.HasPropertyValue("BackColor") || this.HasPropertyValue("BorderStyle") || this.HostField.HostAttribute.IsReverseImage || this.HostField.Is(ixrinia.Repository.Interfaces.FieldClass.Line) || this.HostField.Is(ixrinia.Repository.Interfaces.FieldClass.Output) && this.HostField.IsIdentified;
			}
		}

		public bool IsLine
		{
			// This is based on the host field type, whereas the class checks elsewhere use
			// FieldClass.Line.
			get { return this.HostField.Type == FieldType.Line; }
		}

		/// Events facet

		[PropertyCategory("Events")]
		[PropertyCode(FieldPropertyCodes.OnChange)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the Change event occurs.")]
		[Advanced]
		public string OnChange
		{
			set { this["OnChange"] = value; }
			get { return (string)this["OnChange"]; }
		}

		[PropertyCategory("Events")]
		[PropertyCode(FieldPropertyCodes.OnClick)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
		public string OnClick
		{
			set { this["OnClick"] = value; }
			// An unset OnClick on a hyperlink host field falls back to the field's output text
			// through OnClickDefault, and Click then passes that text to OpenHyperlink.
			get { return (string)this["OnClick", OnClickDefault]; }
		}

		private string OnClickDefault
		{
			get
			{
				if (this.HostField.Class == ixrinia.Repository.Interfaces.FieldClass.Hyperlink)
				{
					// for hyperlinks, onclick script per default is the link target (url)!
					return this.HostField.OutputText;
				}
				return string.Empty;
			}
		}

		[PropertyCategory("Events")]
		[PropertyCode(FieldPropertyCodes.OnDblClick)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
		[Advanced]
		public string OnDblClick
		{
			set { this["OnDblClick"] = value; }
			get { return (string)this["OnDblClick"]; }
		}

		[PropertyCategory("Events")]
		[PropertyCode(FieldPropertyCodes.OnGotFocus)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
		[Advanced, SupportedProduct(SupportedProduct.Professional)]
		public string OnGotFocus
		{
			set { this["OnGotFocus"] = value; }
			get { return (string)this["OnGotFocus"]; }
		}

		[PropertyCategory("Events")]
		[PropertyCode(FieldPropertyCodes.OnLostFocus)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
		[Advanced, SupportedProduct(SupportedProduct.Professional)]
		public string OnLostFocus
		{
			set { this["OnLostFocus"] = value; }
			get { return (string)this["OnLostFocus"]; }
		}

		[PropertyCategory("Events")]
		[PropertyCode(FieldPropertyCodes.OnMouseEnter)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the MouseEnter event occurs.")]
		[Advanced, SupportedProduct(SupportedProduct.Professional)]
		public string OnMouseEnter
		{
			set { this["OnMouseEnter"] = value; }
			get { return (string)this["OnMouseEnter"]; }
		}

		[PropertyCategory("Events")]
		[PropertyCode(FieldPropertyCodes.OnMouseExit)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the MouseExit event occurs.")]
		[Advanced, SupportedProduct(SupportedProduct.Professional)]
		public string OnMouseExit
		{
			set { this["OnMouseExit"] = value; }
			get { return (string)this["OnMouseExit"]; }
		}

		[PropertyCategory("Behaviour")]
		[PropertyCode(FieldPropertyCodes.TabStop)]
		[DefaultValue(false)]
		[Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
		[Advanced]
		public override bool TabStop
		{
			set { this["TabStop"] = value; }
			get { return (bool)this["TabStop", TabStopDefault]; }
		}

		protected override bool TabStopDefault
		{
			// Unprotected host fields, which accept input on the host, are tab stops by default;
			// protected ones are not.
			get { return !this.HostField.HostAttribute.IsProtected; }
		}

		[PropertyCategory("Behaviour")]
		[PropertyCode(FieldPropertyCodes.TakeFocusOnClick)]
		[Advanced]
		[Description("Gets or sets a value which specifies if the control will receive focus when the user clicks on it.")]
		public bool TakeFocusOnClick
		{
			set { this["TakeFocusOnClick"] = value; }
			get { return (bool)this["TakeFocusOnClick", TakeFocusOnClickDefault]; }
		}

		private bool TakeFocusOnClickDefault
		{
			get
			{
				// Added fields never take focus on click by default, and neither do
				// hyperlink-class host fields; every other recognized label does.
				if (this.IsAdded)
				{
					return false;
				}
				if (this.HostField.Class != ixrinia.Repository.Interfaces.FieldClass.Hyperlink)
				{
					return true;
				}
				return false;
			}
		}

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.TextStyle)]
		[TypeConverter(typeof(EnumConverter<TextStyle>))]
		[Description("Gets or sets the text style of the control.")]
		[DefaultValue(TextStyle.BlackKanji)]
		[Advanced]
		public TextStyle TextStyle
		{
			set { this["TextStyle"] = value; }
			get { return (TextStyle)this["TextStyle"]; }
		}

		[PropertyCategory("Misc")]
		[PropertyCode(FieldPropertyCodes.ToolTipText)]
		[DefaultValue("")]
		[Description("Gets or sets the control's tool-tip text.")]
		public string ToolTipText
		{
			set { this["ToolTipText"] = value; }
			get { return (string)this["ToolTipText"]; }
		}

		[PropertyCategory("Misc")]
		[PropertyCode(FieldPropertyCodes.ControlType)]
		[TypeConverter(typeof(EnumConverter<ControlType>))]
		[DefaultValue(ControlType.Label)]
		[Description("Gets the control's type.")]
		[Advanced]
		public override ControlType Type
		{
			// Has no setter, so the control type of a LabelField cannot be changed through this
			// property.
			get { return ControlType.Label; }
		}

		[PropertyCategory("Appearance")]
		[PropertyCode(FieldPropertyCodes.UseHoverColor)]
		[Advanced]
		[DefaultValue(false)]
		[Description("Gets or sets a value which determines whether the HoverColor property should be used.")]
		public bool UseHoverColor
		{
			set { this["UseHoverColor"] = value; }
			get { return (bool)this["UseHoverColor"]; }
		}

		/// Mnemonic facet

		[PropertyCategory("Misc")]
		[PropertyCode(FieldPropertyCodes.UseMnemonic)]
		[DefaultValue(false)]
		[Advanced]
		[Description("Gets or sets a value which signals the controls keystroke mnemonic is embedded within the text.")]
		public bool UseMnemonic
		{
			set
			{
				// Caption is raised because the displayed caption and the mnemonic derived from it
				// depend on this flag.
				this["UseMnemonic"] = value; OnPropertyChanged("Caption");
			}
			get { return (bool)this["UseMnemonic"]; }
		}

		bool IMnemonicFacet.UseMnemonic
		{
			set { this.UseMnemonic = value; }
			get { return this.UseMnemonic; }
		}

		char IMnemonicFacet.Mnemonic
		{
			get
			{
				// The null character signals that there is no mnemonic; otherwise the key is
				// extracted from the current Caption.
				if (!this.UseMnemonic)
				{
					return '\0';
				}
				return GetMnemonic(this.Caption);
			}
		}

		/// Variable Facet

		[PropertyCategory("Misc")]
		[PropertyCode(FieldPropertyCodes.Variable)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the variable that stays synchronized with the contents of the control.")]
		public string Variable
		{
			set { base.Variable = value; }
			get { return base.Variable; }
		}

		/// Position facet

		[PropertyCategory("Position")]
		[PropertyCode(FieldPropertyCodes.Width)]
		[PropertyTypeCodeAttribute(PropertyTypeCode.Integer)]
		[PropertyEditor("IntegerPropertyEditor")]
		[DefaultValue(80)]
		[Description("Gets or sets the width of the control (in pixels).")]
		public int? Width
		{
			set
			{
				// A null value, or a layout that is not an IFixedLayout, clears the stored Width
				// rather than setting it.
				if (value != null)
				{
					if (this.Layout is IFixedLayout fixedLayout)
					{
						fixedLayout.Width = value.Value;
						// Returns early so the reset below runs only when the width could not be
						// written to a fixed layout.
						return;
					}
				}
				ResetPropertyValue(FieldPropertyCodes.Width);
			}
			get
			{
				if (this.Layout is IFixedLayout fixedLayout)
				{
					// At run time a fixed layout always reports its width; in design mode it does
					// so only while IsFixedWidth holds, and otherwise the property shows as null.
					if (this.IsFixedWidth || !this.Screen.IsDesignMode)
					{
						return fixedLayout.Width;
					}
				}
				return null;
			}
		}

		/// Misc

		[PropertyCategory("Misc")]
		[PropertyCode(FieldPropertyCodes.WordWrap)]
		[DefaultValue(true)]
		[Description("Gets or sets a value which turns on word-wrapping.")]
		public bool WordWrap
		{
			set { this["WordWrap"] = value; }
			get { return (bool)this["WordWrap"]; }
		}

		/// IObjectAccessor

		public Value? GetVariableValue()
		{
			// Exposes the caption as the variable value, which is the counterpart of
			// UpdateVariableValue.
			return new Value(this.Caption);
		}

		public void UpdateVariableValue(Value value)
		{
			// Goes through the Caption setter, so an unchanged value is ignored and a changed one
			// raises the same notifications as a direct edit.
			this.Caption = (string)value;
		}

		/// IObjectGenerator

		public override Field Clone()
		{
			// The new host field copies only Class and Type, and takes Class from this field
			// rather than from its host field; Copy then transfers the stored properties onto the
			// clone.
			var clonedField = new LabelField(this.Screen, new HostField(this.Screen.HostScreen) { Class = base.Class, Type = this.HostField.Type });
			clonedField.Copy(this);
			return clonedField;
		}

		public override DisplayCategory DisplayCategory
		{
			get
			{
				// Added fields are always static, whatever their class.
				if (base.IsAdded)
				{
					return DisplayCategory.UNKNOWNSTATIC;
				}
				switch (this.Class)
				{
					case ixrinia.Repository.Interfaces.FieldClass.Banner:
					case ixrinia.Repository.Interfaces.FieldClass.Index:
						return DisplayCategory.UNKNOWNSTATIC;
					case ixrinia.Repository.Interfaces.FieldClass.Cursor:
						return DisplayCategory.UNKNOWNSTATIC;
					// Only Output and Message classes map to UNKNOWNPROTECTED; PushButton,
					// CheckBox and FunctionKey map to EXTENDED, and every other class, including
					// unlisted ones, maps to UNKNOWNSTATIC.
					case ixrinia.Repository.Interfaces.FieldClass.Output:
						return DisplayCategory.UNKNOWNPROTECTED;
					case ixrinia.Repository.Interfaces.FieldClass.Message:
						return DisplayCategory.UNKNOWNPROTECTED;
					case ixrinia.Repository.Interfaces.FieldClass.Keyword:
						return DisplayCategory.UNKNOWNSTATIC;
					case ixrinia.Repository.Interfaces.FieldClass.CommandArea:
						return DisplayCategory.UNKNOWNSTATIC;
					case ixrinia.Repository.Interfaces.FieldClass.Optional:
					case ixrinia.Repository.Interfaces.FieldClass.Required:
						return DisplayCategory.UNKNOWNSTATIC;
					case ixrinia.Repository.Interfaces.FieldClass.Hyperlink:
						return DisplayCategory.UNKNOWNSTATIC;
					case ixrinia.Repository.Interfaces.FieldClass.Menu:
						return DisplayCategory.UNKNOWNSTATIC;
					case ixrinia.Repository.Interfaces.FieldClass.MenuOption:
						return DisplayCategory.UNKNOWNSTATIC;
					case ixrinia.Repository.Interfaces.FieldClass.PushButton:
					case ixrinia.Repository.Interfaces.FieldClass.CheckBox:
					case ixrinia.Repository.Interfaces.FieldClass.FunctionKey:
						return DisplayCategory.EXTENDED;
					default:
						return DisplayCategory.UNKNOWNSTATIC;
				}
			}
		}

		internal override Size GetDefaultSize()
		{
			// The 80-pixel width matches the DefaultValue declared on Width.
			return new Size(80, 16);
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			// Width changes announce IsFixedWidth first, so listeners see the dependent flag
			// update before Width itself.
			if (propertyName == "Width")
			{
				// width changes can alter the fixed width property!
				base.OnPropertyChanged("IsFixedWidth");
			}
			base.OnPropertyChanged(propertyName);
			if (propertyName == "Alignment" || propertyName == "BackColor" || propertyName == "BorderStyle" || propertyName == "BackStyle")
			{
				// any change of these properties can alter the IsFixedWidth property; the Width property reacts on BackColor, BorderStyle changes!
				base.OnPropertyChanged("IsFixedWidth");
				// Width is re-announced because its getter checks IsFixedWidth in design mode, so
				// a change in alignment or style can switch it between a number and null.
				base.OnPropertyChanged("Width");
			}
		}

		public void Change()
		{
			// A trigger runs only when a script name is set, and its result is discarded, as it is
			// in the other handlers below except Click.
			if (!string.IsNullOrEmpty(this.OnChange))
			{
				_ = this.TriggerEvent(nameof(OnChange), this.OnChange);
			}
		}

		public TriggerResult Click()
		{
			var result = TriggerResult.Continue;
			// for hyperlinks maintain static or user defined target url!
			if (!this.OpenHyperlink(this.OnClick))
			{
				// The Hyperlink property is tried as well, but its return value does not affect
				// whether the OnClick script runs.
				_ = this.OpenHyperlink(this.Hyperlink);
				result = this.TriggerEvent(nameof(OnClick), this.OnClick);
			}
			// focus could have been moved to another control if the click handler is used - set buddy value only if script didn't change focus!
			if (result == TriggerResult.Continue)
			{
				this.SetBuddyValue();
			}
			// bubble to parent!
			this.BubbleClickEvent(result);
			return result;
		}

		public void DblClick()
		{
			if (!string.IsNullOrEmpty(this.OnDblClick))
			{
				// Runs the double-click script only when OnDblClick names one.
				_ = this.TriggerEvent(nameof(OnDblClick), this.OnDblClick);
			}
		}

		public void GotFocus()
		{
			if (!string.IsNullOrEmpty(this.OnGotFocus))
			{
				// The focus handlers follow the same rule: nothing runs while the script name is
				// null or empty.
				_ = this.TriggerEvent(nameof(OnGotFocus), this.OnGotFocus);
			}
		}

		public void LostFocus()
		{
			if (!string.IsNullOrEmpty(this.OnLostFocus))
			{
				_ = this.TriggerEvent(nameof(OnLostFocus), this.OnLostFocus);
			}
		}

		public void MouseEnter()
		{
			if (!string.IsNullOrEmpty(this.OnMouseEnter))
			{
				// Runs on mouse entry only if OnMouseEnter is set; pairs with MouseExit below.
				_ = this.TriggerEvent(nameof(OnMouseEnter), this.OnMouseEnter);
			}
		}

		public void MouseExit()
		{
			if (!string.IsNullOrEmpty(this.OnMouseExit))
			{
				_ = this.TriggerEvent(nameof(OnMouseExit), this.OnMouseExit);
			}
		}

		void IBuddyFacet.SetBuddyValue()
		{
			// The explicit facet method forwards to the base SetBuddyValue, which Click also uses
			// after a Continue result.
			this.SetBuddyValue();
		}

		/// <summary>
		/// Satisfies the metadata interface by forwarding to the inherited ObjectName.
		/// </summary>
		string IObjectMetaInfoAccessor.ObjectName => this.ObjectName;
	}
}
