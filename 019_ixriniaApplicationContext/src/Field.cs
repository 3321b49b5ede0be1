/*
 * Wraps one host screen field as a scriptable control. Most properties are stored in the host
 * field's PropertyBag and fall back to defaults from the screen, its display attributes, the host
 * format word, the OpenAccess info or the parent field. A layout object, created lazily by the
 * screen layout, supplies pixel geometry and is released again on reset or disposal. User edits
 * flow from SetFieldText into the host field's Text and OutputText, and PrepareOutput rewrites
 * OutputText per control type. Update and UpdateString later send that text to the host session
 * with a cursor move, shift-edit cleanup, right-adjust fill and an exit key. Events, buddy
 * controls, tab navigation and script variables all go through the owning Screen, which nearly
 * every member reads.
 */
namespace ixrinia.ApplicationContext
{
    using ixrinia.Communications;
    using ixrinia.Configuration;
    using ixrinia.Fields;
    using ixrinia.Fields.Interfaces;
    using ixrinia.Objects;
    using ixrinia.Recognition;
    using ixrinia.Repository.Interfaces;
    using ixrinia.Resources;
    using ixrinia.Runtime;
    using ixrinia.Utilities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;
    using ixrinia.Utilities.Logging;

    /// <summary>
    /// Base control type for screen fields. Derived controls override the virtual properties and
    /// defaults, while the storage, host update and event handling here are shared.
    /// </summary>
    [DebuggerDisplay("Field(Class: {Class}, Type: {Type}, Row: {HostRow}, Col: {HostColumn}), ID: {ID}, Name: {Name})")]
    public class Field : DynamicObjectAccessor, IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered, ICloneable, ISupportsOpenAccessFieldInfo, IDisposable
    {
        /// <summary>
        /// Shared meta info for plain Field instances, so the ObjectMetaInfo getter only needs the
        /// registry or reflection for derived types.
        /// </summary>
        private static readonly ObjectMetaInfo s_ObjectMetaInfo = new ObjectMetaInfo(typeof(Field));

        private IFieldLayout m_Layout;

        /// <summary>
        /// The layout of this field, made by the screen's layout on first use and released again
        /// by ResetLayout and Dispose.
        /// </summary>
        public IFieldLayout Layout => m_Layout ??= Screen.ScreenLayout.CreateFieldLayout(this, () => PropertyBag, name => OnPropertyChanged(name));

        private Screen m_Screen;
        /// <summary>
        /// Used only for added fields; the FFW getter reassigns and refills it on every read.
        /// </summary>
        private FieldFormatWord m_FFW;
        private HostField m_HostField;
        /// <summary>
        /// Filled on the first read of ObjectMetaInfo and returned as is afterwards; because it is
        /// protected, derived types can assign it before that first read.
        /// </summary>
        protected ObjectMetaInfo m_ObjectMetaInfo;

        /// <summary>
        /// Upper limit enforced by the FontSize setter; larger values throw before anything is
        /// stored.
        /// </summary>
        public const int MaxFontSize = 9999;

        public bool IsGeneric
        {
            // True only for instances of exactly Field; every derived control type returns false.
            get { return GetType() == typeof(Field); }
        }

        /// <summary>
        /// The object meta info of this field type, cached to avoid unnecessary reflection overhead.
        /// </summary>
        public virtual ObjectMetaInfo ObjectMetaInfo
        {
            get
            {
                // Plain fields share the static instance. Derived types look themselves up in the
                // registry and build new meta info only when the registry has no entry. Either way
                // the result is cached per instance.
                if (m_ObjectMetaInfo != null)
                {
                    return m_ObjectMetaInfo;
                }
                else if (GetType() == typeof(Field))
                {
                    m_ObjectMetaInfo = s_ObjectMetaInfo;
                }
                else
                {
                    m_ObjectMetaInfo = ObjectMetaInfoRegistry.Get(GetType()) ?? new ObjectMetaInfo(GetType());
                }
                return m_ObjectMetaInfo;
            }
        }


        #region IField implementation

        IScreen IField.Screen
        {
            [DebuggerStepThrough]
            get { return Screen; }
            set { Screen = (Screen)value; }
        }


        [Browsable(false)]
        [XmlIgnore]
        public Screen Screen
        {
            [DebuggerStepThrough]
            get { return m_Screen; }
            set { m_Screen = value; }
        }

        IField IField.Parent
        {
            get
            {
                return FieldParent;
            }
            set
            {
                // Accepts only null or a Field; any other IField implementation raises
                // NotSupportedException.
                if (value == null || value is Field)
                {
                    FieldParent = (Field)value;
                    return;
                }

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the parent field, or the screen if there is no parent field.
        /// </summary>
        public override object Parent
        {
            get
            {
                // Falls back to the Screen only when no parent field resolves, so walking Parent
                // upward ends at the screen.
                return FieldParent != null ? (object)FieldParent : (object)Screen;
            }
        }

        /// <summary>
        /// Gets the parent field
        /// </summary>
        public Field FieldParent
        {
            get
            {
                // The parent is found through the host field tree and mapped back to a Field by
                // host index. An index at or beyond the screen's FieldCount yields null rather
                // than an exception.
                HostField parentHostField = HostField.Parent;
                if (parentHostField == null)
                {
                    return null;
                }

                Screen screen = Screen;
                return parentHostField.Index < screen.FieldCount ? screen[parentHostField.Index] : null;
            }
            set
            {
                // Clearing writes ParentID -1, the property's declared default, and detaches the
                // host field. ParentID is written only when it differs from the stored value.
                if (value == null)
                {
                    if (ParentID != -1)
                    {
                        ParentID = -1;
                    }
                    HostField.Parent = null;
                }
                else
                {
                    // A field passed as its own parent is ignored, so the current parent stays in
                    // place.
                    if (this != value)
                    {
                        if (ParentID != value.ID)
                        {
                            ParentID = value.ID;
                        }
                        HostField.Parent = value.HostField;
                    }
                }
            }
        }

        [PropertyCategory("Position")]
        [Description("Gets or sets the DataGrid column name to horizontally align this control with.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.ALIGN_TO_GRID_COLUMN)]
        [PropertyEditor("ColumnNamePropertyEditor")]
        [DesignOnly(true)]
        [Browsable(false)]
        [SupportedProduct(SupportedProduct.Enterprise)]
        public virtual string AlignToGridColumn
        {
            get { return GetText(FieldPropertyCodes.ALIGN_TO_GRID_COLUMN, AlignToGridColumnDefault); }
            set { SetText(FieldPropertyCodes.ALIGN_TO_GRID_COLUMN, value); }
        }

        /// <summary>
        /// Plain auto property that serves as the fallback for AlignToGridColumn; it is not kept in
        /// the PropertyBag.
        /// </summary>
        public string AlignToGridColumnDefault
        {
            get;
            set;
        }

        public virtual LookColor BackColorDefault
        {
            // Colour the screen's display attributes pick for this field's display category and
            // raw host attribute bits.
            get { return Screen.DisplayAttributes.BackgroundColor(this.DisplayCategory, HostField.HostAttribute.ToUInt32()); }
        }

        public virtual LookColor BackColor
        {
            // A screen-wide default colour, when the screen returns one, takes precedence over the
            // per-attribute colour from BackColorDefault.
            get { return GetColor(FieldPropertyCodes.BACK_COLOR, Screen.BackColorDefault ?? this.BackColorDefault); }
            set
            {
                // BackStyleDefault tests whether BackColor is set, so a BackColor change is also
                // announced as a BackStyle change.
                base["BackColor"] = value;
                OnPropertyChanged("BackStyle");
            }
        }

        public virtual BackStyle BackStyleDefault
        {
            get
            {
                // Opaque for reverse-image host fields and for fields with their own BackColor. It
                // is also opaque when the screen has no BackColor set and the effective colour
                // differs from the screen's, compared as COLORREF values. Otherwise the field is
                // transparent and the screen shows through.
                if (HostField.IsReverse)
                {
                    return BackStyle.NonTransparent;
                }

                if (IsSet("BackColor"))
                {
                    return BackStyle.NonTransparent;
                }

                if (!Screen.IsSet("BackColor") && BackColor.ToCOLORREF() != Screen.BackColor.ToCOLORREF())
                {
                    return BackStyle.NonTransparent;
                }

                return BackStyle.Transparent;
            }
        }

        public virtual BackStyle BackStyle
        {
            get
            {
                BackStyle bs = (BackStyle)GetValue(FieldPropertyCodes.BACK_STYLE, BackStyleDefault);
                // A stored UseDefault behaves the same as no stored value.
                return BackStyle.UseDefault == bs ? BackStyleDefault : bs;
            }
            set
            {
                // Compared with the effective style, defaults included, so assigning the style
                // already in effect stores nothing and raises no BackColor change.
                if (value != BackStyle)
                {
                    base["BackStyle"] = value;
                    OnPropertyChanged("BackColor");
                }
            }
        }

        public virtual string BuddyControl
        {
            get { return (string)this["BuddyControl"]; }
            set
            {
                // Remove space characters
                int space = 0;
                // Every space is removed before storing, so "Field A 1" becomes "FieldA1". The
                // search resumes at the same index because each removal shifts the next character
                // into it.
                while ((space = value.IndexOf(' ', space)) >= 0)
                {
                    value = value.Remove(space, 1);
                }

                SetText(FieldPropertyCodes.BUDDY_CONTROL, value);
            }
        }

        public virtual string BuddyProperty
        {
            get { return (string)this["BuddyProperty"]; }
            set
            {
                // Remove space characters
                int space = 0;
                // Same space stripping as BuddyControl, before the value is stored under
                // BUDDY_PROPERTY.
                while ((space = value.IndexOf(' ', space)) >= 0)
                {
                    value = value.Remove(space, 1);
                }

                SetText(FieldPropertyCodes.BUDDY_PROPERTY, value);
            }
        }

        public virtual string Caption
        {
            get
            {
                // Unset Text has preference although the default Caption is the HostField.VisibleText.
                string defValue = HostField.VisibleText;
                // Default chain, weakest first: the visible host text, then a stored Text if this
                // control type exposes a Text property, then the stored Caption itself.
                if (ObjectMetaInfo.HasProperty(this, "Text"))
                {
                    defValue = GetText(FieldPropertyCodes.TEXT, defValue);
                }

                return GetText(FieldPropertyCodes.CAPTION, defValue);
            }
            set
            {
                // Unsetting Text so that Caption is used.
                PropertyBag.Remove((ushort)FieldPropertyCodes.TEXT);
                SetText(FieldPropertyCodes.CAPTION, value);
            }
        }

        /// <summary>
        /// The screen's calendar is the fallback, read as its integer value because GetLong takes
        /// an int default.
        /// </summary>
        public virtual int CalendarIDDefault { get { return (int)Screen.CalendarID; } }

        public virtual CalendarID CalendarID
        {
            get { return (CalendarID)GetLong(FieldPropertyCodes.CALENDAR_ID, CalendarIDDefault); }
            set { SetLong(FieldPropertyCodes.CALENDAR_ID, (int)value); }
        }

        public virtual byte Charset
        {
            // Derived from the effective CCSID on every read; Charset has no stored value of its
            // own.
            get { return (byte)CodePage.TranslateECPInfo(CCSID); }
        }

        /// <summary>
        /// The host column is 0-based and this value is 1-based, so host column 0 reads as 1.
        /// </summary>
        [PropertyCategory("Misc")]
        [Description("Gets the host column of the first character position of the field.")]
        [PropertyCode(FieldPropertyCodes.COLUMN)]
        public virtual int Column
        {
            // Column and row should not exist for added fields and return 0.
            get { return HostField.IsAdded ? 0 : HostField.Column + 1; }
        }

        public virtual int CCSIDDefault
        {
            get
            {
                // An OpenAccess CCSID other than 0 overrides the screen's CCSID; 0 means the
                // OpenAccess info gives none.
                int screenCCSID = Screen.CCSID;

                // When using OpenAccess, field level method getStringValue will return the character based on this value
                // instead of checking the screen value.
                // Fix default CCSID for OpenAccess
                if (HostField.OA.CCSID != 0)
                {
                    screenCCSID = HostField.OA.CCSID;
                }

                return screenCCSID;
            }
        }

        public virtual int CCSID
        {
            // The getter reads the host field's CCSID, not the stored property that the setter
            // writes, and CCSIDDefault is not consulted here.
            get { return HostField.CCSID; }
            set { SetLong(FieldPropertyCodes.CCSID, value); }
        }

        [PropertyCategory("Misc")]
        [Description("This value can be used to nominate a custom CSS class(es).")]
        [SupportedProduct(SupportedProduct.Web)]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.CSS_CLASS)]
        [Advanced]
        public virtual string CssClass
        {
            get
            {
                return (string)this["CssClass"];
            }
            set
            {
                // Values that fail CSS validation throw before anything is stored.
                if (!Validate.IsValidCss(value)) { throw new ArgumentException("Invalid CssClass entry"); }

                this["CssClass"] = value;
            }
        }

        public virtual string DataSource
        {
            get
            {
                return (string)this["DataSource"];
            }
            set
            {
                // Outside design mode the setter throws through ThrowReadOnlyPropertyException, so
                // DataSource can only be changed in the designer.
                if (!Screen.IsDesignMode) { ThrowReadOnlyPropertyException("DataSource"); }

                this["DataSource"] = value;
            }
        }

        public virtual string DataField
        {
            get
            {
                return (string)this["DataField"];
            }
            set
            {
                // Same design-mode-only rule as DataSource.
                if (!Screen.IsDesignMode) { ThrowReadOnlyPropertyException("DataField"); }

                this["DataField"] = value;
            }
        }

        public virtual string DateFormatDefault
        {
            // The OpenAccess date format wins when it is present; otherwise the screen's date
            // format applies.
            get { return HostField.OA.DateFormat != null ? HostField.OA.DateFormat : Screen.DateFormat; }
        }

        public virtual string DateFormat
        {
            get { return GetText(FieldPropertyCodes.DATE_FORMAT, DateFormatDefault); }
            set { SetText(FieldPropertyCodes.DATE_FORMAT, value); }
        }

        public virtual DbcsType DBCSType
        {
            get { return HostField.DBCSType; }
        }

        public virtual string DecimalSymbolDefault
        {
            get { return Screen.DecimalSymbol; }
        }

        public virtual string DecimalSymbol
        {
            get { return GetText(FieldPropertyCodes.DECIMAL_SYMBOL, DecimalSymbolDefault); }
            set { SetText(FieldPropertyCodes.DECIMAL_SYMBOL, value); }
        }

        public virtual string DigitGroupingSymbolDefault
        {
            get { return Screen.DigitGroupingSymbol; }
        }

        public virtual string DigitGroupingSymbol
        {
            get { return GetText(FieldPropertyCodes.DIGIT_GROUPING_SYMBOL, DigitGroupingSymbolDefault); }
            set { SetText(FieldPropertyCodes.DIGIT_GROUPING_SYMBOL, value); }
        }

        public virtual DisplayCategory DisplayCategory
        {
            // Base fields always use the BACKGROUND category, which selects the font, colour and
            // CSS defaults below; derived types can override it.
            get { return DisplayCategory.BACKGROUND; }
        }

        public virtual bool EnabledDefault { get { return this.Screen.Enabled; } }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which determines whether the control can respond to user input.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.ENABLED),]
        public virtual bool Enabled
        {
            get
            {
                // Without a stored value this follows Screen.Enabled, so disabling the screen
                // disables every field that has no Enabled value of its own.
                return (bool)this["Enabled", EnabledDefault];
            }
            set
            {
                base["Enabled"] = value;
            }
        }

