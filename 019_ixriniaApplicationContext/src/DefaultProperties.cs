/*
 * Declares the default property set for form controls. Each auto-property carries a code from
 * FieldPropertyCodes plus designer attributes, and the class holds no logic of its own.
 * Browsable(false) hides properties from browsers, ReadOnly marks them uneditable there, and
 * internal setters limit writes to this assembly. DefaultValue records defaults, some as text even
 * for short and color properties, others as numbers or booleans. RuntimeOnly and DontSave mark the
 * remaining special cases.
 */
using System;
using System.ComponentModel;
using ixrinia.Controls;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Fonts;
using Value = ixrinia.Objects.Value;

namespace ixrinia.ApplicationContext
{
	public class DefaultProperties
	{
		/// <summary>
		/// ParenthesizePropertyName makes a property grid show the name in parentheses, which also
		/// sorts it to the top.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.NAME)]
		[ParenthesizePropertyName]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Tag and HiddenTag are hidden from property browsers but stay publicly settable.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.TAG)]
		[Browsable(false)]
		public string Tag
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_HIDDEN_TAG)]
		[Browsable(false)]
		public string HiddenTag
		{
			get;
			set;
		}

		/// <summary>
		/// Type is runtime-only and read-only to browsers, its setter is internal, and its default
		/// is the text "0" rather than a number.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.TYPE)]
		[RuntimeOnly]
		[ReadOnly(true)]
		[DefaultValue("0")]
		public short Type
		{
			get;
            internal set;
		}

		/// <summary>
		/// Row and Column, like Type, can only be assigned from within this assembly.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.ROW)]
		[ReadOnly(true)]
		public short Row
		{
			get;
			internal set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.COLUMN)]
		[ReadOnly(true)]
		public short Column
		{
			get;
			internal set;
		}

		/// <summary>
		/// Alignment records no default.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.ALIGNMENT)]
		public short Alignment
		{
			get; set;
		}

		/// <summary>
		/// BorderColor records no default, unlike BackColor and ForeColor.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_BORDERCOLOR)]
		public LookColor BorderColor
		{
			get;
			set;
		}

		/// <summary>
		/// BorderStyle and BorderWidth give their defaults as strings although the properties are
		/// short.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_BORDERSTYLE)]
		[DefaultValue("0")]
		public short BorderStyle
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_BORDERWIDTH)]
		[DefaultValue("1")]
		public short BorderWidth
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_TEXTSTYLE)]
		[DefaultValue("0")]
		public short TextStyle
		{
			get;
			set;
		}

		/// <summary>
		/// Text and Caption default to their own property names as text.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_TEXT)]
		[DefaultValue("Text")]
		public string Text
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_CAPTION)]
		[DefaultValue("Caption")]
		public string Caption
		{
			get;
			set;
		}

		/// <summary>
		/// This string property shares its name with the aliased ixrinia.Objects.Value type.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_VALUE)]
		public string Value
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_PICTURE)]
		public string Picture
		{
			get;
			set;
		}

		/// <summary>
		/// Picture16 and Picture256 are marked DontSave, unlike Picture.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_PICTURE16)]
		[DontSave]
		public string Picture16
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_PICTURE256)]
		[DontSave]
		public string Picture256
		{
			get;
			set;
		}

		/// <summary>
		/// The picture layout properties from PictureAlignment through PictureTile are plain shorts
		/// with no recorded defaults.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_PICTUREALIGNMENT)]
		public short PictureAlignment
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_PICTURECOLOR)]
		public short PictureColor
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_PICTUREOPACITY)]
		public short PictureOpacity
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_PICTUREQUALITY)]
		public short PictureQuality
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_PICTURESIZE)]
		public short PictureSize
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_PICTURETILE)]
		public short PictureTile
		{
			get;
			set;
		}

		/// <summary>
		/// Visible and Enabled default to true; Blink defaults to false.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.VISIBLE)]
		[DefaultValue(true)]
		public bool Visible
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_ENABLED)]
		[DefaultValue(true)]
		public bool Enabled
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_BLINK)]
		[DefaultValue(false)]
		public bool Blink
		{
			get;
			set;
		}

		/// <summary>
		/// BackColor and ForeColor defaults are named colors given as text, while MaskColor and
		/// HoverColor use hexadecimal text.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_BACKCOLOR)]
		[DefaultValue("Button Face")]
		public LookColor BackColor
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_FORECOLOR)]
		[DefaultValue("Button Text")]
		public LookColor ForeColor
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_MASKCOLOR)]
		[DefaultValue("0x00C0C0C0")]
		public LookColor MaskColor
		{
			get;
			set;
		}

		/// <summary>
		/// UseMaskColor defaults to true while UseHoverColor defaults to false.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_USEMASKCOLOR)]
		[DefaultValue(true)]
		public bool UseMaskColor
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_HOVERCOLOR)]
		[DefaultValue("0x000000FF")]
		public LookColor HoverColor
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_USEHOVERCOLOR)]
		[DefaultValue(false)]
		public bool UseHoverColor
		{
			get;
			set;
		}

		/// <summary>
		/// BackStyle records no default.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_BACKSTYLE)]
		public short BackStyle
		{
			get;
			set;
		}

		/// <summary>
		/// GroupStart, TabStop and TakeFocusOnClick all default to false.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_GROUPSTART)]
		[DefaultValue(false)]
		public bool GroupStart
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_TABSTOP)]
		[DefaultValue(false)]
		public bool TabStop
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_TAKEFOCUSONCLICK)]
		[DefaultValue(false)]
		public bool TakeFocusOnClick
		{
			get;
			set;
		}

		/// <summary>
		/// AutoSize and UseMnemonic default to false, WordWrap to true.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_AUTOSIZE)]
		[DefaultValue(false)]
		public bool AutoSize
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_USEMNEMONIC)]
		[DefaultValue(false)]
		public bool UseMnemonic
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_WORDWRAP)]
		[DefaultValue(true)]
		public bool WordWrap
		{
			get;
			set;
		}

		/// <summary>
		/// The three font style flags default to false, and FontName records no default.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_FONTITALIC)]
		[DefaultValue(false)]
		public bool FontItalic
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_FONTUNDERLINE)]
		[DefaultValue(false)]
		public bool FontUnderline
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_FONTBOLD)]
		[DefaultValue(false)]
		public bool FondBold
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_FONTNAME)]
		public string FontName
		{
			get;
			set;
		}

		/// <summary>
		/// Typed short with a default of "8"; the property code, not the CLR type, identifies the
		/// property to scripts.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_FONTSIZE)]
		[DefaultValue("8")]
		public short FontSize
		{
			get;
			set;
		}

		/// <summary>
		/// Typed short with a numeric default, like Top and Width.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.HEIGHT)]
		[DefaultValue(0)]
		public short Height
		{
			get;
			set;
		}

		/// <summary>
		/// Left's numeric 0 default matches Height's.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.LEFT)]
		[DefaultValue(0)]
		public short Left
		{
			get;
			set;
		}

		/// <summary>
		/// The event properties from OnClick through OnDrop hold strings and record no defaults.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_ONCLICK)]
		public string OnClick
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_ONDBLCLICK)]
		public string OnDblClick
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_ONGOTFOCUS)]
		public string OnGotFocus
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_ONLOSTFOCUS)]
		public string OnLostFocus
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_ONCHANGE)]
		public string OnChange
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_ONMOUSEENTER)]
		public string OnMouseEnter
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_ONMOUSEEXIT)]
		public string OnMouseExit
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_ONDROP)]
		public string OnDrop
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.TOP)]
		[DefaultValue(0)]
		public short Top
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.WIDTH)]
		[DefaultValue(0)]
		public short Width
		{
			get;
			set;
		}

		/// <summary>
		/// Variable, AutoTab and UpperCase record no defaults.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.VARIABLE)]
		public string Variable
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_AUTOTAB)]
		public bool AutoTab
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_UPPERCASE)]
		public bool UpperCase
		{
			get;
			set;
		}

		/// <summary>
		/// Format defaults to numeric 0, and DisplayFormat has no default.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_FORMAT)]
		[DefaultValue(0)]
		public short Format
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_DISPLAYFORMAT)]
		public string DisplayFormat
		{
			get;
			set;
		}

		/// <summary>
		/// FormattedText is runtime-only and read-only, with an assembly-internal setter like Type.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_FORMATTEDTEXT)]
		[RuntimeOnly]
		[ReadOnly(true)]
		public string FormattedText
		{
			get;
            internal set;
        }

		/// <summary>
		/// BuddyKey defaults to 0; the other Buddy properties are strings without defaults.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_BUDDYKEY)]
		[DefaultValue(0)]
		public short BuddyKey
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_BUDDYCONTROL)]
		public string BuddyControl
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_BUDDYPROPERTY)]
		public string BuddyProperty
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_BUDDYVALUE)]
		public string BuddyValue
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_TOOLTIPTEXT)]
		public string ToolTipText
		{
			get;
			set;
		}

		/// <summary>
		/// CCSID, DataSource and DataField are plain strings with no defaults.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_CCSID)]
		public string CCSID
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_DATASOURCE)]
		public string DataSource
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_DATAFIELD)]
		public string DataField
		{
			get;
			set;
		}

		/// <summary>
		/// TabIndex is read-only to browsers and set only inside this assembly.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_TABINDEX)]
		[DefaultValue(true)]
		[ReadOnly(true)]
		public short TabIndex
		{
			get;
            internal set;
		}

		/// <summary>
		/// TabColor shares BackColor's "Button Face" default text.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_TAB_COLOR)]
		[DefaultValue("Button Face")]
		public LookColor TabColor
		{
			get;
			set;
		}

		/// <summary>
		/// Unlike the short position properties this is an int; it is runtime-only with default 0
		/// and a public setter.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_FORM_CONTROLS_COLLECTION_INDEX)]
		[RuntimeOnly]
		[DefaultValue(0)]
		public int FormControlsCollectionIndex
		{
			get;
			set;
		}

		[PropertyCode(Fields.FieldPropertyCodes.RP_HYPERLINK)]
		public string Hyperlink
		{
			get;
			set;
		}

		/// <summary>
		/// AllowDrop defaults to false.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_ALLOW_DROP)]
		[DefaultValue(false)]
		public bool AllowDrop
		{
			get;
			set;
		}

		/// <summary>
		/// DroppedFiles is a read-only array set only inside this assembly; with no initializer it
		/// starts as null.
		/// </summary>
		[PropertyCode(Fields.FieldPropertyCodes.RP_DROP_FILES)]
		[ReadOnly(true)]
		public String[] DroppedFiles
		{
			get;
            internal set;
        }
    }
}
