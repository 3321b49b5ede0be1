using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Runtime;
using ixrinia.Utilities;

//The namespace of the field is ixrinia.ApplicationContext.
namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// Represents an option button control on a screen.
	/// </summary>
	[ObjectClass(ObjectClass.TopDownUIElement)]
	[ControlType(ControlType.OptionButton, true), ControlDesigner("OptionButtonControlDesigner")]
	[DefaultProperty("Caption")]
	[DDS("OPTION", 1)]
	public class OptionButtonField : Field,  IOptionButtonField
	{
		#region menuItems and get/select Item

		//The default Constructor.
		/// <summary>
		/// Initializes a new instance of the <see cref="OptionButtonField"/> class using the specified <see cref="ixrinia.Fields.Interfaces.IScreen">screen</see>.
		/// </summary>
		/// <param name="screen">The screen to use.</param>
		public OptionButtonField( Screen screen) : this( screen, new HostField( screen.HostScreen ) { Type = FieldType.OptionButton } )
		{
			// nothing to do here	
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionButtonField"/> class using the specified <see cref="ixrinia.Fields.Interfaces.IScreen">screen</see> and host field.
		/// </summary>
		/// <param name="screen">The screen to use.</param>
		/// <param name="hostField">The host field to use.</param>
		public OptionButtonField(Screen screen, HostField hostField) : base( screen, hostField ) { }


		/// <summary> 
		/// Gets or sets the column in an adjacent buddy control with which to align this control.
		/// </summary>
		/// <value>The buddy column.</value>
		[Browsable(true)]
		public override string AlignToGridColumn
		{
			get => base.AlignToGridColumn;
			set => base.AlignToGridColumn = value;
		}

		/// <summary>
		/// Gets or sets the background color of the control.
		/// </summary>
		/// <value>The physical color of the control's background.</value>
		[PropertyCategory( "Appearance" )] [Description( "Gets or sets the background color of the control." )]
		[DefaultValue( 0xffffff )] [TypeConverter( typeof( LookColorConverter ) )]
        [PropertyCodeAttribute(FieldPropertyCodes.Background)]
		public override LookColor BackColor
		{
			get => base.BackColor;
            set => base.BackColor = value;
        }

		/// <summary>
		/// Gets or sets a style which determines if the control's background is transparent or opaque.
		/// </summary>
		/// <value>The transparency style of the control.</value>
		[PropertyCategory("Appearance")][Description("Gets or sets a style which determines if the control's background is transparent or opaque.")]
		[PropertyCode(FieldPropertyCodes.BackStyle)][TypeConverter(typeof(EnumConverter<BackStyle>))][Advanced]
		public override BackStyle BackStyle
		{
			get => base.BackStyle;
            set => base.BackStyle = value;
        }

		/// <summary>
		/// Determines whether the caption of the control blinks.
		/// </summary>
		/// <value><c>true</c> if the text of the label blinks; otherwise <c>false</c>.</value>
		[PropertyCategory( "Behaviour" )][Description("Determines whether the caption of the control blinks.")]
		[DefaultValue( (false) )]
        [PropertyCode( FieldPropertyCodes.Blink )]
		[Advanced]
		public bool Blink
		{
			get => (bool)this[ "Blink" ];
            set => this[ "Blink" ]= value;
        }

		/// <summary>
		/// Gets or sets the control's border color.
		/// </summary>
		/// <value>border color.</value>
		[PropertyCategory("Appearance")][Description("Gets or sets the control's border color.")][DefaultValue(0)][TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.BorderColor)][Advanced]
		public LookColor BorderColor
		{
			get => (LookColor)this[ "BorderColor", BorderColorDefault ];
			set => this[ "BorderColor" ] = value;
        }

		/// <summary>
		/// Gets or sets the control's border style.
		/// </summary>
		/// <value>border style.</value>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the control's border style.")]
		[DefaultValue(Fields.BorderStyle.None)]
		[PropertyCode(FieldPropertyCodes.BorderStyle)]
		[TypeConverter(typeof(EnumConverter<BorderStyle>))][Advanced]
		public BorderStyle BorderStyle
		{
			get => (BorderStyle)this[ "BorderStyle" ];
			set => this[ "BorderStyle" ] = value;
		}

		/// <summary>
		/// Gets or sets the width (thickness) of the control's border.
		/// </summary>
		/// <value>border width.</value>
		[PropertyCategory("Appearance")][Description("Gets or sets the width (thickness) of the control's border.")][DefaultValue(0)]
		[PropertyCode(FieldPropertyCodes.BorderWidth)][Advanced]
		public int BorderWidth
		{
			get => (int)this[ "BorderWidth" ];
            // Negative widths are stored as their absolute value, so -3 becomes 3.
            set => this[ "BorderWidth" ] = Math.Abs( value );
        }

		/// <summary>
		/// Gets or sets the control used as the buddy control.
		/// </summary>
		/// <value>The buddy control.</value>
		[PropertyCategory( "Buddy" )]
		[Description("Gets or sets the control used as the buddy control.")]
		[DefaultValue( "" )]
		[PropertyCode( FieldPropertyCodes.BuddyControl )]
		[PropertyEditor( "BuddyControlPropertyEditor" )]
		public override string BuddyControl
		{
			get => (string)this[ "BuddyControl", BuddyControlDefault ];
            set => base.BuddyControl = value;
        }

		string IBuddyFacet.BuddyControl
		{
			get => BuddyControl;
            set => BuddyControl = value;
        }
		
		private string BuddyControlDefault
		{
			get
			{
				// Without explicit buddy coordinates, the buddy is looked up at this field's own
				// host output position.
				var buddyRow  = GetShort( FieldPropertyCodes.BuddyRow,    (short)HostField.OutRow );
				var buddyCol  = GetShort( FieldPropertyCodes.BuddyColumn, (short)HostField.OutColumn );
				return MakeBuddy( buddyRow, buddyCol );
			}
		}

		/// <summary>
		/// Gets or sets the AID key to be sent from the buddy control.
		/// </summary>
		/// <value>The key from the buddy control.</value>
		[PropertyCategory( "Buddy" )]
		[Description("Gets or sets the AID key to be sent from the buddy control.")]
        [DefaultValue( HostKey.NoKey )]
        [PropertyCode( FieldPropertyCodes.BuddyKey )]
		[TypeConverter(typeof(EnumConverter<HostKey>))]
		public HostKey BuddyKey
		{
			get => (HostKey)this[ "BuddyKey" ];
            set => this[ "BuddyKey" ] = value;
        }

		/// <summary>
		/// Gets or sets the property of the buddy control that is to be modified.
		/// </summary>
		/// <value>The property.</value>
		[PropertyCategory( "Buddy" )]
		[Description("Gets or sets the property of the buddy control that is to be modified.")]
		[DefaultValue( "" )]
		[PropertyCode( FieldPropertyCodes.BuddyProperty )]
		public override string BuddyProperty
		{
			get => (string)this[ "BuddyProperty", BuddyPropertyDefault ];
            set => base.BuddyProperty = value;
        }

		string IBuddyFacet.BuddyProperty
		{
			get => BuddyProperty;
            set => BuddyProperty = value;
        }
		
		private string BuddyPropertyDefault
		{
			get
			{
				// Fields that come from the host default to driving the buddy's Text; fields added
				// on the screen have no default buddy property.
				if ( !HostField.IsAdded )
				{
					return "Text";
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets or sets the value that is to be used to modify the buddy control.
		/// </summary>
		/// <value>The value.</value>
		[PropertyCategory( "Buddy" )]
		[Description("Gets or sets the value that is to be used to modify the buddy control.")]
		[DefaultValue( "" )]
		[PropertyCode( FieldPropertyCodes.BuddyValue )]
		public string BuddyValue
		{
			get => (string)this[ "BuddyValue", BuddyValueDefault ];
            set => this[ "BuddyValue" ] = value;
        }
		
		private string BuddyValueDefault
		{
			// Defaults to the host's choice values unless a flat host value has been stored.
			get => GetText( FieldPropertyCodes.FlatHostValue, HostField.ChoiceValues );
        }

		/// <summary>
		/// Gets or sets the caption (text) of the control.
		/// </summary>
		/// <value>The text of the control.</value>
		[PropertyCategory( "Appearance" )] [Description("Gets or sets the caption (text) of the control.")]
		[DefaultValue("Caption")] [PropertyCode(FieldPropertyCodes.Text)]
		public override string Caption
		{
			get => base.Caption;
		    set
			{
				base.Caption = value;
				// An unnamed control is summarised by its caption, so the summary changes with it.
				if ( string.IsNullOrEmpty( Name ) ) OnPropertyChanged( "Summary" );
			}
		}

		/// <summary>
		/// Gets or sets the caption (text) of the control.
		/// </summary>
		/// <value>The text of the control.</value>
		string ICaptionFacet.Caption
		{
            get => Caption;
            set => Caption = value;
        }

		/// <summary>
		/// Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.
		/// </summary>
		/// <value>The control's ccsid</value>
		[PropertyCategory("Font")][Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
		[PropertyCode(FieldPropertyCodes.CCSID)]
		[PropertyEditor("CCSIDPropertyEditor")][Advanced]
		public override int CCSID
		{
			get => base.CCSID;
            set => base.CCSID = value;
        }

		/// <summary>
		/// Determines whether the field can accept focus.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				// A protected host field cannot take focus unless the control was added on the
				// screen.
				if ( HostField.IsProtected && !IsAdded )
				{
					return false;
				}
				else
				{
					return base.Enabled;
				}
			}
			set => base.Enabled = value;
        }

        /// <summary>
        /// Determines whether the font used to display the text is bold.
        /// </summary>
        [PropertyCategory( "Font" )]
        [Description("Gets or sets a value which determines if text should be shown in a bold font.")]
        [DefaultValue( false )]
        [PropertyCode( FieldPropertyCodes.FontBold )]
        public override bool FontBold
        {
            get => base.FontBold;
            set => base.FontBold = value;
        }

		/// <summary>
		/// Determines whether the font used to display the text is italic.
		/// </summary>
		[PropertyCategory("Font")][Description("Gets or sets a value which determines if text should be shown with an italic style.")]
        [DefaultValue(false)][PropertyCode( FieldPropertyCodes.FontItalic )]
		public override bool FontItalic
		{
			get => base.FontItalic;
            set => base.FontItalic = value;
        }
		

		/// <summary>
		/// Determines whether the font used to display the text is underlined.
		/// </summary>
		[PropertyCategory("Font")][Description("Gets or sets a value which determines if text should be shown underlined.")]
		[DefaultValue(false)][PropertyCode( FieldPropertyCodes.FontUnderline )]
		public override bool FontUnderline
		{
			get => base.FontUnderline;
            set => base.FontUnderline = value;
        }

		/// <summary>
		/// Gets or sets the name of the font family used to display text.
		/// </summary>
		/// <value>Name of the font.</value>
		[PropertyCategory( "Font" )]
		[Description("Gets or sets the name of the font family used to display text.")]
		[DefaultValue( "" )]
		[PropertyCode( FieldPropertyCodes.FontName )]
		[PropertyEditor( "FontNamePropertyEditor" )]
		public override string FontName
		{
			get => base.FontName;
            set => base.FontName = value;
        }

		/// <summary>
		/// Gets or sets the point size of the font used to display the control's text.
		/// </summary>
		/// <value>The size of the font in points.</value>
		[PropertyCategory( "Font" )]
		[Description("Gets or sets the font point size used to display text.")]
		[DefaultValue( 11 )]
		[PropertyCode( FieldPropertyCodes.FontSize )]
		[PropertyEditor( "FontSizePropertyEditor" )]
		public override int FontSize
		{
			get => base.FontSize;
            set => base.FontSize = value;
        }

		/// <summary>
		/// Gets or sets the color used to display the control's text.
		/// </summary>
		/// <value>The color of the control's text.</value>
		[PropertyCategory( "Appearance" ) ] [Description("Gets or sets the foreground (text) color of the control.")]
		[DefaultValue( 128 )] [TypeConverter( typeof( LookColorConverter ) )]
        [PropertyCode( FieldPropertyCodes.Foreground )]
		public LookColor ForeColor
		{
			get => (LookColor)this[ "ForeColor", ForeColorDefault ];
			set => this[ "ForeColor" ] = value;
        }

		/// <summary>
		/// Determines whether the control is the first of a group of controls.
		/// </summary>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which specfies the start of a group of controls.")]
		[DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.GroupStart)]
		public bool GroupStart
		{
			get
			{
				bool startedByAttribute = HostField.IsGroupStart;
				// Unless set explicitly, the group start comes from the host field's attribute.
				return GetBoolean( FieldPropertyCodes.GroupStart, startedByAttribute );
			}
            set => this[ "GroupStart" ]= value;
        }
		
		/// <summary>
		/// Gets the name of the group this option button belongs to.
		/// </summary>
		/// <value>The name of the group.</value>
		[Browsable(false)]
		public string GroupName => CalculateGroupName( this );

		/// <summary>
		/// Indicates whether the value of the button has been changed.
		/// </summary>
		/// <value><c>true</c> if the value has been changed; otherwise, <c>false</c>.</value>
		[Browsable(false)]
		public bool HasChanged { get; set; }

		/// <summary>
		/// Gets or sets the part of the Value member that <see cref="OptionButtonField">option button fields</see> use.
		/// </summary>
		/// <value>A 0 (zero) value in the field's Value member corresponds to the unchecked state.  Any non-zero value corresponds to a checked state.</value>
		[Browsable( false )]
		public bool IsChecked
		{
			get
			{
				// A value that does not parse as an integer (empty, "x", or "1.5") leaves the
				// result 0 and reads as unchecked.
				int.TryParse( Value, out var value );
				return value != 0;
			}
			set
			{
				// Comparing first avoids rewriting "0"/"1" over an equivalent value such as "2",
				// which would set HasChanged and raise change notices.
				if ( IsChecked != value )
				{
					Value = value ? "1" : "0";
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Change event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the Change event occurs.</value>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Change event occurs.")]
		[DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.OnChange)]
		public string OnChange
		{
			get => (string)this[ "OnChange" ];
            set => this[ "OnChange" ] = value;
        }

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Click event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the Click event occurs.</value>
		[PropertyCategory( "Events" )]
		[Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
		[DefaultValue( "" )]
		[PropertyCode( FieldPropertyCodes.OnClick )]
		public string OnClick
		{
			get => (string)this[ "OnClick" ];
            set => this[ "OnClick" ] = value;
        }
		
		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the DblClick event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the DblClick event occurs.</value>
		[PropertyCategory( "Events" )]
		[Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
		[DefaultValue( "" )]
		[PropertyCode( FieldPropertyCodes.OnDblClick )]
		[Advanced]
		public string OnDblClick
		{
			get => (string)this[ "OnDblClick" ];
            set => this[ "OnDblClick" ] = value;
        }

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the GotFocus event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the GotFocus event occurs.</value>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.OnGotFocus)]
		[Advanced][SupportedProduct( SupportedProduct.DisplayManager )]
		public string OnGotFocus
		{
			get => (string)this[ "OnGotFocus" ];
            set => this[ "OnGotFocus" ] = value;
        }

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the LostFocus event occurs.
		/// </summary>
		/// <value>The name of the macro or script to be run when the LostFocus event occurs.</value>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.OnLostFocus)]
		[Advanced][SupportedProduct( SupportedProduct.DisplayManager )]
		public string OnLostFocus
		{
			get => (string)this[ "OnLostFocus" ];
            set => this[ "OnLostFocus" ] = value;
        }

		/// <summary>
		/// Determines whether the control can receive the focus when the Tab key is depressed
		/// </summary>
		[PropertyCategory("Behaviour")][Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
		[DefaultValue( true )]
        [PropertyCode( FieldPropertyCodes.TabStop )]
		[Advanced]
		public override bool TabStop
		{
			get => (bool)this[ "TabStop", TabStopDefault ];
            set => this[ "TabStop" ]= value;
        }

		/// <summary>
		/// Gets or sets a value which specifies if the control will receive focus when the user clicks on it.
		/// </summary>
		/// <value><c>true</c> if the control will receive focus when the user clicks on it; otherwise <c>false</c>.</value>
		[PropertyCategory( "Behaviour" )]
		[Description("Gets or sets a value which specifies if the control will receive focus when the user clicks on it.")]
        [DefaultValue( true )]
        [PropertyCode( FieldPropertyCodes.Taboff )]
		[Advanced]
		public bool TakeFocusOnClick
		{
			get => (bool)this[ "TakeFocusOnClick" ];
            set => this[ "TakeFocusOnClick" ]= value;
        }

        /// <summary>
        /// Gets or sets the text style of the control.
        /// </summary>
        /// <value>The text style of the control.</value>
        [PropertyCategory( "Appearance" )]
        [Description("Gets or sets the text style of the control.")]
		[DefaultValue( (TextStyle.None) )]
        [PropertyCode( FieldPropertyCodes.TextStyle )]
		[TypeConverter(typeof(EnumConverter<TextStyle>))]
		[Advanced]
		public TextStyle TextStyle
		{
			get => (TextStyle)this[ "TextStyle" ];
            set => this[ "TextStyle" ] = value;
        }

		/// <summary>
		/// Gets or sets the control's tool-tip text.
		/// </summary>
		/// <value>The control's tool-tip.</value>
		[PropertyCategory("Misc")][Description("Gets or sets the control's tool-tip text.")]
		[DefaultValue("")][PropertyCode(FieldPropertyCodes.ToolTipText)]
		public string ToolTipText
		{
			get => (string)this[ "ToolTipText" ];
            set => this[ "ToolTipText" ] = value;
        }

		/// <summary>
		/// Gets the type of the control.
		/// </summary>
		/// <value>The type of the control.</value>
		[PropertyCategory("Misc")][Description("Gets the control's type.")]
		[DefaultValue(ControlType.OptionButton)]
		[PropertyCode(FieldPropertyCodes.Type)]
		[TypeConverter(typeof(EnumConverter<ControlType>))]
		[Advanced]
		public override ControlType Type => ControlType.OptionButton;

		/// <summary>
		/// Determines whether the control's Mnemonic key will be embedded in the Caption.
		/// </summary>
		[PropertyCategory("Misc")][Description("Gets or sets a value which signals the controls keystroke mnemonic is embedded within the text.")]
        [DefaultValue(false)]
        [PropertyCode( FieldPropertyCodes.UseMnemonic )]
		[Advanced]
		public bool UseMnemonic
		{
			get => (bool)this[ "UseMnemonic" ];
			set
			{
				this[ "UseMnemonic" ] = value;
				// The caption shown depends on whether the mnemonic marker is interpreted, so it
				// is refreshed too.
				OnPropertyChanged( "Caption" );
			}
		}

		/// <summary>
		/// Gets or sets the user's value for <see cref="UseMnemonic">IMnemonicFacet.UseMnemonic</see>.
		/// </summary>
		bool IMnemonicFacet.UseMnemonic
		{
            get => UseMnemonic;
            set => UseMnemonic = value;
        }

        /// <summary>
        /// Gets the character representing the field's mnemonic.
        /// </summary>
        char IMnemonicFacet.Mnemonic
        {
            get
            {
                if ( UseMnemonic == false )
                {
                    // The NUL character stands for no mnemonic when mnemonics are off.
                    return Convert.ToChar( 0 );
                }
                return GetMnemonic( Caption );
            }
        }

		/// <summary>
		/// Gets or sets the check state of the option button.
		/// </summary>
		/// <value>The value.</value>
		[PropertyCategory("Misc")][Description("Gets or sets the check state of the option button.")]
        [DefaultValue( "" )]
        [PropertyCode( FieldPropertyCodes.Value )]
		[PropertyTypeCode( PropertyTypeCode.Text )]
		public string Value
		{
			get => GetText( FieldPropertyCodes.Value, ValueDefault );
		    set
			{
				// Writing an unchanged value does nothing: no host output, no change notice and no
				// HasChanged flag.
				if ( Value != value )
				{
					// The host output is written before the stored value, so the host field
					// reflects the new state even though PrepareOutput later replaces it with the
					// buddy value or empty text.
					HostField.OutputText = value;
					this[ "Value" ] = value;
					OnPropertyChanged( "IsChecked" );
					HasChanged = true;
					// Only a newly checked button clears its group and pushes its choice value to
					// the variable; unchecking leaves the variable alone.
					if ( IsChecked )
					{
						DeselectOtherButtons();
						UpdateVariableFromValue( Variable, new Value(HostField.ChoiceValues) );
					}
				}
			}
		}
		
		private string ValueDefault
		{
			get
			{
				var isChecked = false;
                // The host value this button stands for; by default the field's choice values.
                var buddyValue = GetText( FieldPropertyCodes.FlatHostValue, HostField.ChoiceValues );
				string textValue = null;
				// A linked field takes precedence; the buddy control and its BuddyValue override
				// are only consulted when there is no link.
				if ( Link != null )
				{
					textValue = Link.HostField.VisibleText;
				}
				else
				{
                    var buddyField = FindBuddy();
					if ( buddyField != null )
					{
						buddyValue = GetText( FieldPropertyCodes.BuddyValue, buddyValue );
						textValue = buddyField.HostField.OutputText;
					}
				}

				// With neither a link nor a buddy, textValue stays null and the button defaults to
				// unchecked.
				if ( (buddyValue != null) && (textValue != null) )
				{
					// Leading spaces are ignored on both sides but trailing ones are not, so "A "
					// and "A" compare unequal; the match is case-sensitive.
					isChecked = 0 == string.CompareOrdinal( buddyValue.TrimStart(), textValue.TrimStart() );
				}

				if ( !isChecked )
				{
					return "0";
				}
				else
				{
					return "1";
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the variable that stays synchronized with the contents of the control.
		/// </summary>
		/// <value>The name of the variable.</value>
		[PropertyCategory( "Misc" )]
		[Description("Gets or sets the name of the variable that stays synchronized with the contents of the control.")]
		[DefaultValue( "" )]
        [PropertyCode( FieldPropertyCodes.Variable )]
		public string Variable
		{
			get => base.Variable;
            set => base.Variable = value;
        }

		/// <summary>
		/// Gets the <see cref="Variable"/>'s value from the option button.
		/// </summary>
		/// <returns>The value of the associated variable.</returns>
		public Value? GetVariableValue()
		{
			// A checked host-based button reports its choice value; otherwise the raw
			// "0"/"1"-style Value is reported.
			if ( HostField.IsHostBasedField && IsChecked )
			{
				return new Value(HostField.ChoiceValues);
			}
			else
			{
				return new Value(Value);
			}
		}

      /// <summary>
      /// Updates the value of the <see cref="Variable">synchronized variable</see>.
      /// </summary>
      /// <param name="value">The Value to use in updating the variable.</param>
      public void UpdateVariableValue(Value value)
		{
			// Only fields not added at design time follow the variable, and only a matching value
			// checks the button; a non-matching value never unchecks it.
			if ( !this.IsAdded &&
                 ((string)value == HostField.ChoiceValues) )
			{
				IsChecked = true;
			}
		}
		#endregion menuItems and get/select Item

		/// <summary>
		/// Creates a copy of this option button.
		/// </summary>
		public override Field Clone()
		{
			// get a new option button on the same screen.
			var clone = new OptionButtonField( Screen );

			// copy all of the data to new object
			clone.Copy( this );

			return clone;
		}

		/// <summary>
		/// Gets the display category (section) of the object.
		/// </summary>
		/// <value>The display category.</value>
		public override DisplayCategory DisplayCategory => DisplayCategory.UNKNOWNUNPROTECTED;

	    /// <summary>
	    /// Gets the metadata-aware information used to inform the user about property values of the object in which the metadata is embedded.
	    /// </summary>
	    /// <value>The metadata.</value>
	    public override ObjectMetaInfo ObjectMetaInfo
	    {
	        get
	        {
	            // Built once and cached; later changes to the screen's generated-form state do not
	            // rebuild it.
	            if (m_ObjectMetaInfo == null)
	            {
	                m_ObjectMetaInfo = base.ObjectMetaInfo;
	                // Generated forms receive customised metadata in place of the base metadata.
	                if (Screen.IsGeneratedForm)
                    { 
                        m_ObjectMetaInfo = DdsUtilities.CustomizeMetaInfo(m_ObjectMetaInfo);
	                }
                }
                return m_ObjectMetaInfo;
	        }
	    }

		#region Render
		protected override void PrepareOutput()
		{
			// Protected host fields are never written, so output preparation stops here.
			if ( HostField.IsProtected )
			{
				return;
			}
			Value valueAsValue = ixrinia.Objects.Value.Converter.ToValue( Value );

			// A checked button sends its buddy value without trailing spaces; an unchecked one
			// clears the host field to empty text.
			HostField.OutputText = (int)valueAsValue != 0 ? BuddyValue.TrimEnd() : string.Empty;

			base.PrepareOutput();
		}

		internal override Size GetDefaultSize()
		{
			// default size for an option button on mainframe.
			return new Size( 80, 16 );
		}
		#endregion Render

		#region check button
		/// <summary>
		/// Performs the action as defined by the host's field definition with the specified host key.
		/// </summary>
		/// <param name="session">The HLLAPI session the control is associated with.</param>
		/// <param name="virtualKey">A host key enumeration used to specify the key data.</param>
		/// <param name="isAutoEnter">A value used to specify whether the update is from an user-initiated Enter.</param>
		public override void Update(IDisplayHostSession session, VirtualKey virtualKey, bool isAutoEnter)
		{
			// Only the checked button of a group sends output to the host; unchecked buttons leave
			// the field as it is.
			if ( !IsChecked )
			{
				return;
			}
			PrepareOutput();
			UpdateString( session, isAutoEnter, false );
		}
		#endregion check button

		/// <summary>
		/// Moves the host cursor to the position of the linked field.
		/// </summary>
		public override void UpdateHostCursorPosition()
		{
			// Added controls have no host position to move to.
			if ( IsAdded )
			{
				return;
			}

			// Row and column are combined into a linear index using the presentation-space width.
			// Example: row 2, column 5 with 80 columns gives 165.
			var linkPosition = HostField.Link != null ? HostField.Link.OutRow * Screen.PsCols + HostField.Link.OutColumn : -1;
			// The upper bound allows a value equal to rows times columns, one past the last cell.
			if ( Link != null && linkPosition >= 0 && linkPosition <= (Screen.PsRows * Screen.PsCols) )
			{
				Screen.HostScreen.CursorPosition = linkPosition;
			}
			else
			{
				base.UpdateHostCursorPosition();
			}
		}

        /// <summary>
        /// Updates the <see cref="Variable"/> value.
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="value"></param>
		internal override void UpdateVariableFromValue( Variable variable, Value value)
		{
			// An unchecked button never overwrites the variable, so the checked button of a group
			// alone decides its value.
			if (IsChecked)
			{
				variable.Value = value;
			}
		}
		
        /// <summary>
        /// Raises the <see cref="IField.Changed">Change event</see>.
        /// </summary>
		public void Change()
		{
			// The modified data tag is set before the script runs so the field is sent to the host
			// even if the script does nothing.
			HostField.FieldFormatWord.IsModifiedDataTag = true;
			TriggerEvent( "OnChange", OnChange, null );
		}

        /// <summary>
        ///  Raises the <see cref="IField.ButtonClicked">Click event</see>.
        /// </summary>
		public TriggerResult Click()
		{
			var returnValue = TriggerResult.None;

			// A click script that names a hyperlink is opened instead of being run as a script.
			if ( !OpenHyperlink( OnClick ) )
			{
				returnValue = TriggerEvent( "OnClick", OnClick, null );
			}

			// The buddy is only updated when no script ran or the script left the result as None.
			if ( returnValue == TriggerResult.None )
			{
				SetBuddyValue();
			}

			BubbleClickEvent( returnValue );

			// Auto-enter submits Enter after the click has been handled and bubbled, so the host
			// sees the updated buddy value.
			if ( IsAutoEnter )
			{
				Screen.SubmitEvent( HostKey.Enter );
			}
			return returnValue;
		}

        /// <summary>
        /// Raises the <see cref="IField.DoubleClicked">Double-Click event</see>.
        /// </summary>
		public void DblClick()
		{
			if ( !string.IsNullOrEmpty( OnDblClick ) )
			{
				TriggerEvent( "OnDblClick", OnDblClick, null );
			}
		}

        /// <summary>
        /// Raises the <see cref="IField.GotFocus">GotFocus event</see>.
        /// </summary>
		public void GotFocus()
		{
			if ( !string.IsNullOrEmpty( OnGotFocus ) )
			{
				TriggerEvent( "OnGotFocus", OnGotFocus, null );
			}
		}
		
        /// <summary>
        /// Raises the <see cref="IField.LostFocus">LostFocus event</see>.
        /// </summary>
		public void LostFocus()
		{
			if ( !string.IsNullOrEmpty( OnLostFocus ) )
			{
				TriggerEvent( "OnLostFocus", OnLostFocus, null );
			}
		}

		void IBuddyFacet.SetBuddyValue()
		{
			SetBuddyValue();
		}
		
		private Field FindBuddy()
		{
			if ( !string.IsNullOrWhiteSpace( BuddyControl ) )
			{
				return Screen.FindFieldByName( BuddyControl ) as Field;
			}
			return null;
		}

		private string MakeBuddy( int iRow, int iCol )
		{
			var buddy = Screen.FindFieldByRowCol( iRow, iCol );
			if ( buddy != null )
			{
				var fullName = buddy.Name;
				if ( !string.IsNullOrEmpty( fullName ) )
				{
					return fullName; // name from screen control
				}
				else
				{
					// Unnamed buddies are named by 1-based position. Example: row 0, column 9
					// becomes "1,10".
					return $"{iRow + 1},{iCol + 1}";
				}
			}
			// No field at that position gives an empty buddy name, and FindBuddy then returns
			// null.
			return string.Empty;
		}

        /// <summary>
        /// Names the option buttons based on their grouping. Start of a group is OptionGroup0, following groups are Optiongroup1, etc.
        /// Returns list of groupings and option buttons in the group.
        /// </summary>
        /// <param name="screen">The screens to retrieve the option buttons for.</param>
        /// <returns>List containing option buttons in each group and the group name for that grouping.</returns>
        public static IEnumerable<OptionGroup> OptionButtonGroups(IScreen screen)
        {
            var groupNumber = 0;

            // Buttons are ordered by ZOrder, so groups follow tab/creation order rather than
            // screen position; reordering controls changes which group a button falls into.
            var optionButtons = screen.Controls.Where( field => field is IOptionButtonField ).OrderBy( field => field.ZOrder ).Select( field => field as IOptionButtonField ).ToArray();

            var optionPosition = 0;
            while ( optionPosition < optionButtons.Length )
            {
                // When the first button of a run has no GroupStart flag, the run begins here
                // anyway and extends to the next GroupStart, so leading unflagged buttons form
                // their own group.
                var lookAheadStartPosition = optionPosition; //If the first option button is not the start of a group we need to look ahead in the array.
                var firstOption = optionButtons[ optionPosition ];
                if ( firstOption.GroupStart )
                {
                    lookAheadStartPosition += 1; //Don't need the grouping start for look ahead logic.
                }

                // TakeWhile stops at the next button that starts a group, so each GroupStart opens
                // a new group. Example: flags [T,F,F,T,F] yield groups of 3 and 2.
                var group = optionButtons.Skip( lookAheadStartPosition ).TakeWhile( optionButton => !optionButton.GroupStart );

                if ( firstOption.GroupStart )
                {
                    // The starting button was skipped for the look-ahead so its own GroupStart
                    // does not end the group at once; it is put back at the front here.
                    group = group.Prepend( firstOption );
                }

                var option = group.ToArray();

                // Group names come from the running count, so inserting a group earlier renames
                // every later group (OptionGroup1 becomes OptionGroup2).
                yield return new OptionGroup( groupNumber, option );

                groupNumber++;
                // A group always holds at least one button (the start button or the first of a
                // non-empty TakeWhile), so the loop always advances and ends.
                optionPosition += option.Length;
            }
        }
        
        /// <summary>
        /// Calculates the group name for a provided field by finding the option group that contains it.
        /// </summary>
        /// <param name="field">The field to calculate the group for.</param>
        /// <returns>The name of the group, or an empty string if the field is in no group.</returns>
        public static string CalculateGroupName( IField field )
        {
            // Groups are rebuilt from the whole screen on every call, so GroupName is recalculated
            // each time it is read; a field in no group gets an empty string.
            var groupings = OptionButtonGroups( field.Screen );

            foreach ( var option in groupings )
            {
                if ( option.OptionButtons.Contains( field ) )
                {
                    return option.GroupName;
                }
            }

            return string.Empty;
        }

		private void DeselectOtherButtons()
		{
			// Read once before the loop so every button is compared with the same name rather than
			// one recalculated per button.
			var groupName = GroupName;
			foreach ( OptionButtonField button in Screen.Fields
			                                       .Where( x => x != this && x is OptionButtonField ob && ob.GroupName == groupName ))
			{
				// Setting IsChecked to false only writes when the state differs, and the Value
				// setter only deselects others when the new state is checked, so this does not
				// recurse into further deselection.
				button.IsChecked = false;
			}
		}

        /// <summary>
        /// Describes the ordering of the option button within its group
        /// </summary>
        /// 
        /// <see cref="OptionButtonField.OptionButtonGroups(IScreen)"/>
        public struct OptionGroup
        {
            /// <summary>
            /// The order the option button appears in its group
            /// </summary>
            public int GroupNumber { get; }

            /// <summary>
            /// The name of the group of option buttons the field is associated with.
            /// </summary>
            public string GroupName { get; }

            /// <summary>
            /// Group of Option Buttons contained in the option group.
            /// </summary>
            public IEnumerable<IOptionButtonField> OptionButtons { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="OptionGroup"/> struct using the specified sort order, and option buttons.
            /// </summary>
            /// <param name="groupNumber">The order the option button appears in its grouping.</param>
            /// <param name="optionButtons">The option buttons in the group.</param>
            public OptionGroup( int groupNumber, IEnumerable<IOptionButtonField> optionButtons )
            {
                GroupNumber = groupNumber;
                // The name is derived only from the number, so two groups with the same number
                // share a name.
                GroupName = $"OptionGroup{groupNumber}";
                OptionButtons = optionButtons;
            }
        }

        string IObjectMetaInfoAccessor.ObjectName
        {
            get
            {
                return base.ObjectName;
            }
        }
    }
}