        FieldFormatWord IField.FFW
        {
            get { return FFW; }
        }

        /// <summary>
        /// For added fields this FFW is built from the host field FFW and this field's properties.
        /// It is kept locally because we do not want to permanently change the host's FFW.
        /// </summary>
        public ref FieldFormatWord FFW
        {
            get
            {
                // Non-added fields return a reference straight into the host field's format word,
                // so writes through it change the host field.
                if (!HostField.IsAdded)
                {
                    return ref HostField.FieldFormatWord;
                }

                // Added fields get the host word with three values replaced from this field's
                // properties. Shift edit comes from FORMAT through FieldShiftEditCode.
                // Right-adjust fill comes from RIGHT_ADJUST_FILL, defaulting to 6 for numeric host
                // fields and 0 otherwise. Monocase comes from IS_MONOCASE, defaulting to false.
                m_FFW = HostField.FieldFormatWord;
                m_FFW.FieldShiftEdit = FieldShiftEditCode;
                m_FFW.RightAdjustFill = (RightAdjustFillCodes)(byte)GetShort(FieldPropertyCodes.RIGHT_ADJUST_FILL, (short)(HostField.IsNumeric ? 6 : 0));
                m_FFW.IsMonocase = GetBoolean(FieldPropertyCodes.IS_MONOCASE, false);
                return ref m_FFW;
            }
        }

        FieldShiftEditCodes FieldShiftEditCode
        {
            get
            {
                // When FORMAT is unset, the host's shift edit code is read back as a Format value.
                // Date, Time, Mask and Timestamp collapse to General, and Capitalized collapses to
                // Uppercase. Any other value passes through numerically.
                short fesDefault = (short)(int)HostField.FieldFormatWord.FieldShiftEdit;
                Format fesDefaultAsFormat = (Format)GetShort(FieldPropertyCodes.FORMAT, fesDefault);

                switch (fesDefaultAsFormat)
                {
                    case Format.Date:
                    case Format.Time:
                    case Format.Mask:
                    case Format.Timestamp:
                        fesDefaultAsFormat = Format.General;
                        break;
                    case Format.Capitalized:
                    case Format.Uppercase:
                        fesDefaultAsFormat = Format.Uppercase;
                        break;
                }
                return (FieldShiftEditCodes)(byte)(int)fesDefaultAsFormat;
            }
        }

        public FieldClass Class
        {
            get { return HostField.Class; }
        }

        [PropertyCategory("Runtime")]
        [Description("Gets the field category.")]
        [RuntimeOnly]
        [PropertyCode(FieldPropertyCodes.CATEGORY)]
        public FieldClass Category
        {
            // Alias of Class, exposed under its own property code for scripts.
            get { return Class; }
        }

        public virtual string FontName
        {
            get
            {
                return (string)this["FontName", FontNameDefault];
            }
            set
            {
                // The store and the live refresh run inside ScopePropertyChanged; only a classic
                // layout has its font refreshed directly here.
                using (new ScopePropertyChanged(this, "FontName"))
                {
                    SetText(FieldPropertyCodes.FONT_NAME, value);

                    // Update control object live, if available
                    if (Layout is IClassicFieldLayout legacyFieldLayout)
                    {
                        legacyFieldLayout.UpdateFont();
                    }
                }
            }
        }

        public virtual string FontNameDefault
        {
            get { return Screen.DisplayAttributes[DisplayCategory].FontName; }
        }

        public virtual int FontSize
        {
            get
            {
                return (int)this["FontSize", FontSizeDefault];
            }
            set
            {
                // The check runs before the cast to short in SetShort, so no stored size exceeds
                // 9999; no lower bound is checked here.
                if (value > MaxFontSize)
                {
                    throw new Exception(string.Format(ResourceStrings.FontSizeTooBig, MaxFontSize));
                }
                using (new ScopePropertyChanged(this, "FontSize"))
                {
                    SetShort(FieldPropertyCodes.FONT_SIZE, (short)value);

                    // Update control object live, if available
                    if (Layout is IClassicFieldLayout legacyFieldLayout)
                    {
                        legacyFieldLayout.UpdateFont();
                    }
                }
            }
        }

        public virtual int FontSizeDefault
        {
            get { return Screen.DisplayAttributes[DisplayCategory].FontSize; }
        }

        public virtual bool FontBold
        {
            get
            {
                return (bool)this["FontBold", FontBoldDefault];
            }
            set
            {
                using (new ScopePropertyChanged(this, "FontBold"))
                {
                    // Booleans are stored as the shorts 1 and 0.
                    SetShort(FieldPropertyCodes.FONT_BOLD, (short)(value ? 1 : 0));

                    // Update control object live, if available
                    if (Layout is IClassicFieldLayout legacyFieldLayout)
                    {
                        legacyFieldLayout.UpdateFont();
                    }
                }
            }
        }

        public virtual bool FontBoldDefault
        {
            get { return Screen.DisplayAttributes[DisplayCategory].IsFontBold; }
        }

        public virtual bool FontItalic
        {
            get
            {
                return (bool)this["FontItalic", FontItalicDefault];
            }
            set
            {
                using (new ScopePropertyChanged(this, "FontItalic"))
                {
                    SetShort(FieldPropertyCodes.FONT_ITALIC, (short)(value ? 1 : 0));

                    // Update control object live, if available
                    if (Layout is IClassicFieldLayout legacyFieldLayout)
                    {
                        legacyFieldLayout.UpdateFont();
                    }
                }
            }
        }

        public virtual bool FontItalicDefault
        {
            get { return Screen.DisplayAttributes[DisplayCategory].IsFontItalic; }
        }

        public virtual bool FontUnderline
        {
            get
            {
                return (bool)this["FontUnderline", FontUnderlineDefault];
            }
            set
            {
                using (new ScopePropertyChanged(this, "FontUnderline"))
                {
                    SetShort(FieldPropertyCodes.FONT_UNDERLINE, (short)(value ? 1 : 0));

                    // Update control object live, if available
                    if (Layout is IClassicFieldLayout legacyFieldLayout)
                    {
                        legacyFieldLayout.UpdateFont();
                    }
                }
            }
        }

        public virtual bool FontUnderlineDefault
        {
            get
            {
                // Starts from the category's font. Protected fields whose host attribute is
                // underlined are forced to underline. Protected fields are then cleared again when
                // the host screen's ShowExIgnoreUnderline is set; that rule runs last, so it wins
                // over the first.
                var fontUnderline = Screen.DisplayAttributes[DisplayCategory].IsFontUnderline;

                // Underline field if necessary, also apply if protected
                if (!fontUnderline && HostField.IsProtected && HostField.HostAttribute.IsUnderlined)
                {
                    fontUnderline = true;
                }

                // Ignore underline dev flag
                if (HostField.IsProtected && Screen.HostScreen.ShowExIgnoreUnderline)
                {
                    fontUnderline = false;
                }

                return fontUnderline;
            }
        }

        [PropertyCategory("Runtime")]
        [Description("Gets the index of this control in Form's ControlCollection property.")]
        [PropertyCode(FieldPropertyCodes.FORM_CONTROLS_COLLECTION_INDEX)]
        [RuntimeOnly]
        public int FormControlsCollectionIndex
        {
            get
            {
                // A missing collection and a field absent from it both give 0, the same as the
                // index of the first control.
                ControlCollection controlCollection = Screen.Controls;
                if (controlCollection != null)
                {
                    int foundControlIndex = controlCollection.IndexOf(this);
                    if (foundControlIndex >= 0)
                    {
                        return foundControlIndex;
                    }
                }

                return 0;
            }
        }

        public bool HasText
        {
            get { return HostField.HasText; }
        }

        public bool HasNoText
        {
            get { return !HasText; }
        }

        public bool HasWindow
        {
            // Only zapped fields and the skip and static host types report no window; every other
            // field type has one.
            get
            {
                // Zapped and other excluded types have no window.

                if (HostField.IsZapped)
                {
                    return false;
                }

                if (HostField.Type == FieldType.SkipField || HostField.Type == FieldType.StaticField)
                {
                    return false;
                }

                return true;
            }
        }

        public bool HasNoWindow
        {
            get { return !HasWindow; }
        }

        [PropertyCategory("Position")]
        [Description("Gets or sets the height of the control (in pixels).")]
        [DefaultValue(30)]
        [PropertyCode(FieldPropertyCodes.HEIGHT)]
        [PropertyTypeCode(PropertyTypeCode.Int32)]
        public virtual int Height
        {
            // Only fixed layouts carry pixel geometry. With any other layout, reads give 0 and
            // writes are dropped; Left, Top and Width follow the same rule.
            get { return (Layout is IFixedLayout legacyLayout) ? legacyLayout.Height : 0; }
            set
            {
                if (Layout is IFixedLayout legacyLayout)
                {
                    legacyLayout.Height = value;
                }
            }
        }

        /// <summary>
        /// Writes straight into the host field. Unlike Row, this value is 0-based and is not zeroed
        /// for added fields.
        /// </summary>
        public virtual int HostRow
        {
            get
            {
                return HostField.Row;
            }
            set
            {
                HostField.Row = value;
            }
        }

        public virtual int HostColumn
        {
            get
            {
                return HostField.Column;
            }
            set
            {
                HostField.Column = value;
            }
        }

        public virtual int HostLength
        {
            get
            {
                return HostField.Length;
            }
            set
            {
                HostField.Length = value;
            }
        }

        public virtual HostField HostField
        {
            get { return m_HostField; }
            set { m_HostField = value; }
        }

        public virtual string HostText
        {
            get
            { return HostField.VisibleText; }
        }

        [Browsable(false)]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.ID)]
        [ReadOnly(true)]
        public virtual int ID
        {
            // The host field holds the ID as an unsigned value, and the setter also mirrors it
            // into the ID property, so the host field and the bag both carry it.
            get
            {
                return (int)HostField.ID;
            }
            set
            {
                HostField.ID = (uint)value;
                SetLong(FieldPropertyCodes.ID, value);
            }
        }

        public int Index
        {
            get { return HostField.Index; }
        }

        public virtual bool IsAdded
        {
            get { return HostField.IsAdded; }
            set { HostField.IsAdded = value; }
        }

        public virtual bool IsAutoEnter
        {
            get
            {
                // Reads the host field's format word, not the FFW assembled for added fields.
                return HostField.FieldFormatWord.IsAutoEnter;
            }
        }

        public bool IsProtected
        {
            get { return HostField.IsProtected; }
        }

        public bool IsRightToLeft
        {
            get { return HostField.IsRightToLeft; }
            set { HostField.IsRightToLeft = value; }
        }

        public bool IsZapped
        {
            get { return HostField.IsZapped; }
        }

        [PropertyCategory("Position")]
        [Description("Gets or sets the position (in pixels) of the left edge of this control (relative to the form or parent control).")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.LEFT)]
        [PropertyTypeCode(PropertyTypeCode.Int32)]
        public virtual int Left
        {
            get { return (Layout is IFixedLayout legacyLayout) ? legacyLayout.Left : 0; }
            set
            {
                if (Layout is IFixedLayout legacyLayout)
                {
                    legacyLayout.Left = value;
                }
            }
        }

        public Field Link
        {
            get
            {
                // The linked host field is mapped back to the screen's Field by host index; no
                // link gives null.
                HostField linkField = HostField.Link;
                if (linkField is null)
                {
                    return null;
                }

                return Screen[linkField.Index];
            }

            set { HostField.Link = value.HostField; }
        }

        [PropertyCategory( "Misc" )]
		[Description( "Gets or sets whether the control can be moved or resized." )]
		[DefaultValue( false )]
		[PropertyCode( FieldPropertyCodes.LOCKED )]
		[DesignOnly(true)]
		public virtual bool Locked
		{
			get { return (bool)this["Locked"]; }
			set { this["Locked"] = value; }
		}

		public virtual string NameDefault
		{
			get
			{
				// The OpenAccess name, or an empty string, is only the fallback here; a stored
				// NAME text replaces it.
				var sanitizedMask = string.Empty;
				if (!string.IsNullOrEmpty(HostField.OA.Name))
				{
					sanitizedMask = HostField.OA.Name;
				}

				return GetText(FieldPropertyCodes.NAME, sanitizedMask);
			}
		}

        [PropertyCategory("Misc")]
        [Description("Gets the name used to identify this control.")]
        [DefaultValue("")]
        [ParenthesizePropertyName]
        [PropertyCode(FieldPropertyCodes.NAME)]
        public virtual string Name
        {
            get
            {
                return (string)this["Name", NameDefault];
            }
            set
            {
                // Invalid names throw before any change. A real change also raises Summary, which
                // prefers the name, and tells the screen's control collection about the rename.
                if (!Validate.IsValidName(value)) { throw new ArgumentException("Invalid name: \"" + value + "\""); }

                if (value != Name)
                {
                    base["Name"] = value;
                    OnPropertyChanged("Summary");
                    Screen.Controls.ControlRenamed();
                }
            }
        }

        public virtual string NumericFormatDefault { get { return Screen.NumericFormat; } }

        public virtual string NumericFormat
        {
            get { return GetText(FieldPropertyCodes.NUMERIC_FORMAT, NumericFormatDefault); }
            set { SetText(FieldPropertyCodes.NUMERIC_FORMAT, value); }
        }

        [Browsable(false)]
        public ref OpenAccessFieldInfo OA
        {
            [DebuggerStepThrough]
            get
            {
                // Returned by reference so callers change the host field's OpenAccess info in
                // place, as the ReferenceField setter does.
                return ref HostField.OA;
            }
        }

        public int OldZOrder
        {
            // Reads the stored Z_ORDER property, or -1 if it is absent; this can differ from the
            // in-memory ZOrder held in m_ZOrder.
            get { return GetShort(FieldPropertyCodes.Z_ORDER, -1); }
        }

        public virtual string Picture
        {
            get
            {
                // A stored PICTURE wins over PictureDefault. Quotes around URLs are trimmed on
                // every read, not when the value is stored.
                return GetText(FieldPropertyCodes.PICTURE, PictureDefault).TrimQuotesFromUrls();
            }
            set
            {
                this["Picture"] = value;
            }
        }

        public virtual string PictureDefault
        {
            get
            {
                // PICTURE_NAME is preferred, with the PROPERTIES text as its fallback, and the
                // result is empty when neither exists.
                string pictureName = GetText(FieldPropertyCodes.PROPERTIES, string.Empty);
                return GetText(FieldPropertyCodes.PICTURE_NAME, pictureName);
            }
        }

        [Browsable(false)]
        [DefaultValue(-1)]
        [PropertyCode(FieldPropertyCodes.PARENT_ID)]
        public virtual int ParentID
        {
            get
            {
                // Converted rather than cast, so a stored value of another numeric type still
                // reads as an int.
                return Convert.ToInt32(this["ParentID"]);
            }
            set
            {
                this["ParentID"] = value;
            }
        }

        [PropertyCategory("Host Field")]
        [Description("Gets or sets the referenced field name for fields associated with an external host file (format: <FORMAT-NAME>/<FIELD-NAME> <LIBRARY>/<FILENAME>).")]
        [PropertyCode(FieldPropertyCodes.REFERENCE_FIELD)]
        [DesignOnly(true)]
        [Browsable(false)]
        public string ReferenceField
        {
            // Lives in the host field's OpenAccess info, not the PropertyBag, so the setter raises
            // the change itself; null reads as an empty string.
            get { return OA.ReferenceField ?? String.Empty; }
            set
            {
                OA.ReferenceField = value;
                OnPropertyChanged("ReferenceField");
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a value which determines the control's tab order.")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.TAB_INDEX),]
        [Advanced]
        [ReadOnly(true)]
        public virtual int TabIndex
        {
            // Tab order is the z-order. BaseZOrder raises TabIndex together with ZOrder, and
            // assigning TabIndex always throws.
            get { return this.ZOrder; }
            set
            {
                ThrowReadOnlyPropertyException("TabIndex");
            }
        }

        [PropertyCategory("Misc")]
        [Description("Gets the host row of the first character position of the field.")]
        [PropertyCode(FieldPropertyCodes.ROW)]
        public virtual int Row
        {
            // Column and row should not exist for added fields and return 0.
            get { return HostField.IsAdded ? 0 : HostField.Row + 1; }
        }


        public override ixrinia.Runtime.IRuntimeEnvironment RuntimeEnvironment
        {
            get { return this.Screen.RuntimeEnvironment; }
        }

        public virtual string Summary
        {
            get
            {
                // Summary is the field name, or else the first line of the field text in quotes.

                StringBuilder sb = new StringBuilder();
                // Name takes precedence. Otherwise the caption or text is quoted and cut at its
                // first CR or LF, so Total, a line break, then Due gives "Total" with its quotes.
                // With neither, the summary is empty.
                if (!string.IsNullOrEmpty(Name))
                {
                    sb.Append(Name);
                }
                else
                {
                    string text;
                    if (TryGetFieldText(out text))
                    {
                        int returnIndex = text.IndexOfAny(new[] { '\r', '\n' });
                        if (returnIndex >= 0)
                        {
                            text = text.Substring(0, returnIndex);
                        }

                        sb.Append("\"");
                        sb.Append(text);
                        sb.Append("\"");
                    }
                }
                return sb.ToString();
            }
        }

        public virtual bool TabStop
        {
            // Base fields never take a tab stop and reject assignment with
            // InvalidOperationException. As a result, SendActionKey only includes a plain Field
            // when it is the control it starts from.
            get { return false; }
            set { throw new System.InvalidOperationException(); }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets a additional user-defined information for a control.")]
        [DefaultValue("")]
        [PropertyCode(FieldPropertyCodes.TAG)]
        [Advanced]
        public virtual string Tag
        {
            get
            {
                return (string)this["Tag"];
            }
            set
            {
                this["Tag"] = value;
            }
        }

        /// <summary>
        /// Radio button groups default to the current host text; every other type defaults to the
        /// text first received from the host.
        /// </summary>
        public virtual string TextDefault { get { return this.Type == ControlType.RadioButtonGroup ? HostField.Text : HostField.InitialText; } }

        public virtual string Text        // The text property as referred to by the script.
        {
            get { return BaseText; }
            set { BaseText = value; }
        }

        protected string BaseText        // Common code for the text property, for use by derived classes.
        {
            get
            {
                string text;
                // A stored Text or TextDefault, after any MaxLength truncation in GetFieldText.
                // The visible host text is used only when GetFieldText reports no value.
                if (GetFieldText(out text))
                {
                    return text;
                }

                return HostField.VisibleText;
            }
            set
            {
                // Skipped when the value equals the current Text, so assigning the shown value
                // neither validates nor sets the modified data tag.
                if (value != Text)
                {
                    SetFieldText(value);
                }
            }
        }

        public string CssDisplayCategoryName
        {
            // Joins the category's CSS name in lower case with the host attribute classes from
            // CreateHostAttributeCssName, separated by a space.
            get { return Screen.DisplayAttributes[this.DisplayCategory].CssName.ToLower() + " " + CreateHostAttributeCssName(HostField.HostAttribute); }
        }

        [PropertyCategory("Position")]
        [Description("Gets or sets the position (n pixels) of the top edge of this control (relative to the form or parent control).")]
        [DefaultValue(0)]
        [PropertyCode(FieldPropertyCodes.TOP)]
        [PropertyTypeCode(PropertyTypeCode.Int32)]
        public virtual int Top
        {
            get { return (Layout is IFixedLayout legacyLayout) ? legacyLayout.Top : 0; }
            set
            {
                if (Layout is IFixedLayout legacyLayout)
                {
                    legacyLayout.Top = value;
                }
            }
        }

        [PropertyCode(FieldPropertyCodes.TYPE)]
        [ReadOnly(true)]
        [Advanced]
        public virtual ControlType Type
        {
            // Unknown in the base. Derived controls report their own type, which TextDefault and
            // UseMnemonicDefault test.
            get { return ControlType.Unknown; }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets whether to use the secondary (accent) Material color..")]
        [DefaultValue(false)]
        [PropertyCode(FieldPropertyCodes.USE_SECONDARY_COLOR)]
        [Browsable(false)]
        [SupportedProduct(SupportedProduct.Enterprise)]
        [SupportedSkin(Skins.Material)]
        public virtual bool UseSecondaryColor
        {
            get { return GetBoolean( FieldPropertyCodes.USE_SECONDARY_COLOR, false ); }
            set { SetBoolean( FieldPropertyCodes.USE_SECONDARY_COLOR, value ); }
        }

        /// <summary>
        /// Gets the linked legacy local variable name, if any.
        /// </summary>
        protected virtual string Variable
        {
            get { return (string)this["Variable"]; }
            set
            {
                // Remove space characters
                int space = 0;
                // Same space stripping as BuddyControl, before the value is stored under VARIABLE.
                while ((space = value.IndexOf(' ', space)) >= 0)
                {
                    value = value.Remove(space, 1);
                }
                SetText(FieldPropertyCodes.VARIABLE, value);
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether the control is visible or hidden.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.VISIBLE)]
        public virtual bool Visible
        {
            // Defaults to true; TabStopDefault and SendActionKey both skip fields reading false.
            get { return GetBoolean( FieldPropertyCodes.VISIBLE, true ); }
            set { SetBoolean( FieldPropertyCodes.VISIBLE, value ); }
        }

        [PropertyCategory("Position")]
        [Description("Gets or sets the width of the control (in pixels).")]
        [DefaultValue(80)]
        [PropertyCode(FieldPropertyCodes.WIDTH)]
        [PropertyTypeCode(PropertyTypeCode.Int32)]
        public virtual int Width
        {
            get { return (Layout is IFixedLayout legacyLayout) ? legacyLayout.Width : 0; }
            set
            {
                if (Layout is IFixedLayout legacyLayout)
                {
                    legacyLayout.Width = value;
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(-1)]
        [PropertyCode(FieldPropertyCodes.Z_ORDER)]
        public virtual int ZOrder
        {
            get { return BaseZOrder; }
            set { BaseZOrder = value; }
        }

        protected internal int BaseZOrder
        {
            get { return m_ZOrder; }
            set
            {
                // Only a real change raises ZOrder and TabIndex, since TabIndex is read from the
                // z-order.
                if (value != m_ZOrder)
                {
                    m_ZOrder = value;
                    OnPropertyChanged("ZOrder");
                    OnPropertyChanged("TabIndex");
                }
            }
        }

        bool IObjectAccessor.HasPropertyValue(string propertyName)
        {
            return this.HasPropertyValue(propertyName);
        }

        protected override PropertyBag PropertyBag
        {
            // All stored properties of this field live in its host field's bag, so values follow
            // the HostField object rather than this wrapper.
            get { return HostField.PropertyBag; }
        }

        /// <summary>
        /// Starts at -1 in the constructor and is copied by Copy.
        /// </summary>
        private int m_ZOrder;
        /// <summary>
        /// Exit key code read by ApplyFieldShiftEdit; starts as '\0' and is copied by Copy.
        /// </summary>
        private char m_ExitKey;

        protected virtual LookColor ForeColorDefault
        {
            get { return this.Screen.DisplayAttributes.ForegroundColor(DisplayCategory, HostField.HostAttribute.ToUInt32()); }
        }

        protected virtual LookColor MaskColorDefault
        {
            get { return LookColor.FromCOLORREF(12632256); }
        }

        protected virtual LookColor HoverColorDefault
        {
            get { return this.Screen.DisplayAttributes.ForegroundColor(DisplayCategory.FIELDHIGHLIGHT, HostField.HostAttribute.ToUInt32()); }
        }

        protected virtual LookColor CalendarCellForeColorDefault
        {
            get { return LookColor.FromIndex(18); }
        }

        protected virtual LookColor CalendarTrailingForeColorDefault
        {
            get { return LookColor.FromIndex(16); }
        }

        protected virtual LookColor CalendarTodayColorDefault
        {
            get { return new LookColor(255, 0, 0); }
        }

        protected virtual LookColor CalculatorBackColorDefault
        {
            get { return LookColor.FromIndex(15); }
        }

        protected virtual LookColor CalendarSelectedBackColorDefault
        {
            get { return LookColor.FromIndex(15); }
        }

        protected virtual LookColor CalendarCellBackColorDefault
        {
            get { return LookColor.FromIndex(20); }
        }

        protected virtual LookColor CalendarBackColorDefault
        {
            get { return LookColor.FromIndex(20); }
        }

        protected virtual LookColor CalculatorButtonForeColorDefault
        {
            get { return LookColor.FromIndex(1); }
        }

        protected virtual LookColor CalculatorHighlightForeColorDefault
        {
            get { return new LookColor(255, 0, 0); }
        }

        protected virtual LookColor TabColorDefault
        {
            get { return LookColor.FromIndex(15); }
        }

        protected virtual LookColor BorderColorDefault
        {
            get { return LookColor.FromIndex(21); }
        }

        virtual protected bool TabStopDefault
        {
            get
            {
                // Check if protected and not added object
                if (!IsAdded && HostField.HostAttribute.IsProtected)
                {
                    return false;
                }

                // Check disallowed control types
                if (HostField.Type == FieldType.LineControl || HostField.Type == FieldType.ButtonFlat || HostField.Type == FieldType.ButtonRounded || HostField.Type == FieldType.RadioButtonGroup)
                {
                    return false;
                }

                // Check visible
                if (!Visible)
                {
                    return false;
                }

                // Check TabStop to see if it has property MetaInfo with default value
                PropertyMetaInfo propertyMetaInfo = ObjectMetaInfo.Properties.Find("TabStop");
                return (propertyMetaInfo?.DefaultValue == null) || Convert.ToBoolean(propertyMetaInfo.DefaultValue);
            }
        }

        virtual protected bool UseMnemonicDefault
        {
            // True only for buttons.
            get { return ControlType.Button == this.Type; }
        }


        public virtual bool ReadOnly
        {
            get
            {
                return (bool)this["ReadOnly", ReadOnlyDefault];
            }
            set
            {
                base["ReadOnly"] = value;
            }
        }

        protected virtual bool ReadOnlyDefault
        {
            get
            {
                // Protected host fields that are not added default to read-only. The exception is
                // a screen that explicitly sets CreateReadOnlyControls to false; when the screen
                // has no value for it, read-only applies.
                return !HostField.IsAdded && HostField.IsProtected &&
                    (!this.Screen.HasPropertyValue("CreateReadOnlyControls") || this.Screen.CreateReadOnlyControls);
            }
        }
        #endregion

        protected internal Field(Screen screen, HostField hostField)
        {
            // The z-order starts at -1, matching ZOrder's declared default, and the exit key
            // starts at '\0'.
            this.Screen = screen;
            this.m_HostField = hostField;
            this.m_ZOrder = -1;
            this.m_ExitKey = '\0';
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool dispose)
        {
            // Release Layout object
            if (dispose && Features.CacheLayoutObjects.IsEnabled && m_Layout != null)
            {
                this.Screen.ScreenLayout.ReleaseFieldLayout(m_Layout);
                m_Layout = null;
            }
        }

        ~Field()
        {
            Dispose(false);
        }

        protected TriggerResult BubbleClickEvent(TriggerResult result)
        {
            // An Override result stops the click from reaching the screen. Any other result lets
            // Screen.Click run and is returned unchanged; the double-click version below works the
            // same way.
            if (result == TriggerResult.Override)
            {
                return result;
            }

            // User has not overridden trigger - proceed with parent control event
            this.Screen.Click();

            return result;
        }

        protected TriggerResult BubbleDblClickEvent(TriggerResult result)
        {
            if (result == TriggerResult.Override)
            {
                return result;
            }

            // User has not overridden trigger - proceed with parent control event
            this.Screen.DblClick();

            return result;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public virtual Field Clone()
        {
            // Clone based on host field type
            var clone = new Field(this.Screen, new HostField(this.Screen.HostScreen) { Type = this.HostField.Type });
            clone.Copy(this);
            return clone;
        }

        internal void AddTransientProperties()
        {
            // In design mode every stored property is added; at run time only properties flagged
            // HasChanged are. Added fields are keyed by their ID, and host fields by column, row
            // and length.
            foreach (KeyValuePair<ushort, Property> pair in this.PropertyBag.Properties)
            {
                Property property = PropertyBag[pair.Key];

                // Add if changed or required
                if (this.Screen.IsDesignMode || property.HasChanged)
                {
                    if (HostField.IsAdded)
                    {
                        this.Screen.AddTransient(this.HostField.ID, property);
                    }
                    else
                    {
                        this.Screen.AddTransient(this.HostField.Column, this.HostField.Row, this.HostField.Length, property);
                    }
                }
            }
        }

        public override string ToString()
        {
            // Whitespace-only summaries fall back to the base type's text.
            if (!string.IsNullOrWhiteSpace(this.Summary))
                return this.Summary;

            return base.ToString();
        }

        bool TryGetFieldText(out string fieldText)
        {
            // Caption is tried before Text, each only when the meta info exposes it and it reads
            // as a string. On false, fieldText still holds the visible host text, but Summary
            // ignores it.
            fieldText = HostField.VisibleText;

            if (ObjectMetaInfo.TryGetProperty(this, "Caption", out object value)
                && value is string captionValue)
            {
                fieldText = captionValue;
                return true;
            }
            else if (ObjectMetaInfo.TryGetProperty(this, "Text", out value)
                && value is string textValue)
            {
                fieldText = textValue;
                return true;
            }

            return false;
        }

        protected void SetBuddyValue()
        {
            // Nothing happens unless this control is a buddy facet and the screen resolves its
            // buddy control.
            var buddyFacet = this as IBuddyFacet;
            Field buddyControl = buddyFacet != null ? this.Screen.GetBuddyControl(buddyFacet) : null;
            if (buddyControl == null)
            {
                return;
            }

            var extendedBuddyFacet = this as IExtendedBuddyFacet;
            if (extendedBuddyFacet != null)
            {
                HostKey key = extendedBuddyFacet.BuddyKey;
                var buddyValue = extendedBuddyFacet.BuddyValue;

                // The value is written only when the buddy has the named property, and the buddy's
                // modified data tag is set first so the host sees it as changed.
                if (ObjectMetaInfo.HasProperty(buddyControl, extendedBuddyFacet.BuddyProperty))
                {
                    buddyControl.HostField.FieldFormatWord.IsModifiedDataTag = true;

                    ObjectMetaInfo.SetProperty(buddyControl, extendedBuddyFacet.BuddyProperty, buddyValue);

                    // If buddy is auto enter, do not enter
                    if (buddyControl.HostField.FieldFormatWord.IsAutoEnter && buddyValue.Length == buddyControl.HostField.Length)
                    {
                        // Example: for a buddy of length 6 that receives a 6-character value, the
                        // key becomes 0 and nothing is submitted below.
                        key = 0;
                    }
                }

                // The buddy becomes the active control before the key is submitted to it.
                if (key > 0)
                {
                    this.Screen.ActiveControl = buddyControl;
                    this.Screen.SubmitEvent(buddyControl, key);
                }
            }
            else
            {
                // If the IExtendedBuddyFacet is not supported an Enter key is transferred to the buddy.
                this.Screen.SubmitEvent(buddyControl, HostKey.Return);
            }
        }

        internal void ResetLayout()
        {
            // Destroy the control for re-creation
            this.Screen.ScreenLayout.ReleaseFieldLayout(m_Layout);
            m_Layout = null;
        }

        internal void SetFocus()
        {
            // We're ok with things ending up here without a Screen set up, so just check.
            if (this.Screen is null)
            {
                return;
            }

            this.Screen.FocusField = this;
        }

        protected virtual void PrepareOutput()
        {
            // Protected fields keep their OutputText. Otherwise OutputText comes from the property
            // that matches the control type: Checked for check boxes, Selected for radio groups,
            // Text for text-like types, and the visible text for cells. Other types leave it
            // unchanged, and a missing property gives an empty string.
            if (HostField.IsProtected)
            {
                return;
            }

            switch (HostField.Type)
            {
                case FieldType.CheckBox:
                    ObjectMetaInfo.TryGetProperty(this, FieldPropertyCodes.CHECKED, out object checkedValue);
                    HostField.OutputText = checkedValue?.ToString() ?? string.Empty;
                    break;
                case FieldType.RadioButtonGroup:
                    ObjectMetaInfo.TryGetProperty(this, FieldPropertyCodes.SELECTED, out object selectedValue);
                    HostField.OutputText = selectedValue?.ToString() ?? string.Empty;
                    break;
                case FieldType.Text:
                case FieldType.SingleLineEdit:
                case FieldType.MultiLineEdit:
                case FieldType.EditMask:
                case FieldType.RichTextEdit:
                case FieldType.DateEdit:
                    ObjectMetaInfo.TryGetProperty(this, FieldPropertyCodes.TEXT, out object textValue);
                    HostField.OutputText = textValue?.ToString() ?? string.Empty;
                    // Text longer than the host output length is cut to fit, so 7 characters into
                    // an OutLength of 5 keeps the first 5.
                    if (HostField.OutputText.Length > HostField.OutLength)
                    {
                        DebugSingleton.Trace(LogCategory.Info, "Text inside field is longer than the amount the field can take!");
                        HostField.OutputText = HostField.OutputText.Substring(0, HostField.OutLength);
                    }
                    break;
                case FieldType.Cell:
                    HostField.OutputText = HostField.VisibleText;
                    break;
                default:
                    break;
            }
        }

        protected virtual bool GetFieldText(out string value)
        {
            // A stored Text wins over TextDefault.
            if (HasPropertyValue("Text"))
            {
                value = (string)this["Text", TextDefault];
            }
            else
            {
                value = TextDefault;
            }

            // Truncate to max length if set
            if (!this.Screen.IsDesignMode || !value.StartsWith("=", StringComparison.Ordinal))
            {
                // In design mode a value starting with = is kept whole. Any other value is cut to
                // a positive MaxLength, so MaxLength 4 turns abcdef into abcd; 0 means no limit.
                if (this is ITextFacet textFacet && textFacet.MaxLength > 0 && value.Length > textFacet.MaxLength)
                {
                    value = value.Substring(0, textFacet.MaxLength);
                }
            }
            return value != null;
        }

        protected virtual void SetFieldText(string value)
        {
            // Protected host fields ignore writes unless they are added, and only text-like, check
            // box and combo box host types accept text; all others return silently.
            if (!IsAdded && HostField.IsProtected)
            {
                return;
            }

            //If field is not one of these type, get out
            if (HostField.Type != FieldType.Text &&
                HostField.Type != FieldType.SingleLineEdit &&
                HostField.Type != FieldType.MultiLineEdit &&
                HostField.Type != FieldType.EditMask &&
                HostField.Type != FieldType.CheckBox &&
                HostField.Type != FieldType.ComboBox &&
                HostField.Type != FieldType.RichTextEdit &&
                HostField.Type != FieldType.DateEdit)
            {
                return;
            }

            // Validation runs only at run time and only when the value differs from the initial
            // host text, as judged by StringHelper.NBSpaceNonSensitiveCompare. Validate may
            // rewrite the value through its ref parameter.
            if (!this.Screen.IsDesignMode && StringHelper.NBSpaceNonSensitiveCompare(value, HostField.InitialText) != 0)
            {
                HostInputValidator.FromHostField(this.HostField).Validate(ref value);
            }

            // In design mode text starting with = sign is only stored as the property
            if (this.Screen.IsDesignMode && value.StartsWith("=", StringComparison.Ordinal))
            {
                base.SetText(FieldPropertyCodes.TEXT, value);
                return;
            }

            // If field defines monocase convert text to uppercase.
            if (this.GetBoolean(FieldPropertyCodes.IS_MONOCASE, this.IsMonoCase()))
            {
                // The field's own IS_MONOCASE wins; without it IsMonoCase() supplies the default.
                // Uppercasing uses the field's CCSID.
                value = DBCS.ToUpperCase(CCSID, value);
            }

            // All fields are stored in the Text property.
            base.SetText(FieldPropertyCodes.TEXT, value);
            HostField.Text = value;
            HostField.OutputText = value;

            // Set ModifiedDataTag when initial text changes.
            if (HostField.InitialText != value)
            {
                // The modified data tag is only ever set here, never cleared, so retyping the
                // initial text leaves an earlier tag in place.
                HostField.FieldFormatWord.IsModifiedDataTag = true;
            }

            // Runs after the host text is written, so it can replace OutputText with the stored
            // property value and enforce OutLength.
            PrepareOutput();

            // if updated text is as long as the field, AutoEnter should be triggered
            if (HostField.FieldFormatWord.IsAutoEnter && value.Length == HostField.Length)
            {
                // A value that exactly fills an auto-enter field submits Return at once; for
                // example, 5 characters into a field of length 5.
                this.Screen.SubmitEvent(HostKey.Return, this);
            }
        }

        public virtual void Update(IDisplayHostSession session, VirtualKey virtualKey, bool isAutoEnter)
        {
            // Protected fields are never sent. Editable types always go through PrepareOutput and
            // UpdateString, while list and combo boxes do so only when the modified data tag is
            // set. Cells also need the tag and pass the force flag, which skips the change check.
            // For all but cells, InitialText and Text then take the sent text, so later change
            // checks compare against it.
            if (HostField.IsProtected)
            {
                return;
            }

            switch (HostField.Type)
            {
                case FieldType.CheckBox:
                case FieldType.Text:
                case FieldType.SingleLineEdit:
                case FieldType.MultiLineEdit:
                case FieldType.EditMask:
                case FieldType.Spinner:
                case FieldType.RichTextEdit:
                case FieldType.DateEdit:
                    PrepareOutput();
                    UpdateString(session, isAutoEnter, false);
                    HostField.InitialText = HostField.OutputText;
                    HostField.Text = HostField.OutputText;
                    break;
                case FieldType.ListBox:
                case FieldType.ComboBox:
                    if (HostField.FieldFormatWord.IsModifiedDataTag)
                    {
                        PrepareOutput();
                        UpdateString(session, isAutoEnter, false);
                        HostField.InitialText = HostField.OutputText;
                        HostField.Text = HostField.OutputText;
                    }
                    break;
                case FieldType.Cell:
                    if (HostField.FieldFormatWord.IsModifiedDataTag)
                    {
                        PrepareOutput();
                        UpdateString(session, isAutoEnter, true);
                    }
                    break;
            }
        }

        public virtual void UpdateString(IDisplayHostSession session, bool bAutoEnter, bool bForce)
        {
            Field link = null;
            // Unless forced, FieldRequiresUpdateToHost decides whether anything is sent. For radio
            // buttons it also returns the linked field whose position receives the data.
            if (!bForce && !FieldRequiresUpdateToHost(bAutoEnter, out link))
            {
                return;
            }

            // We cannot update fields outside the scope of our screen, so stop
            if (HostField.OutRow >= Screen.PsRows || HostField.OutColumn >= Screen.PsCols)
            {
                return;
            }

            // Update the host cursor to the correct location.
            // Allow OpenAccess write to host as well.
            int cursor;
            // The cursor is a linear offset: row times screen columns, plus the column. Row 5,
            // column 10 on an 80-column screen gives 410. Radio buttons target their linked field.
            if (link != null)
            {
                cursor = (link.HostField.OutRow * Screen.PsCols) + link.HostField.OutColumn;
            }
            else
            {
                cursor = (HostField.OutRow * Screen.PsCols) + HostField.OutColumn;
            }

            // Set the cursor on host only if the screen is not an OpenAccess screen.
            if (!this.Screen.HostScreen.IsOpenAccessScreen)
            {
                session.Cursor = cursor;
            }

            // A zero output length stops here, after the cursor move but before any text or exit
            // key is sent.
            if (HostField.OutLength == 0)
            {
                return;
            }

            uint cSendField;
            // cSendField is the exit key chosen during shift-edit handling; 0 means none has been
            // chosen yet.
            string fieldText = ReadyFieldTextForHost(out cSendField);

            // Allow OpenAccess write to host as well.
            if (Screen.HostScreen.IsOpenAccessScreen)
            {
                // If link is handled by OpenAccess set other field in hostfield
                if (link == null)
                {
                    // On OpenAccess screens nothing is typed. The text goes into this field's
                    // OutputText, or into the linked field's, which is also marked modified.
                    HostField.OutputText = fieldText;
                }
                else
                {
                    link.HostField.OutputText = fieldText;
                    link.HostField.FieldFormatWord.IsModifiedDataTag = true;
                }
            }
            else
            {
                // Terminal path: the text is DBCS-formatted and reversed for right-to-left fields,
                // then sent after the @F key. The second SendString argument is false for
                // hidden-entry fields, and afterwards the session's host cursor is copied back to
                // the host screen.
                var outputText = HostField.FormatDBCSText(fieldText);
                if (this.IsRightToLeft)
                {
                    outputText = RightToLeftHelper.ReverseText(outputText);
                }

                session.SendKey("@F");
                session.SendString(outputText, !HostField.IsHiddenEntry);

                Screen.HostScreen.CursorPosition = session.Host.Cursor;

                // With no exit key chosen and no auto-enter, field-exit-required fields get
                // FieldExit, and text shorter than OutLength gets Tab. A completely filled field
                // gets Tab only when the host cursor sits on its last position: for cursor 410 and
                // OutLength 8, that is position 417.
                if (cSendField == 0 && !bAutoEnter)
                {
                    if (HostField.FieldFormatWord.IsFieldExitRequired)
                    {
                        cSendField = (uint)VirtualKey.FieldExit;
                    }
                    else if (fieldText.Length < HostField.OutLength)
                    {
                        cSendField = (uint)VirtualKey.Tab;
                    }
                    else
                    {
                        if (Screen.HostScreen.CursorPosition == cursor + HostField.OutLength - 1)
                        {
                            cSendField = (uint)VirtualKey.Tab;
                        }
                    }
                }

                if (cSendField != 0)
                {
                    // Each listed exit key maps to its own key sequence. Any other nonzero code,
                    // including the shift-edit codes chosen in ApplyFieldShiftEdit, sends the
                    // default @T sequence.
                    switch (cSendField)
                    {
                        case (uint)VirtualKey.FieldExit:
                            session.SendKey("@A@E");
                            break;
                        case (uint)VirtualKey.FieldPlus:
                            session.SendKey("@A@+");
                            break;
                        case (uint)VirtualKey.FieldMinus:
                            session.SendKey("@A@-");
                            break;
                        case (uint)VirtualKey.Dup:
                            session.SendKey("@S@X");
                            break;
                        default:
                            session.SendKey("@T");
                            break;
                    }
                }
            }

            // Send auto enter
            if (bAutoEnter)
            {
                // Sent on both the OpenAccess and terminal paths, after any exit key.
                session.SendKey("@S@E");
            }
        }

        protected void UpdateVariableFromValue(string variableName, Value value)
        {
            // Blank names are ignored; otherwise the variable is created if missing before the
            // value is assigned.
            if (string.IsNullOrWhiteSpace(variableName))
            {
                return;
            }

            Runtime.Variable variable = VariableFromField(variableName, true);
            UpdateVariableFromValue(variable, value);
        }

        virtual internal void UpdateVariableFromValue(Runtime.Variable variable, Value value)
        {
            if (variable == null)
            {
                return;
            }

            try
            {
                // Do not allow loop conditions
                if (m_IsAlreadyUpdatingVariable)
                {
                    return;
                }

                // The flag is set around the assignment, so a call that re-enters this method
                // while variable.Value is being set returns without assigning. The finally block
                // clears the flag on every exit.
                m_IsAlreadyUpdatingVariable = true;
                variable.Value = value;
            }
            finally
            {
                m_IsAlreadyUpdatingVariable = false;
            }
        }

        protected internal Runtime.Variable VariableFromField(string variableName, bool createWhenMissing = false)
        {
            if (string.IsNullOrWhiteSpace(variableName))
            {
                return null;
            }

            // Looks the name up in the runtime's variable manager. New variables created for
            // fields whose host attribute is not display are marked hidden.
            Runtime.Variable variable = ((IParserEnvironment)this.RuntimeEnvironment).VariableManager[variableName];

            // Create variable value when missing
            if (variable == null && createWhenMissing)
            {
                variable = ((IParserEnvironment)this.RuntimeEnvironment).VariableManager.Add(variableName);
                if (!HostField.HostAttribute.IsDisplay)  // Hide variable for hidden fields also for new host handling.
                {
                    variable.Hidden = true;
                }
            }

            return variable;
        }

        protected bool ValidateText(ref string text, out Exception exception)
        {
            // Validates against the host field's rules, may rewrite text, and reports the outcome
            // as a flag plus the exception instead of throwing.
            return HostInputValidator.FromHostField(this.HostField).Validate(ref text, out exception);
        }

        /// <summary>
        /// Re-entrancy flag for UpdateVariableFromValue.
        /// </summary>
        private bool m_IsAlreadyUpdatingVariable;

        private bool FieldRequiresUpdateToHost(bool bAutoEnter, out Field link)
        {
            link = null;
            switch (HostField.Type)
            {
                case FieldType.RadioButton:
                    int iRow, iColumn;
                    // A radio button writes to the field at LINKED_ROW and LINKED_COLUMN, which
                    // default to its own output position. Nothing is sent when no field is there,
                    // or when the linked field already shows this button's output text and no
                    // auto-enter is pending.
                    iRow = GetShort(FieldPropertyCodes.LINKED_ROW, (short)HostField.OutRow);
                    iColumn = GetShort(FieldPropertyCodes.LINKED_COLUMN, (short)HostField.OutColumn);

                    link = (Field)this.Screen.FindFieldByRowCol(iRow, iColumn);
                    if (link == null)
                    {
                        return false;
                    }

                    if (!bAutoEnter && link.HostField.VisibleText == HostField.OutputText)
                    {
                        return false;
                    }

                    break;
                case FieldType.CheckBox:
                    // An empty, unmodified check box resets OutputText to its empty initial text.
                    // Like the default case, it is sent only when the host field reports a change
                    // or auto-enter is pending.
                    if (HostField.InitialText.Length == 0 && !HostField.FieldFormatWord.IsModifiedDataTag)
                    {
                        HostField.OutputText = HostField.InitialText;
                    }

                    if (!bAutoEnter && !HostField.IsChanged)
                    {
                        return false;
                    }

                    break;
                default:
                    if (!bAutoEnter && !HostField.IsChanged)
                    {
                        return false;
                    }

                    break;
            }

            return true;
        }

        private string ReadyFieldTextForHost(out uint cSendField)
        {
            // CheckLength runs first on the raw output text. The steps then run in order: the
            // shift edit removes a sign and picks the exit key, invalid characters are stripped,
            // right-adjust fill pads, and for Dup the trailing dash characters are trimmed.
            HostInputValidator.FromHostField(this.HostField).CheckLength(HostField.OutputText);
            string newText = new string(' ', HostField.OutLength);
            newText = HostField.OutputText.Length > 0 ? HostField.OutputText : string.Empty;
            newText = ApplyFieldShiftEdit(newText, out cSendField);
            newText = ParseTextForInvalidCharacters(newText);
            newText = ApplyRightAdjustFill(newText, cSendField);

            // Remove shift edit character.
            if (cSendField == (uint)VirtualKey.Dup)
            {
                newText = newText.TrimEnd(new char[] { '–' });
            }

            return newText;
        }

        private string ParseTextForInvalidCharacters(string value)
        {
            // This is the old Tools.ksc ParseTextForInvalidCharacters function.
            // It removes characters form value when invalid.

            for (int j = 0; j < HostField.OutLength && j < value.Length; j++)
            {
                // Only the first OutLength characters are checked and anything beyond them stays.
                // The host field's own shift edit decides, not the FFW built for added fields.
                char c = value[j];

                // Uppercase, DecimalAlignRight and RightJustShift accept every character, as does
                // the dash character in any field.
                if (HostField.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.Uppercase
                    || HostField.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.DecimalAlignRight
                    || HostField.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.RightJustShift
                    // Dash character admits any character
                    || c == '–'
                )
                {
                    continue;
                }

                // Per code: RightDecimalAlignRight keeps letters, space, comma, period and minus.
                // NumericEntryAlignRight keeps digits, space, comma, period, plus, minus and
                // slash. NumericSignedAlignRight keeps digits and both signs, and
                // NumericAlignRight keeps digits only.
                switch (HostField.FieldFormatWord.FieldShiftEdit)
                {
                    case FieldShiftEditCodes.RightDecimalAlignRight:
                        if (char.IsLetter(c))
                        {
                            continue;
                        }
                        else if (" ,.-".IndexOf(c) >= 0)
                        {
                            continue;
                        }

                        break;
                    case FieldShiftEditCodes.NumericEntryAlignRight:
                        if (" ,.+-/".IndexOf(c) >= 0)
                        {
                            continue;
                        }
                        else if (char.IsNumber(c))
                        {
                            continue;
                        }

                        break;
                    case FieldShiftEditCodes.NumericSignedAlignRight:
                        if ("+-".IndexOf(c) >= 0)
                        {
                            continue;
                        }
                        else if (char.IsNumber(c))
                        {
                            continue;
                        }

                        break;
                    case FieldShiftEditCodes.NumericAlignRight:
                        if (char.IsNumber(c))
                        {
                            continue;
                        }

                        break;
                    // Shift edits not listed (alpha shift and the other host codes) accept every
                    // character.
                    default:
                        continue;
                }

                // A rejected character is removed and j steps back, so the character shifted into
                // its place is checked too. Under NumericAlignRight, 12a3 becomes 123.
                value = value.Remove(j, 1);
                DebugSingleton.Trace(LogCategory.Dev, "    Data stripped to \"{0}\"", value);
                j--;
            }

            return value;
        }

        private string ApplyFieldShiftEdit(string value, out uint cSendField)
        {
            cSendField = 0;
            if (m_ExitKey == '\0')
            {
                cSendField = m_ExitKey;
            }

            // Implement sign for AlignRight - not DataGridView
            if (HostField.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.NumericSignedAlignRight
                || HostField.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.NumericEntryAlignRight)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Only signed fields, or entry fields whose stored exit key is 198, are
                    // examined; blank text is left alone.
                    if (HostField.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.NumericSignedAlignRight || m_ExitKey == 198)
                    {
                        // Trailing spaces are skipped to find the last real character: for 12-
                        // followed by two spaces, i ends at 3.
                        int i = value.Length;
                        for (int j = i - 1; value[j] == ' ' && j >= 0; j--)
                        {
                            i--;
                        }

                        // Mask minus sign when editing shift edit right align fields.
                        if (value[i - 1] == '-')
                        {
                            // A trailing minus is dropped together with the spaces after it, and
                            // cSendField becomes 198, so the example above gives 12. A signed
                            // field without a trailing minus gets cSendField 197 and keeps its
                            // text.
                            value = value.Substring(0, i - 1);
                            cSendField = 198;
                        }
                        else if (HostField.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.NumericSignedAlignRight)
                        {
                            if (value[i - 1] == ' ')
                            {
                                value = value.Substring(0, i - 1);
                            }

                            cSendField = 197;
                        }
                    }
                }
            }

            return value;
        }

        private string ApplyRightAdjustFill(string value, uint cSendField)
        {
            // Zero fill pads with '0' but is dropped when the text starts with anything other than
            // a digit or a comma. Space fill, and every signed numeric field without zero fill,
            // pad with spaces. Anything else is not padded.
            char fillChar;

            // Determine RAF fill character
            if (HostField.FieldFormatWord.RightAdjustFill == RightAdjustFillCodes.NumericZeroFill)
            {
                fillChar = '0';

                if (!string.IsNullOrEmpty(value))
                {
                    string invalidChar = ",./";
                    if (!char.IsNumber(value, 0) && invalidChar.IndexOf(value[0]) != 0)
                    {
                        fillChar = '\0';
                    }
                }
            }
            else if (HostField.FieldFormatWord.RightAdjustFill == RightAdjustFillCodes.SpaceFill
                || HostField.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.NumericSignedAlignRight)
            {
                fillChar = ' ';
            }
            else
            {
                fillChar = '\0';
            }

            // Apply RAF if possible
            if (fillChar != '\0' && !string.IsNullOrEmpty(value))
            {
                // Padding goes on the left up to OutLength, minus one for signed fields or when
                // code 198 was chosen. With OutLength 7 and zero fill, 123 becomes 0000123; a
                // signed space-filled field gets three spaces, six characters in all. Text already
                // as long as the room stays unchanged.
                int iLength = value.Length;
                int iOpenSpace = HostField.OutLength;

                // Implement sign for Align right field shift edit - not DataGridView
                // Use modified exit key for field shift edit check.
                if (HostField.FieldFormatWord.FieldShiftEdit == FieldShiftEditCodes.NumericSignedAlignRight || cSendField == 198)
                {
                    iOpenSpace--;
                }

                if (iOpenSpace > iLength)
                {
                    value = value.Insert(0, new string(fillChar, iOpenSpace - iLength));
                }
            }

            return value;
        }

        void IField.Copy(IField field)
        {
            this.Copy((Field)field);
        }

        /// <summary>
        /// Copying from itself, as judged by Equals, does nothing. Otherwise the host field data,
        /// layout, z-order and exit key come from the source, and an empty property name then
        /// announces that every property may have changed.
        /// </summary>
        public virtual void Copy(Field field)
        {
            // Do not copy if same
            if (this.Equals(field))
            {
                return;
            }

            // Copy host field object
            this.HostField.Copy(field.HostField, true);

            // Copy layout
            this.Layout.Copy(field.Layout);

            // Copy local members
            this.m_ZOrder = field.m_ZOrder;
            this.m_ExitKey = field.m_ExitKey;

            // Notify change
            OnPropertyChanged(string.Empty);
        }

        public void ApplyTransient(CodeTypeValueTuple tuple)
        {
            // Codes known to this type's meta info go through SetValue; unknown codes are added
            // straight to the PropertyBag with the tuple's type code.
            if (TryGetPropertyMetaInfo(tuple.PropertyCode, out PropertyMetaInfo propertyMetaInfo))
            {
                this.SetValue(propertyMetaInfo, tuple.PropertyValue);
            }
            else
            {
                this.PropertyBag.Add(tuple.PropertyCode, (PropertyTypeCode)((int)tuple.PropertyType), tuple.PropertyValue);
            }
        }

        public bool CalculateProperties(CalculatePropertyErrorCallback errorCallback = null)
        {
            // Builds a calculator over this field's bag and meta info through the screen, then
            // lets the type-specific overload evaluate the relevant codes.
            CalculatePropertyHelper helper = this.CreatePropertyCalculator(errorCallback);
            return this.CalculateProperties(helper);
        }

        protected virtual bool CalculateProperties(CalculatePropertyHelper helper)
        {
            // Only the codes listed for each host type are evaluated, and other types compute
            // nothing. The base always returns true.
            switch (HostField.Type)
            {
                case FieldType.Text:
                case FieldType.SingleLineEdit:
                case FieldType.EditMask:
                case FieldType.RichTextEdit:
                    helper.CalculateProperty(FieldPropertyCodes.TEXT);
                    break;

                case FieldType.RadioButtonGroup:
                case FieldType.CommandButton:
                    helper.CalculateProperty(FieldPropertyCodes.PICTURE);
                    helper.CalculateProperty(FieldPropertyCodes.PROPERTIES);
                    helper.CalculateProperty(FieldPropertyCodes.PICTURE_NAME);
                    helper.CalculateProperty(FieldPropertyCodes.CAPTION);
                    helper.CalculateProperty(FieldPropertyCodes.IS_REVERSE);
                    break;

                case FieldType.GroupBox:
                case FieldType.Label:
                case FieldType.StaticText:
                case FieldType.Hyperlink:
                    helper.CalculateProperty(FieldPropertyCodes.CAPTION);
                    helper.CalculateProperty(FieldPropertyCodes.IS_REVERSE);
                    break;

                case FieldType.RadioButton:
                case FieldType.CheckBox:
                    helper.CalculateProperty(FieldPropertyCodes.CAPTION);
                    helper.CalculateProperty(FieldPropertyCodes.CHECKED);
                    break;

                case FieldType.Picture:
                    helper.CalculateProperty(FieldPropertyCodes.PICTURE);
                    helper.CalculateProperty(FieldPropertyCodes.PROPERTIES);
                    helper.CalculateProperty(FieldPropertyCodes.PICTURE_NAME);
                    helper.CalculateProperty(FieldPropertyCodes.IS_REVERSE);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Moves the focus from this control as its navigation key would: TabNext and Next to the
        /// next control in tab order, TabPrevious and Previous to the previous one (wrapping round).
        /// </summary>
        public void SendActionKey(Actions action)
        {
            // Candidates are this field plus every other field that is a tab stop, visible and
            // enabled, sorted by TabIndex. Next and TabNext step +1 and any other action steps -1,
            // modulo the count: from the last of 3 controls Next goes to index 0, and from index 0
            // Previous goes to 2. With only this field in the list, focus stays.
            var controls = Screen.Controls.OfType<Field>().Where(f => f == this || (f.TabStop && f.Visible && f.Enabled)).OrderBy(f => f.TabIndex).ToList();
            var index = controls.IndexOf(this);
            var step = action == Actions.ctl_act_TabNext || action == Actions.ctl_act_Next ? 1 : -1;
            if (index >= 0 && controls.Count > 1)
                Screen.ActiveControl = controls[(index + step + controls.Count) % controls.Count];
        }

        /// <summary>
        /// *** ADMIN SPECIFIC ***
        /// </summary>
        [Browsable(false)]
        public virtual void UpdateHostCursorPosition()
        {
            // Skipped for added fields, for screens without a host screen, for host fields without
            // a screen, and in emulator mode.
            if (IsAdded || this.Screen?.HostScreen == null)
            {
                return;
            }

            var hf = this.HostField;
            if (hf?.Screen == null)
            {
                return;
            }

            // Do not update when in emulator mode, because field is not manually set in the screen.
            if (hf.Screen.IsEmulatorMode)
            {
                return;
            }

            if (this is IBuddyFacet)
            {
                // A buddy facet whose output position is row 99, column 99 borrows its buddy's
                // host field for the cursor. Other fields need a positive HostLength.
                if (HostField.OutRow == 99 && HostField.OutColumn == 99)
                {
                    var buddy = this.Screen.GetBuddyControl((IBuddyFacet)this);
                    if (buddy?.HostField != null)
                    {
                        hf = buddy.HostField;
                    }
                }
            }
            else
            {
                // Return if no length parameter.
                if (HostLength <= 0)
                {
                    return;
                }
            }

            // Row 2, column 5 on 80 columns gives 165; a right-to-left field with OutLength 10
            // moves to 174, its last position. Only offsets from 0 up to PsRows times PsCols
            // inclusive are applied.
            int cursor = (hf.OutRow * Screen.PsCols) + hf.OutColumn;

            // if field is right-to-left, position cursor at the end of the field
            if (hf.IsRightToLeft)
            {
                cursor += hf.OutLength - 1;
            }

            // do not set cursor in application mode if it can not be determined.
            if (cursor >= 0 && cursor <= Screen.PsRows * this.Screen.PsCols)
            {
                Screen.HostScreen.CursorPosition = cursor;
            }
        }

        public static string CreateHostAttributeCssName(HostAttribute hostAttribute)
        {
            // Special CSS name reversed
            string css = "host-" + hostAttribute.Color.ToString().ToLower();
            if (hostAttribute.IsReverseImage)
            {
                css += " " + "reversed";
            }

            return css;
        }

        /// <summary>
        /// Does nothing in the base; derived controls override it.
        /// </summary>
        protected internal virtual void PersistProperties(bool all)
        {
        }

        protected override object GetDefaultValue(ushort wCode, object valDefault)
        {
            // Route default value logic to field parent if set
            return this.FieldParent != null ? this.FieldParent.GetDefaultValue(wCode, valDefault) : base.GetDefaultValue(wCode, valDefault);
        }

        /// <summary>
        /// Gets the defined mnemonic or '\0' if not exists.
        /// </summary>
        protected char GetMnemonic(string text)
        {
            // && is an escaped ampersand, not a mnemonic. Sa&ve gives V, A&&B gives '\0', and
            // A&&B&c gives C. An ampersand as the last character is ignored.
            if (!string.IsNullOrEmpty(text))
            {
                for (int index = 0; index < text.Length - 1; index++)
                {
                    index = text.IndexOf('&', index);
                    if (index < 0 || index >= text.Length - 1)
                    {
                        break;
                    }
                    index++;
                    if (text[index] != '&')
                    {
                        return char.ToUpper(text[index]);
                    }
                }
            }
            return '\0';
        }

        internal virtual void Create()
        {
            // Reading Layout creates the layout if needed before it is applied.
            Layout.ApplyLayout();
        }

        protected virtual CalculatePropertyHelper CreatePropertyCalculator(CalculatePropertyErrorCallback errorCallback = null)
        {
            // The screen builds the calculator, bound to this field, its meta info and its
            // PropertyBag.
            return Screen.CreatePropertyCalculator(this, ObjectMetaInfo, PropertyBag, errorCallback);
        }

        virtual internal void UpdateDependentFields()
        {
        }

        protected override void ResetPropertyValue(PropertyMetaInfo propertyMetaInfo)
        {
            // Invoke base to restore default value
            base.ResetPropertyValue(propertyMetaInfo);

            // After the base restores the default, name, text and caption resets raise Summary.
            // Font resets refresh a classic layout's font and announce the property. A BackColor
            // reset also announces BackStyle, whose default depends on BackColor.
            switch (propertyMetaInfo.Name)
            {
                case "Name":
                case "Text":
                case "Caption":
                    OnPropertyChanged("Summary");
                    break;
                case "FontName":
                case "FontSize":
                case "FontBold":
                case "FontItalic":
                case "FontUnderline":

                    // Update control object live, if available
                    if (Layout is IClassicFieldLayout legacyFieldLayout)
                    {
                        legacyFieldLayout.UpdateFont();
                    }

                    OnPropertyChanged(propertyMetaInfo.Name);
                    break;

                case "BackColor":
                    OnPropertyChanged("BackStyle");
                    break;
            }
        }

        internal virtual Size GetDefaultSize()
        {
            // Width 50 and height 100, in Size's constructor order.
            return new Size(50, 100);
        }

        /// <summary>
        /// Notifies that all properties of this field have changed.
        /// </summary>
        internal void OnEverythingChanged()
        {
            this.OnPropertyChanged(string.Empty);
        }

        public override TriggerResult TriggerEvent(string eventName, string runnableName, object state = null)
        {
            TriggerResult result = TriggerResult.Success;

            // With events disabled on the screen nothing runs and Success is returned. A preview
            // handler returning true cancels the event with Override before the queue runs;
            // otherwise the queue's result is returned after EventTriggered is raised.
            if (this.Screen.IsEventsEnabled)
            {
                if (OnPreviewEventTriggered(eventName, runnableName, state))
                {
                    return TriggerResult.Override;
                }

                result = this.Screen.EventQueue.TriggerEvent(this.Screen, this, eventName, runnableName);

                OnEventTriggered(eventName, runnableName, state);
            }

            return result;
        }

        protected bool OpenHyperlink(string url)
        {
            // Non-URLs return false without opening anything. An exception from the system object
            // also gives false, but a missing system object still returns true.
            if (Validate.IsUrl(url))
            {
                var so = ((IParserEnvironment)this.Screen.RuntimeEnvironment).Globals.SystemObject();
                try
                {
                    if (so != null)
                        so.OpenHyperlink(url, "");
                }
                catch
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        internal void RefreshEnabled()
        {
            // Lets listeners re-read Enabled, whose default follows Screen.Enabled and so can
            // change without this field being written.
            OnPropertyChanged("Enabled");
        }

        string IObjectMetaInfoAccessor.ObjectName
        {
            // Explicit implementation that exposes the base ObjectName.
            get { return base.ObjectName; }
        }

    }
}
