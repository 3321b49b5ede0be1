/*
 * Models one column of a data grid. Each setting is kept in a private field for fast reads and
 * mirrored, under its ColumnProperties code, into the inherited property store through the Set*
 * helpers. The store is what IsSet and Serialize consult. Many getters fall back first to a
 * per-column default and then to the owning grid's DataGridField, so a column only overrides what
 * it changes. Serialize writes set properties as XML attributes, Deserialize feeds them back
 * through the public setters, and Copy duplicates another column's state. Colour, width and length
 * changes raise notifications for the column, its grid field and its cells.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Fonts;
using Font = System.Drawing.Font;

namespace ixrinia.ApplicationContext {
    /// <summary>
    /// Every instance is bound for life to one DataGridShared, whose rows, column list, field-level
    /// settings and default character width most members read on each call rather than caching.
    /// </summary>
    [DisplayName("DataGridColumn")]
    public class DataGridColumn : ObjectAccessor, IObjectMetaInfoAccessor, IDataGridColumn {

        #region Property Attribute Strings

        /// <summary>
        /// XML attribute names used by Serialize and Deserialize; most pair with one
        /// ColumnProperties code. Renaming one stops previously saved layouts from being read back
        /// for that property.
        /// </summary>
        public const string AttributeAlignment = "align";
        public const string AttributeAllowsort = "allowsort";
        public const string AttributeBackclr = "backclr";
        public const string AttributeBoundName = "boundname";
        public const string AttributeChoices = "choices";
        public const string AttributeColumn = "column";
        public const string AttributeConfirmed = "confirm";
        public const string AttributeData1Bclr = "data1bclr";
        public const string AttributeData1Fclr = "data1fclr";
        public const string AttributeData2Bclr = "data2bclr";
        public const string AttributeData2Fclr = "data2fclr";
        public const string AttributeDatafield = "field";
        public const string AttributeDateformat = "date";
        public const string AttributeEnabled = "enable";
        public const string AttributeEntrybclr = "entrybclr";
        public const string AttributeEntryfclr = "entryfclr";
        public const string AttributeFormat = "format";
        public const string AttributeGrouprepeat = "group";
        public const string AttributeHeaderbclr = "headbclr";
        public const string AttributeHeaderfclr = "headfclr";
        public const string AttributeImageindex = "image";
        public const string AttributeLength = "length";
        public const string AttributeList = "list";
        public const string AttributeName = "name";
        public const string AttributePopulateHidden = "populatehidden";
        public const string AttributeTag = "tag";
        public const string AttributeText = "text";
        public const string AttributeType = "type";
        public const string AttributeUsecolors = "usecolors";
        public const string AttributeVisible = "visible";
        /// <summary>
        /// Only Deserialize reads this attribute; Serialize records the column width as widthchars
        /// (plus widthdefault) instead of pixels.
        /// </summary>
        public const string AttributeWidth = "width";
        public const string AttributeWidthchars = "widthchars";
        /// <summary>
        /// Has no ColumnProperties code; Serialize writes it straight from WidthDefault whenever
        /// that is nonzero.
        /// </summary>
        public const string AttributeWidthDefault = "widthdefault";
        public const string AttributeIshost = "host";
        public const string AttributeReffld = "reffld";
        public const string AttributeSortType = "sorttype";

        #endregion

        #region Private Variables 

        /// <summary>
        /// Owning grid; never reassigned, and must be non-null because the constructor reads
        /// grid.DataGridField immediately.
        /// </summary>
        private readonly DataGridShared m_Grid;

        /// <summary>
        /// Fallback header text: DesignerText returns it when no designer text is stored, Name
        /// derives a generated name from it, and CombineHeaderCells overwrites it from host header
        /// rows.
        /// </summary>
        private string m_DefaultText;
        private string m_DataField;
        private string m_DateFormat;
        /// <summary>
        /// Backing array for List. The code never stores null here, only an empty array, so List
        /// can join it and index checks can read Length without a null test.
        /// </summary>
        private string[] m_ValueList;
        private string m_Choices;
        private string m_RefField;
        private int m_ColumnID;
        /// <summary>
        /// Null means no explicit length, so Length reports m_LengthDefault instead.
        /// </summary>
        private int? m_Length;
        private int m_LengthDefault;
        private DataGridCellType m_DefaultType;
        private int m_ImageIndex;
        /// <summary>
        /// Uninitialized doubles as the "not set" marker: Alignment then falls back to
        /// AlignmentDefault and IsAlignmentModified reports false.
        /// </summary>
        private DataGridAlignment m_Alignment;
        private DataGridAlignment m_AlignmentDefault;
        /// <summary>
        /// Starts at -1; nothing in this class computes it, it only holds what callers assign.
        /// </summary>
        private int m_Left;
        /// <summary>
        /// Null pixel and character widths mean "follow WidthDefault". The Width and WidthChars
        /// setters keep the two in step, and IsSet reads these fields rather than the property
        /// store.
        /// </summary>
        private int? m_Width;
        private int m_WidthDefault;
        private double? m_WidthChars;
        private int m_CellCount;
        /// <summary>
        /// Consulted by SortType when no explicit sort type is stored; the flag beside it turns
        /// true on any assignment through SortTypeDefault.
        /// </summary>
        private DataGridColumnSortType m_SortTypeDefault;
        private bool m_IsSortTypeDefaultModified;

        /// <summary>
        /// Raw move/delete permissions; the public getters further exclude internal and host
        /// columns.
        /// </summary>
        private bool m_CanMove = true;
        private bool m_CanDelete = true;
        /// <summary>
        /// Null means follow m_VisibleDefault; IsSet reports whether this has a value.
        /// </summary>
        private bool? m_Visible;
        private bool m_VisibleDefault;
        private bool m_Enabled;
        private bool m_Selected;
        private bool m_Confirmed;
        private bool m_Used;
        private bool m_AllowSort;
        private bool m_GroupRepeat;
        private bool m_MixedDecimalAlignment;
        private bool m_IsHostColumn;
        private bool m_IsHostColumnEditable;
        private bool m_PopulateHidden;

        /// <summary>
        /// Per-column colour overrides. Null means inherit, from the grid field for data and entry
        /// colours, and for header colours from the header defaults below first.
        /// </summary>
        private LookColor m_DataForeColor;
        private LookColor m_DataBackColor;
        private LookColor m_DataAltForeColor;
        private LookColor m_DataAltBackColor;
        private LookColor m_EntryForeColor;
        private LookColor m_EntryBackColor;
        private LookColor m_HeaderForeColor;
        private LookColor m_HeaderBackColor;
        /// <summary>
        /// Header defaults, assignable only through the write-only HeadingBackColorDefault and
        /// HeadingForeColorDefault; they rank between an explicit header colour and the grid's.
        /// </summary>
        private LookColor m_HeaderForeDefaultColor;
        private LookColor m_HeaderBackDefaultColor;
        private int m_Tag;

        private Format m_Format;
        
        /// <summary>
        /// Filled on the first read of ObjectMetaInfo and returned as is on every later read.
        /// </summary>
        private ObjectMetaInfo m_CustomMetaInfo;

        /// <summary>
        /// Shared by the Format getter's fallback and its DefaultValue attribute so both agree.
        /// </summary>
        private const Format FormatDefault = ixrinia.Fields.Format.None;
        #endregion

        #region Constructor 

        /// <summary>
        /// Puts every backing field in its unset state. AllowSort is the one setting taken from the
        /// grid's DataGridField, and the column number is the one value pushed into the property
        /// store here.
        /// </summary>
        public DataGridColumn(DataGridShared grid, int columnID, string text) {
            m_Grid = grid;

            m_DefaultType = DataGridCellType.None;
            m_Alignment = DataGridAlignment.Uninitialized;
            m_AlignmentDefault = DataGridAlignment.Uninitialized;
            m_ColumnID = columnID;
            m_Length = null;
            m_LengthDefault = 0;
            m_ImageIndex = -1;
            m_Left = -1;
            m_Width = null;
            m_WidthChars = null;
            m_CellCount = 0;
            m_Visible = null;
            m_VisibleDefault = true;
            m_Enabled = true;
            m_Selected = false;
            // Copied from the grid field once, into the field only; later changes to the grid's
            // AllowSort do not reach columns that already exist.
            m_AllowSort = grid.DataGridField.AllowSort;
            m_GroupRepeat = false;
            m_Confirmed = false;
            m_IsHostColumn = false;
            m_IsHostColumnEditable = false;
            m_PopulateHidden = false;
            m_DefaultText = text;
            m_DataField = string.Empty;
            m_Choices = string.Empty;
            m_RefField = string.Empty;
            m_Used = false;
            m_MixedDecimalAlignment = false;
            m_Tag = 0;
            m_ValueList = new string[] { };
            m_SortTypeDefault = DataGridColumnSortType.Auto;
            m_IsSortTypeDefaultModified = false;
            m_Format = FormatDefault;

            // Puts the column ID into the store from the start.
            SetLong(ColumnProperties.ColumnPrpColumn, columnID);
        }
        #endregion

        #region Public

        #region Properties 

        /// <summary>
        /// Reads return the explicit alignment, else the default, with one adjustment for grids
        /// that hide their columns; writes normalise the value first.
        /// </summary>
        [PropertyCategory("Appearance")]
        [Description("Gets or sets the alignment of text in the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpAlignment)]
        [TypeConverter(typeof(EnumConverter<DataGridAlignment>))]
        [DefaultValue(DataGridAlignment.Uninitialized)]
        public DataGridAlignment Alignment {
            get {
                // An explicitly set alignment always wins, including an explicit centre.
                if (m_Alignment != DataGridAlignment.Uninitialized) return m_Alignment;
                // A centred default is shown left-aligned when the grid field's ShowColumns is
                // false; only the default is adjusted, not an explicit setting.
                if (!m_Grid.DataGridField.ShowColumns && AlignmentDefault == DataGridAlignment.eCenter) return DataGridAlignment.eLeft;
                return AlignmentDefault;
            }
            set {
                // Collapses protected, sensitized and across variants onto the three basic
                // alignments, e.g. eRightProtected is stored as eRight. Any other value, including
                // Uninitialized, passes through unchanged.
                switch (value) {
                    case DataGridAlignment.eLeft:
                    case DataGridAlignment.eLeftProtected:
                    case DataGridAlignment.eLeftSensitized:
                        value = DataGridAlignment.eLeft;
                        break;
                    case DataGridAlignment.eRight:
                    case DataGridAlignment.eRightProtected:
                    case DataGridAlignment.eRightSensitized:
                        value = DataGridAlignment.eRight;
                        break;
                    case DataGridAlignment.eCenter:
                    case DataGridAlignment.eCenterAcross:
                    case DataGridAlignment.eCenterProtected:
                    case DataGridAlignment.eCenterSensitized:
                        value = DataGridAlignment.eCenter;
                        break;
                }
                m_Alignment = value;
                // The normalised value, not the one assigned, is mirrored to the store as a short.
                SetShort(ColumnProperties.ColumnPrpAlignment, (short)value);
            }
        }

        /// <summary>
        /// Fallback for Alignment; assigning it raises no notification and writes nothing to the
        /// store.
        /// </summary>
        public DataGridAlignment AlignmentDefault { get => m_AlignmentDefault; set => m_AlignmentDefault = value; }

        public bool IsAlignmentModified { get => m_Alignment != DataGridAlignment.Uninitialized; }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether the grid can be sorted by this column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpAllowsort)]
        public bool AllowSort {
            get { return m_AllowSort; }
            set {
                m_AllowSort = value;
                SetBoolean(ColumnProperties.ColumnPrpAllowsort, value);
            }
        }

        /// <summary>
        /// Not mirrored to the property store; Serialize writes it only when it is not blank or
        /// whitespace.
        /// </summary>
        public string BoundName { get; internal set; }

        [Browsable(false)]
        public bool CanMove {
            // Internal columns can never be moved, whatever m_CanMove holds.
            get { return m_CanMove && !IsInternalColumn; }
            internal set { m_CanMove = value; }
        }

        [Browsable(false)]
        public bool CanDelete {
            // Host and internal columns are never deletable.
            get { return m_CanDelete && !IsInternalColumn && !IsHostColumn; }
            internal set { m_CanDelete = value; }
        }

        /// <summary>
        /// Only used as the starting capacity of Cells; nothing here counts rows to set it.
        /// </summary>
        public int CellCount {
            get { return m_CellCount; }
            internal set { m_CellCount = value; }
        }

        [PropertyCode(ColumnProperties.ColumnPrpCells)]
        [RuntimeOnly(true)]
        [ReadOnly(true)]
        public virtual Collection Cells {
            // Builds a new Collection on every read, one entry per grid row in row order. A null
            // row adds a null value instead of being skipped.
            get {
                var cells = new Collection(CellCount);
                foreach (DataGridRow row in m_Grid.Rows) cells.Add(row?[this]);
                return cells;
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the available choices for this column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpChoices)]
        public virtual string Choices {
            get {
                return m_Choices;
            }
            set {
                m_Choices = value;
                SetText(ColumnProperties.ColumnPrpChoices, value);
            }
        }

        [PropertyCategory("Misc")]
        [Description("Gets the host screen coordinate that marks the beginning of the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpColumn)]
        [ReadOnly(true)]
        [RuntimeOnly(true)]
        public int Column { get { return ColumnID; } }

        /// <summary>
        /// The setter keeps the store's column value in step with the field.
        /// </summary>
        public int ColumnID {
            get { return m_ColumnID; }
            internal set {
                m_ColumnID = value;
                SetLong(ColumnProperties.ColumnPrpColumn, value);
            }
        }

        /// <summary>
        /// Returns DataGridColumn.ColumnID, but should be overriden by inherited classes to return the unfolded host column ID.
        /// </summary>
        public virtual int UnfoldedHostColumn { get { return ColumnID; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the alternate background color of data cells within the column. To set, ensure UseColors is True.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpDataAltBclr)]
        public virtual LookColor DataAltBackColor {
            get {
                if (m_DataAltBackColor == null) return m_Grid.DataGridField.DataAltBackColor;
                return m_DataAltBackColor;
            }
            // Stores the value as given, null included, then notifies each existing cell in this
            // column that its BackColor changed.
            set {
                m_DataAltBackColor = value;
                SetColor(ColumnProperties.ColumnPrpDataAltBclr, m_DataAltBackColor);

                TriggerPropertyChangedInCells("BackColor");
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the alternate foreground color of data cells within the column. To set, ensure UseColors is True.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpDataAltFclr)]
        public virtual LookColor DataAltForeColor {
            // Falls back to the grid field's alternate foreground colour while no override is set.
            get {
                if (m_DataAltForeColor == null) return m_Grid.DataGridField.DataAltForeColor;
                return m_DataAltForeColor;
            }
            set {
                m_DataAltForeColor = value;
                SetColor(ColumnProperties.ColumnPrpDataAltFclr, m_DataAltForeColor);

                // Each cell in the column gets a ForeColor notification.
                TriggerPropertyChangedInCells("ForeColor");
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of data cells within the column. To set, ensure UseColors is True.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpDataBclr)]
        public virtual LookColor DataBackColor {
            get {
                // Same inheritance rule as the alternate colours: a null override reads the grid
                // field's data background colour.
                if (m_DataBackColor == null) return m_Grid.DataGridField.DataBackColor;
                return m_DataBackColor;
            }
            set {
                m_DataBackColor = value;
                SetColor(ColumnProperties.ColumnPrpDataBclr, m_DataBackColor);

                TriggerPropertyChangedInCells("BackColor");
            }
        }

        [PropertyCategory("Data")]
        [Description("Gets or sets the name of a field within a data source to be shown within the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpDatafield)]
        public virtual string DataField {
            // Backing value is kept as is; no fallback to the grid applies to the data field.
            get {
                return m_DataField;
            }
            set {
                m_DataField = value;
                SetText(ColumnProperties.ColumnPrpDatafield, value);
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground color of data cells within the column. To set, ensure UseColors is True.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpDataFclr)]
        public virtual LookColor DataForeColor {
            get {
                if (m_DataForeColor == null) return m_Grid.DataGridField.DataForeColor;
                return m_DataForeColor;
            }
            set {
                m_DataForeColor = value;
                SetColor(ColumnProperties.ColumnPrpDataFclr, m_DataForeColor);

                TriggerPropertyChangedInCells("ForeColor");
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the host date format for the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpDateformat)]
        public virtual string DateFormat {
            get {
                // A null or empty per-column format falls back to the grid field's date format, so
                // the empty string ResetPropertyValue assigns also means inherit.
                return String.IsNullOrEmpty(m_DateFormat) ? m_Grid.DataGridField.DateFormat : m_DateFormat;
            }
            set {
                m_DateFormat = value;
                SetText(ColumnProperties.ColumnPrpDateformat, value);
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the enabled state of cells within the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpEnabled)]
        public virtual bool Enabled {
            // The setter mirrors the flag to the store; ResetPropertyValue restores true.
            get { return m_Enabled; }
            set {
                m_Enabled = value;
                SetBoolean(ColumnProperties.ColumnPrpEnabled, value);
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of entry-capable data cells within the column. To set, ensure UseColors is True.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpEntrybclr)]
        public virtual LookColor EntryBackColor {
            // The ?? makes a null override inherit the grid field's entry background colour.
            get { return m_EntryBackColor ?? m_Grid.DataGridField.EntryBackColor; }
            set {
                m_EntryBackColor = value;
                SetColor(ColumnProperties.ColumnPrpEntrybclr, m_EntryBackColor);

                TriggerPropertyChangedInCells("BackColor");
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground color of entry-capable data cells within the column. To set, ensure UseColors is True.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpEntryfclr)]
        public virtual LookColor EntryForeColor {
            // Same inheritance rule for the entry foreground colour.
            get { return m_EntryForeColor ?? m_Grid.DataGridField.EntryForeColor; }
            set {
                m_EntryForeColor = value;
                SetColor(ColumnProperties.ColumnPrpEntryfclr, m_EntryForeColor);

                TriggerPropertyChangedInCells("ForeColor");
            }
        }

        [PropertyCategory("Host Field")]
        [Description("Gets or sets the data type format which determines which characters are allowed for user input.")]
        [DefaultValue(FormatDefault)]
        [PropertyCode(ColumnProperties.ColumnPrpFormat)]
        [TypeConverter(typeof(EnumConverter<Format>))]
        public Format Format {
            // Read from the store with None as fallback.
            get { return (Format)GetShort(ColumnProperties.ColumnPrpFormat, (short)FormatDefault); }
            set {
                m_Format = value;
                SetShort(ColumnProperties.ColumnPrpFormat, (short)value);
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether data cells that have the same value on successive rows are displayed in a merged cell.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpGrouprepeat)]
        public virtual bool GroupRepeated {
            // The setter mirrors the flag to the store; ResetPropertyValue restores false.
            get { return m_GroupRepeat; }
            set {
                m_GroupRepeat = value;
                SetBoolean(ColumnProperties.ColumnPrpGrouprepeat, value);
            }
        }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the background color of the column header. To set, ensure UseColors is True.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpHeaderbclr)]
        public virtual LookColor HeadingBackColor {
            get {
                // Three-level fallback: explicit header colour, then the default set through
                // HeadingBackColorDefault, then the grid field's heading colour.
                return m_HeaderBackColor ?? m_HeaderBackDefaultColor ?? m_Grid.DataGridField.HeadingBackColor;
            }
            set {
                m_HeaderBackColor = value;
                SetColor(ColumnProperties.ColumnPrpHeaderbclr, m_HeaderBackColor);

                TriggerPropertyChangedInCells("BackColor");
            }
        }

        /// <summary>
        /// Write-only; it feeds the middle level of the HeadingBackColor fallback and raises no
        /// notification.
        /// </summary>
        [Browsable(false)]
        public LookColor HeadingBackColorDefault { set { m_HeaderBackDefaultColor = value; } }

        [PropertyCategory("Appearance")]
        [Description("Gets or sets the foreground color of the column header. To set, ensure UseColors is True.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpHeaderfclr)]
        public virtual LookColor HeadingForeColor {
            get {
                // Same three-level fallback as HeadingBackColor, using the foreground values.
                return m_HeaderForeColor ?? m_HeaderForeDefaultColor ?? m_Grid.DataGridField.HeadingForeColor;
            }
            set {
                m_HeaderForeColor = value;
                SetColor(ColumnProperties.ColumnPrpHeaderfclr, m_HeaderForeColor);

                TriggerPropertyChangedInCells("ForeColor");
            }
        }

        /// <summary>
        /// Write-only middle level for HeadingForeColor.
        /// </summary>
        [Browsable(false)]
        public LookColor HeadingForeColorDefault { set { m_HeaderForeDefaultColor = value; } }

        [PropertyCategory("Misc")]
        [Description("Gets or sets an image index within an ImageList control.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpImageindex)]
        public virtual int ImageIndex {
            // Starts at -1; ResetPropertyValue returns it to -1.
            get {
                return m_ImageIndex;
            }
            set {
                m_ImageIndex = value;
                SetLong(ColumnProperties.ColumnPrpImageindex, value);
            }
        }

        [PropertyCategory("Misc")]
        [Description("Gets the index of the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpIndex)]
        [ReadOnly(true)]
        public virtual int Index => m_Grid.Columns.IndexOf(this);

        [Browsable(false)]
        public virtual bool IsConfirmed { get { return m_Confirmed; } set { m_Confirmed = value; } }

        [Browsable(false)]
        public virtual bool IsHostColumn { get { return m_IsHostColumn; } internal set { m_IsHostColumn = value; } }

        [Browsable(false)]
        public virtual bool IsHostColumnEditable { get { return m_IsHostColumnEditable; } internal set { m_IsHostColumnEditable = value; } }

        /// <summary>
        /// Turned on only by the Name setter when given the internal literal, and never turned off
        /// here. It blocks moving and deleting and makes Name read-only in ObjectMetaInfo.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsInternalColumn { get; private set; }

        /// <summary>
        /// Needs three things before it reports ascending: sorting allowed on this column, this
        /// column being the rows' current sort column, and the rows sorting ascending.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsSortAscending {
            get {
                if (!this.AllowSort) return false;
                if (this != m_Grid.Rows.SortColumn) return false;
                return m_Grid.Rows.IsSortAscending;
            }
            // The assigned value is ignored; an assignment only raises notifications for both
            // sort-direction properties so bound views re-read them.
            set {
                this.OnPropertyChanged(nameof(IsSortAscending));
                this.OnPropertyChanged(nameof(IsSortDescending));
            }
        }

        [Browsable(false)]
        public virtual bool IsSortDescending {
            get {
                // Mirrors IsSortAscending: false unless sortable and the current sort column, then
                // the opposite of the rows' direction.
                if (!this.AllowSort) return false;
                if (this != m_Grid.Rows.SortColumn) return false;
                return !m_Grid.Rows.IsSortAscending;
            }
        }

        [Browsable(false)]
        public virtual bool IsUsed { get { return m_Used; } internal set { m_Used = value; } }

        [Browsable(false)]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpLeft)]
        [ReadOnly(true)]
        public virtual int Left { get { return m_Left; } set { m_Left = value; } }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the default input length of cells within the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpLength)]
        public virtual int Length {
            // The explicit length if one was assigned, else LengthDefault.
            get { return m_Length ?? LengthDefault; }
            set {
                // Comparing an int with the nullable field means the first assignment is always
                // stored. With LengthDefault 10 and no explicit length, assigning 10 still stores
                // it and marks Length as set.
                if (value != m_Length) {
                    m_Length = value;
                    SetLong(ColumnProperties.ColumnPrpLength, value);
                }
            }
        }
        /// <summary>
        /// Changing the default raises Length and Width notifications, but it does not recompute
        /// WidthDefault itself.
        /// </summary>
        internal int LengthDefault {
            get { return m_LengthDefault; }
            set {
                if (value != m_LengthDefault) {
                    m_LengthDefault = value;
                    OnPropertyChanged(nameof(Length));
                    OnPropertyChanged(nameof(Width));
                }
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets a list of allowed values.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpList)]
        public virtual string List {
            get {
                // Joins the entries with semicolons; an empty list gives an empty string.
                return String.Join(";", m_ValueList);
            }
            set {
                string list = value;
                // A leading '+' appends instead of replacing: with List "A;B", assigning "+C;D"
                // yields entries A, B, C, D. Without '+' the list is replaced, and null or empty
                // clears it.
                if (!String.IsNullOrEmpty(list)) {
                    if (list[0] == '+')
                        list = List + ";" + list.Substring(1);
                    m_ValueList = list.Split(';');
                } else {
                    m_ValueList = new string[] { };
                }
                SetText(ColumnProperties.ColumnPrpList, value);
            }
        }
        /// <summary>
        /// Not mirrored to the store and not serialised; only internal code can change it.
        /// </summary>
        public bool MixedDecimalAlignment {
            get { return m_MixedDecimalAlignment; }
            internal set {
                m_MixedDecimalAlignment = value;
            }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the name of the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpName)]
        public virtual string Name {
            get {
                // A stored explicit name always wins.
                string name = GetText(ColumnProperties.ColumnPrpName, null);
                if (!String.IsNullOrEmpty(name)) return name;

                // Otherwise derives a name from the default text, walking backwards so Remove
                // never shifts characters not yet visited, and drops everything that is not a
                // letter or digit. "Cust. No" becomes "CustNo".
                name = TextDefault;
                if (name == "(Default)") name = String.Empty;
                for (int i = (name.Length - 1); i >= 0; i--) { // Built generated name from column text
                    if (!(char.IsLetter(name[i]) || char.IsDigit(name[i])))
                        name = name.Remove(i, 1);
                }
                // The "(Default)" placeholder, or text with no letters or digits, falls back to
                // "Column" plus the ID, e.g. "Column5".
                if (String.IsNullOrEmpty(name)) name = "Column" + Convert.ToString(this.ColumnID);
                return name;
            }
            set {
                // This literal marks the column as internal, and the flag is set before the
                // uniqueness check, so it stays set even if the name is then rejected.
                if (value == "SFLOPT_")
                    IsInternalColumn = true;

                // Names must be unique across the grid, ignoring case and comparing against each
                // other column's effective name, so a generated name also blocks the same explicit
                // name. Deserialize catches the resulting ArgumentException.
                if (m_Grid.Columns.Any(x => x != this && String.Compare(x.Name, value, StringComparison.OrdinalIgnoreCase) == 0))
                    throw new ArgumentException("Column name already exist.");
                SetText(ColumnProperties.ColumnPrpName, value);
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether the grid will populate a hidden OpenLook subfile column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpPopulateHidden)]
        public bool PopulateHidden { get { return m_PopulateHidden; } set { m_PopulateHidden = value; SetBoolean(ColumnProperties.ColumnPrpPopulateHidden, value); } }

        [PropertyCategory("Host Field")]
        [Description("Gets or sets the OpenAccess reference field name.")]
        [PropertyCode(ColumnProperties.ColumnPrpReffld)]
        [DefaultValue("")]
        public virtual string ReferenceField {
            // No fallback applies; ResetPropertyValue restores an empty string.
            get {
                return m_RefField;
            }
            set {
                m_RefField = value;
                SetText(ColumnProperties.ColumnPrpReffld, value);
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets the sort type of the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpSortType)]
        [TypeConverter(typeof(EnumConverter<DataGridColumnSortType>))]
        [SupportedProduct(SupportedProduct.Legacy)]
        public DataGridColumnSortType SortType {
            get {
                // Reads the store, falling back to SortTypeDefault when nothing is stored; the
                // setter writes only the store.
                return (DataGridColumnSortType)GetShort(ColumnProperties.ColumnPrpSortType, (short)SortTypeDefault);
            }
            set {
                SetShort(ColumnProperties.ColumnPrpSortType, (short)value);
            }
        }
        /// <summary>
        /// Any assignment, even of the value already held, marks the default as modified.
        /// </summary>
        public DataGridColumnSortType SortTypeDefault { get { return m_SortTypeDefault; } set { IsSortTypeDefaultModified = true; m_SortTypeDefault = value; } }
        public bool IsSortTypeDefaultModified { get { return m_IsSortTypeDefaultModified; } set { m_IsSortTypeDefaultModified = value; } }

        /// <summary>
        /// Also what ToString returns, so lists and debuggers show the effective column name.
        /// </summary>
        [Browsable(false)]
        public virtual string Summary { get { return Name; } }

        [PropertyCategory("Misc")]
        [Description("Gets or sets user defined information for the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpTag)]
        public virtual int Tag {
            get {
                // Read from the store with 0 as fallback.
                return GetLong(ColumnProperties.ColumnPrpTag, 0);
            }
            set {
                m_Tag = value;
                SetLong(ColumnProperties.ColumnPrpTag, value);
            }
        }

        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpText)]
        [RuntimeOnly]
        public virtual string Text {
            get {
                // Runtime text is read through the accessor indexer with DesignerText as fallback,
                // which itself falls back to TextDefault.
                return (string)this["Text", DesignerText];
            }
            set {
                this["Text"] = value;
            }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the column header text.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpDesignertext)]
        [DesignOnly(true)]
        [DisplayName("Text")]
        [DefaultValue("")]
        [PropertyEditor("MultiLinePropertyEditor")]
        public virtual string DesignerText {
            get {
                // Falls back to TextDefault when no designer text is stored.
                return (string)this["DesignerText", TextDefault];
            }
            set {
                // The "(Default)" placeholder is ignored, leaving any existing designer text in
                // place.
                if (value == "(Default)") return;
                this["DesignerText"] = value;
            }
        }

        public virtual string TextDefault {
            get {
                return m_DefaultText;
            }
            set {
                // Plain field write: no store entry and no notification.
                m_DefaultText = value;
            }
        }

        public bool Selected {
            get {
                return m_Selected;
            }
            set {
                m_Selected = value;
            }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the control type for the column.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpType)]
        [TypeConverter(typeof(EnumConverter<DataGridCellType>))]
        public virtual DataGridCellType Type {
            // The setter stores the enum as a short; ResetPropertyValue restores None.
            get { return m_DefaultType; }
            set {
                m_DefaultType = value;
                SetShort(ColumnProperties.ColumnPrpType, (short)m_DefaultType);
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether the specified colors override the subfile cell colors.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpUsecolors)]
        public virtual bool UseColors {
            get {
                // Kept only in the store, default false; the colour getters never read this flag.
                // The setter raises notifications for all eight colour properties and refreshes
                // both colours in every cell so consumers re-evaluate them.
                return GetBoolean(ColumnProperties.ColumnPrpUsecolors, false);
            }
            set {
                SetBoolean(ColumnProperties.ColumnPrpUsecolors, value);

                OnPropertyChanged(nameof(DataBackColor));
                OnPropertyChanged(nameof(DataForeColor));
                OnPropertyChanged(nameof(DataAltBackColor));
                OnPropertyChanged(nameof(DataAltForeColor));
                OnPropertyChanged(nameof(EntryBackColor));
                OnPropertyChanged(nameof(EntryForeColor));

                OnPropertyChanged(nameof(HeadingBackColor));
                OnPropertyChanged(nameof(HeadingForeColor));

                TriggerPropertyChangedInCells("ForeColor", "BackColor");
            }
        }

        [PropertyCategory("Behaviour")]
        [Description("Gets or sets whether the column is visible or hidden.")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpVisible)]
        public virtual bool Visible {
            get {
                // The explicit value if assigned, else VisibleDefault.
                return m_Visible ?? VisibleDefault;
            }
            set {
                // Comparing with the nullable field means the first assignment is always stored,
                // even one equal to VisibleDefault, which makes IsSet report Visible as set.
                if (m_Visible != value) {
                    m_Visible = value;
                    SetBoolean(ColumnProperties.ColumnPrpVisible, value);
                }
            }
        }

        public bool VisibleDefault {
            get {
                return m_VisibleDefault;
            }
            set {
                m_VisibleDefault = value;
            }
        }

        [PropertyCategory("Misc")]
        [Description("Gets or sets the width of the column (in pixels).")]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpWidth)]
        public virtual int Width {
            get {
                // The explicit pixel width, else WidthDefault.
                return m_Width ?? WidthDefault;
            }
            set {
                // Compares with the effective width, so assigning the current value, explicit or
                // default, changes nothing and leaves an unset width unset.
                if (value == this.Width) return;

                // Negative values clamp to 0; the character width is rebuilt from the pixels so
                // both fields agree.
                m_Width = Math.Max(value, 0);
                m_WidthChars = CalculateWidthChars(m_Width.Value);
                OnPropertyChanged(nameof(this.Width));
                OnPropertyChanged(nameof(this.WidthChars));
            }
        }
        public int WidthDefault {
            get {
                return m_WidthDefault;
            }
            // A new default discards any explicit pixel and character widths so the column follows
            // it. This setter raises no notification.
            set {
                if (value != m_WidthDefault) {
                    m_WidthDefault = value;
                    m_Width = null;
                    m_WidthChars = null;
                }
            }
        }

        [Browsable(false)]
        [DataMember(IsRequired = true)]
        [PropertyCode(ColumnProperties.ColumnPrpWidthchars)]
        public virtual double WidthChars {
            get {
                // Derived from the pixel width when no explicit character width is stored.
                return m_WidthChars ?? CalculateWidthChars(m_Width ?? WidthDefault);
            }
            set {
                // Negative values clamp to 0. A zero is stored without touching the pixel width or
                // raising notifications.
                m_WidthChars = Math.Max(value, 0.0);
                // Pixel width is chars times the grid's character width plus 6, truncated. With a
                // character width of 6, 16.9 chars gives (int)(101.4 + 6) = 107 pixels.
                if (m_WidthChars != 0) {
                    // Adjust pixel width for rounding ex: Width 108px = 16 chars
                    // Avoid combing back to WidthChars until effective value = set value
                    this.m_Width = (int)(m_WidthChars * m_Grid.DefaultCharWidth + 6);
                    m_Width = Math.Max(m_Width.Value, 0);
                    OnPropertyChanged(nameof(this.Width));
                    OnPropertyChanged(nameof(this.WidthChars));
                }
            }
        }
        /// <summary>
        /// Starts from the registered meta info for this type, or a freshly built one if none is
        /// registered, and caches it. For internal columns it caches a variant whose Name property
        /// carries ReadOnly(true) so property editors treat it as not editable.
        /// </summary>
        public virtual ObjectMetaInfo ObjectMetaInfo {
            get {
                if (m_CustomMetaInfo != null) return m_CustomMetaInfo;

                var metaInfo = ObjectMetaInfoRegistry.Get(typeof(DataGridColumn)) ?? new ObjectMetaInfo(typeof(DataGridColumn));
                if (!IsInternalColumn) {
                    m_CustomMetaInfo = metaInfo;
                    return m_CustomMetaInfo;
                }

                // The property list is copied so replacing Name changes only this column's meta
                // info, not the registered instance.
                var customProperties = (from PropertyMetaInfo property in metaInfo.Properties
                                        select property).ToList();

                var nameProperty = metaInfo.Properties["Name"];
                if (nameProperty != null) {
                    int index = customProperties.IndexOf(nameProperty);
                    // Replaces Name at the same index, keeping the property order.
                    customProperties[index] = new PropertyMetaInfo(nameProperty, new ReadOnlyAttribute(true));
                }

                m_CustomMetaInfo = new ObjectMetaInfo(metaInfo.ObjectType, customProperties);
                return m_CustomMetaInfo;
            }
        }

        /// <summary>
        /// Width, WidthChars and Visible report set-ness from their nullable fields; the Width and
        /// WidthChars setters never write the store, so the store could not answer for them.
        /// </summary>
        protected override bool IsSet(ushort propertyCode) {
            switch (propertyCode) {
                case (ushort)ColumnProperties.ColumnPrpWidth:
                    return m_Width.HasValue;
                case (ushort)ColumnProperties.ColumnPrpWidthchars:
                    return m_WidthChars.HasValue;
                case (ushort)ColumnProperties.ColumnPrpVisible:
                    return m_Visible.HasValue;
                default:
                    return base.IsSet(propertyCode);
            }
        }

        /// <summary>
        /// For Length and DesignerText the default is the column's current LengthDefault and
        /// TextDefault rather than a fixed value; other codes use the base behaviour.
        /// </summary>
        protected override object GetDefaultValue(ushort wCode, object valDefault) {
            ColumnProperties property = (ColumnProperties)wCode;
            switch (property) {
                case ColumnProperties.ColumnPrpLength:
                    return m_LengthDefault;
                case ColumnProperties.ColumnPrpDesignertext:
                    return m_DefaultText;
                default:
                    return base.GetDefaultValue(wCode, valDefault);
            }
        }
        /// <summary>
        /// Each notification is forwarded to the grid field when one exists. A DesignerText change
        /// is also reported as Text because Text falls back to it; that extra Text notice goes only
        /// to the base.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName) {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(DesignerText)) base.OnPropertyChanged(nameof(Text));
            m_Grid.DataGridField?.ColumnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Indexed reads for Cells (index is a row index) and List (index is an item position).
        /// Both need exactly one index and return false for a missing row or an out-of-range item;
        /// other properties go to the base.
        /// </summary>
        public override bool TryGetPropertyValue(string propertyName, int[] index, out object propertyValue) {
            propertyValue = null;
            if (!TryGetPropertyMetaInfo(propertyName, out PropertyMetaInfo propertyMetaInfo)) return false;

            propertyValue = null;
            var propertyCode = (ColumnProperties)propertyMetaInfo.PropertyCode;
            switch (propertyCode) {
                case ColumnProperties.ColumnPrpCells:
                    if ((index == null) || (index.Length != 1)) return false;
                    int rowIndex = index[0];
                    // A null row means no row at that index, reported as a failed lookup.
                    var row = m_Grid.Rows.Get(rowIndex);
                    if (row == null) return false;
                    // The cell is found by column ID rather than by column object.
                    propertyValue = row.FindCellByColumnID(this.ColumnID);
                    return true;
                case ColumnProperties.ColumnPrpList:
                    if ((index == null) || (index.Length != 1)) return false;
                    int itemIndex = index[0];
                    if (itemIndex < 0 || itemIndex >= m_ValueList.Length) return false;
                    propertyValue = m_ValueList[itemIndex];
                    return true;
            }
            return base.TryGetPropertyValue(propertyName, index, out propertyValue);
        }

        /// <summary>
        /// Puts the backing field for the reset property back into its unset state, then lets the
        /// base clear the stored value, so the getters fall back to defaults again. AllowSort
        /// resets to true, not to the grid's setting.
        /// </summary>
        protected override void ResetPropertyValue(PropertyMetaInfo propertyMetaInfo) {
            switch ((ColumnProperties)propertyMetaInfo.PropertyCode) {
                case ColumnProperties.ColumnPrpAlignment:
                    m_Alignment = DataGridAlignment.Uninitialized;
                    break;
                case ColumnProperties.ColumnPrpAllowsort:
                    m_AllowSort = true;
                    break;
                case ColumnProperties.ColumnPrpPopulateHidden:
                    m_PopulateHidden = false;
                    break;
                case ColumnProperties.ColumnPrpChoices:
                    m_Choices = String.Empty;
                    break;
                case ColumnProperties.ColumnPrpDataBclr:
                    m_DataBackColor = null;
                    break;
                case ColumnProperties.ColumnPrpDataFclr:
                    m_DataForeColor = null;
                    break;
                case ColumnProperties.ColumnPrpDataAltBclr:
                    m_DataAltBackColor = null;
                    break;
                case ColumnProperties.ColumnPrpDataAltFclr:
                    m_DataAltForeColor = null;
                    break;
                case ColumnProperties.ColumnPrpDatafield:
                    m_DataField = String.Empty;
                    break;
                case ColumnProperties.ColumnPrpDateformat:
                    m_DateFormat = String.Empty;
                    break;
                case ColumnProperties.ColumnPrpEnabled:
                    m_Enabled = true;
                    break;
                case ColumnProperties.ColumnPrpEntrybclr:
                    m_EntryBackColor = null;
                    break;
                case ColumnProperties.ColumnPrpEntryfclr:
                    m_EntryForeColor = null;
                    break;
                case ColumnProperties.ColumnPrpHeaderbclr:
                    m_HeaderBackColor = null;
                    break;
                case ColumnProperties.ColumnPrpHeaderfclr:
                    m_HeaderForeColor = null;
                    break;
                case ColumnProperties.ColumnPrpGrouprepeat:
                    m_GroupRepeat = false;
                    break;
                case ColumnProperties.ColumnPrpImageindex:
                    m_ImageIndex = -1;
                    break;
                case ColumnProperties.ColumnPrpLength:
                    m_Length = null;
                    break;
                case ColumnProperties.ColumnPrpList:
                    m_ValueList = new string[] { };
                    break;
                case ColumnProperties.ColumnPrpTag:
                    m_Tag = 0;
                    break;
                case ColumnProperties.ColumnPrpType:
                    m_DefaultType = DataGridCellType.None;
                    break;
                case ColumnProperties.ColumnPrpWidth:
                // Resetting either width clears both, since each is derived from the other, and
                // raises notifications for both.
                case ColumnProperties.ColumnPrpWidthchars:
                    m_Width = null;
                    m_WidthChars = null;
                    OnPropertyChanged(nameof(Width));
                    OnPropertyChanged(nameof(WidthChars));
                    break;
                case ColumnProperties.ColumnPrpVisible:
                    m_Visible = null;
                    break;
                case ColumnProperties.ColumnPrpReffld:
                    m_RefField = String.Empty;
                    break;
                default:
                    break;
            }
            base.ResetPropertyValue(propertyMetaInfo);
        }

        /// <summary>
        /// Only indexed writes to List are handled. Index -1 appends the value's string form, e.g.
        /// entries A, B plus "C" give A, B, C; an in-range index replaces that entry; any other
        /// index is ignored.
        /// </summary>
        public override void SetPropertyValue(string propertyName, int[] index, object value) {
            if (!TryGetPropertyMetaInfo(propertyName, out var propertyMetaInfo)) return;

            var propertyCode = (ColumnProperties)propertyMetaInfo.PropertyCode;
            switch (propertyCode) {
                case ColumnProperties.ColumnPrpList:
                    if ((index == null) || index.Length != 1) return;
                    int itemIndex = index[0];
                    if (itemIndex == -1) { // Append to the list
                        // Arrays are fixed size, so appending builds a one-larger copy and puts
                        // the new item last.
                        string[] list = new string[m_ValueList.Length + 1];
                        m_ValueList.CopyTo(list, 0);
                        list[m_ValueList.Length] = value.ToString();
                        m_ValueList = list;
                    }
                    else {
                        if (itemIndex < 0 || itemIndex >= m_ValueList.Length) return;
                        m_ValueList[itemIndex] = value.ToString();
                    }
                    break;
            }
        }

        public override string ToString() {
            return Summary;
        }
        #endregion
        #endregion

        #region Internal

        /// <summary>
        /// For host columns, walks rows in mapped order while they are header rows. From each it
        /// takes this column's cell text with leading spaces trimmed and joins the pieces with CRLF
        /// into TextDefault. Cells " Cust" and "  Name" give "Cust\r\nName".
        /// </summary>
        internal void CombineHeaderCells() {
            string headerText = null;
            bool hasContent = false;

            if (IsHostColumn) {
                for (int index = 0; index < m_Grid.Rows.Count; index++) {
                    DataGridRow row = m_Grid.Rows.GetRowFromMap(index);
                    if (row != null) {
                        // Header rows come first in mapped order; the first non-header row ends
                        // the scan, while null rows are stepped over.
                        if (!row.Header) break;
                        foreach (DataGridCell cell in row) {
                            // Only the first cell in a row that points at this column is used.
                            if (cell.ColumnPtr == this) {
                                string headerCell = cell.Text.TrimStart(' ');
                                hasContent = true;
                                // The separator goes only between two non-empty pieces, so blank
                                // header lines add no empty lines.
                                if (!String.IsNullOrEmpty(headerText) && !String.IsNullOrEmpty(headerCell)) headerText += "\r\n";
                                headerText += headerCell;
                                break;
                            }
                        }
                    }
                }
            }
            // A matching header cell counts as content even when blank, so TextDefault can end up
            // empty; with no match it is left alone.
            if (hasContent) TextDefault = headerText;
        }

        /// <summary>
        /// Sends the named notifications to this column's cell in every non-null row; an entry that
        /// is null or not a DataGridCell is skipped.
        /// </summary>
        internal void TriggerPropertyChangedInCells(params string[] propertyNames) {
            m_Grid.Rows
                .Where(row => row != null)
                .Select(row => row[this] as DataGridCell)
                .ForEach(cell => cell?.TriggerPropertyChanged(propertyNames));
        }
        #endregion
        /// <summary>
        /// Writes attributes only for properties reported as set, so defaults are left out and keep
        /// following the grid. Column, confirm and host are always written. With isCopying the
        /// column is marked confirmed, never host, and its designer text is always written.
        /// </summary>
        public void Serialize(XmlElement columnNode, bool isCopying = false) {
            if (!string.IsNullOrWhiteSpace(BoundName)) columnNode.SetAttribute(AttributeBoundName, BoundName);
            // Values come through the getters, so alignment is written as the normalised enum's
            // integer value.
            if (this.IsSet(ColumnProperties.ColumnPrpAlignment)) columnNode.SetAttribute(AttributeAlignment, ((int)(this.Alignment)).ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpAllowsort)) columnNode.SetAttribute(AttributeAllowsort, this.AllowSort ? "1" : "0");
            if (this.IsSet(ColumnProperties.ColumnPrpChoices)) columnNode.SetAttribute(AttributeChoices, this.Choices);
            columnNode.SetAttribute(AttributeColumn, this.ColumnID.ToString());
            columnNode.SetAttribute(AttributeConfirmed, (this.IsConfirmed || isCopying) ? "1" : "0");
            columnNode.SetAttribute(AttributeIshost, (this.IsHostColumn && !isCopying) ? "1" : "0");
            // Colours are written with LookColor.ToString, and Deserialize hands that text back to
            // the LookColor constructor.
            if (this.IsSet(ColumnProperties.ColumnPrpDataBclr)) columnNode.SetAttribute(AttributeData1Bclr, this.DataBackColor.ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpDataFclr)) columnNode.SetAttribute(AttributeData1Fclr, this.DataForeColor.ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpDataAltBclr)) columnNode.SetAttribute(AttributeData2Bclr, this.DataAltBackColor.ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpDataAltFclr)) columnNode.SetAttribute(AttributeData2Fclr, this.DataAltForeColor.ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpDatafield)) columnNode.SetAttribute(AttributeDatafield, this.DataField);
            if (this.IsSet(ColumnProperties.ColumnPrpDateformat)) columnNode.SetAttribute(AttributeDateformat, this.DateFormat);
            if (this.IsSet(ColumnProperties.ColumnPrpEnabled)) columnNode.SetAttribute(AttributeEnabled, this.Enabled ? "1" : "0");
            if (this.IsSet(ColumnProperties.ColumnPrpEntrybclr)) columnNode.SetAttribute(AttributeEntrybclr, this.EntryBackColor.ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpEntryfclr)) columnNode.SetAttribute(AttributeEntryfclr, this.EntryForeColor.ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpGrouprepeat)) columnNode.SetAttribute(AttributeGrouprepeat, this.GroupRepeated ? "1" : "0");
            if (this.IsSet(ColumnProperties.ColumnPrpHeaderbclr)) columnNode.SetAttribute(AttributeHeaderbclr, this.HeadingBackColor.ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpHeaderfclr)) columnNode.SetAttribute(AttributeHeaderfclr, this.HeadingForeColor.ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpImageindex)) columnNode.SetAttribute(AttributeImageindex, this.ImageIndex.ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpLength)) columnNode.SetAttribute(AttributeLength, this.Length.ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpList)) columnNode.SetAttribute(AttributeList, this.List);
            if (this.IsSet(ColumnProperties.ColumnPrpName)) columnNode.SetAttribute(AttributeName, this.Name);
            if (this.IsSet(ColumnProperties.ColumnPrpPopulateHidden)) columnNode.SetAttribute(AttributePopulateHidden, this.PopulateHidden ? "1" : "0");
            if (this.IsSet(ColumnProperties.ColumnPrpSortType)) columnNode.SetAttribute(AttributeSortType, ((int)(this.SortType)).ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpTag)) columnNode.SetAttribute(AttributeTag, this.Tag.ToString());
            // Copies carry their designer text even when it was never set explicitly.
            if (isCopying || this.IsSet(ColumnProperties.ColumnPrpDesignertext)) columnNode.SetAttribute(AttributeText, this.DesignerText);
            if (this.IsSet(ColumnProperties.ColumnPrpType)) columnNode.SetAttribute(AttributeType, ((int)(this.Type)).ToString());
            if (this.IsSet(ColumnProperties.ColumnPrpUsecolors)) columnNode.SetAttribute(AttributeUsecolors, this.UseColors ? "1" : "0");
            // Also writes "0" for confirmed or copied columns that are hidden only by default, so
            // the hidden state survives reloading.
            if (this.IsSet(ColumnProperties.ColumnPrpVisible) || ((this.IsConfirmed || isCopying) && !this.Visible)) columnNode.SetAttribute(AttributeVisible, this.Visible ? "1" : "0");
            // Invariant culture keeps the decimal point a dot on every machine, matching how
            // Deserialize reads it back.
            if (m_WidthChars != null) columnNode.SetAttribute(AttributeWidthchars, m_WidthChars.Value.ToString(CultureInfo.InvariantCulture));
            if (WidthDefault != 0) columnNode.SetAttribute(AttributeWidthDefault, WidthDefault.ToString(CultureInfo.InvariantCulture));
            if (this.IsSet(ColumnProperties.ColumnPrpReffld)) columnNode.SetAttribute(AttributeReffld, this.ReferenceField);
            if (this.IsSet(ColumnProperties.ColumnPrpFormat)) columnNode.SetAttribute(AttributeFormat, ((int)(this.Format)).ToString());
        }
        /// <summary>
        /// Applies each attribute it finds through the public setters, so normalisation, store
        /// writes and notifications happen as for a user edit. Alignment is applied first, then
        /// Name and the text, with the width attributes last.
        /// </summary>
        public void Deserialize(XmlNode columnNode) {
            // Codes 0, 1 and 2 map to eLeft, eCenter and eRight; any other integer is cast to
            // DataGridAlignment directly and then normalised by the setter.
            columnNode.ForAttributeAsInt(AttributeAlignment, (alignment) => {
                switch (alignment) {
                    case 0:
                        alignment = (int)DataGridAlignment.eLeft;
                        break;
                    case 1:
                        alignment = (int)DataGridAlignment.eCenter;
                        break;
                    case 2:
                        alignment = (int)DataGridAlignment.eRight;
                        break;
                }
                this.Alignment = (DataGridAlignment)alignment;
            });

            try {
                // A rejected duplicate leaves the column with its generated name; the internal
                // flag may already be set by that point.
                columnNode.ForAttribute(AttributeName, (name) => {
                    this.Name = name;
                });
            }
            catch (ArgumentException) {
                //Do not set name if column with same name already exist, this is ok when copying from a resource
            }
            columnNode.ForAttribute(AttributeBoundName, (boundName) => {
                this.BoundName = boundName;
            });
            // The DesignerText setter ignores "(Default)", so that attribute value leaves the
            // default text in effect.
            columnNode.ForAttribute(AttributeText, (text) => {
                this.DesignerText = text;
            });
            columnNode.ForAttributeAsInt(AttributeAllowsort, (allowSort) => {
                this.AllowSort = (allowSort != 0);
            });
            columnNode.ForAttribute(AttributeChoices, (choices) => {
                this.Choices = choices;
            });
            columnNode.ForAttribute(AttributeData1Bclr, (color) => {
                this.DataBackColor = new LookColor(color);
            });
            columnNode.ForAttribute(AttributeData1Fclr, (color) => {
                this.DataForeColor = new LookColor(color);
            });
            columnNode.ForAttribute(AttributeData2Bclr, (color) => {
                this.DataAltBackColor = new LookColor(color);
            });
            columnNode.ForAttribute(AttributeData2Fclr, (color) => {
                this.DataAltForeColor = new LookColor(color);
            });
            columnNode.ForAttribute(AttributeDatafield, (dataField) => {
                this.DataField = dataField;
            });
            columnNode.ForAttribute(AttributeDateformat, (dateFormat) => {
                this.DateFormat = dateFormat;
            });
            columnNode.ForAttributeAsInt(AttributeEnabled, (enable) => {
                this.Enabled = (enable != 0);
            });
            columnNode.ForAttribute(AttributeEntrybclr, (color) => {
                this.EntryBackColor = new LookColor(color);
            });
            columnNode.ForAttribute(AttributeEntryfclr, (color) => {
                this.EntryForeColor = new LookColor(color);
            });
            columnNode.ForAttributeAsInt(AttributeGrouprepeat, (groupRepeat) => {
                this.GroupRepeated = (groupRepeat != 0);
            });
            columnNode.ForAttribute(AttributeHeaderbclr, (color) => {
                this.HeadingBackColor = new LookColor(color);
            });
            columnNode.ForAttribute(AttributeHeaderfclr, (color) => {
                this.HeadingForeColor = new LookColor(color);
            });
            columnNode.ForAttributeAsInt(AttributeImageindex, (imageIndex) => {
                this.ImageIndex = imageIndex;
            });
            columnNode.ForAttributeAsInt(AttributeLength, (length) => {
                this.Length = length;
            });
            columnNode.ForAttribute(AttributeList, (list) => {
                this.List = list;
            });
            columnNode.ForAttributeAsInt(AttributePopulateHidden, (populateHidden) => {
                this.PopulateHidden = (populateHidden != 0);
            });
            columnNode.ForAttributeAsInt(AttributeSortType, (sortType) => {
                this.SortType = (DataGridColumnSortType)sortType;
            });
            columnNode.ForAttributeAsInt(AttributeTag, (tag) => {
                this.Tag = tag;
            });
            columnNode.ForAttributeAsInt(AttributeType, (type) => {
                this.Type = (DataGridCellType)type;
            });
            columnNode.ForAttributeAsInt(AttributeUsecolors, (useColors) => {
                // Each loaded column with this attribute raises notifications for every colour and
                // refreshes every cell it owns.
                this.UseColors = (useColors != 0);
            });
            columnNode.ForAttributeAsInt(AttributeVisible, (visible) => {
                this.Visible = (visible != 0);
            });
            columnNode.ForAttribute(AttributeReffld, (reffld) => {
                this.ReferenceField = reffld;
            });
            columnNode.ForAttributeAsInt(AttributeFormat, (format) => {
                this.Format = (Format)format;
            });
            // Order matters: width goes first, a differing widthdefault then clears it, and
            // widthchars, when present, rebuilds the pixel width last, so widthchars wins.
            columnNode.ForAttributeAsInt(AttributeWidth, (width) => {
                this.Width = width;
            });
            columnNode.ForAttributeAsInt(AttributeWidthDefault, (widthDefault) => {
                this.WidthDefault = widthDefault;
            });
            // Parses the invariant-culture value Serialize writes and recomputes pixels from the
            // grid's current character width.
            columnNode.ForAttributeAsDouble(AttributeWidthchars, (widthChars) => {
                this.WidthChars = widthChars;
            });
        }

        #region IDataGridColumn

        /// <summary>
        /// The explicit interface method casts, so passing an IDataGridColumn that is not a
        /// DataGridColumn throws InvalidCastException.
        /// </summary>
        void IDataGridColumn.Copy(IDataGridColumn column) { Copy((DataGridColumn)column); }
        /// <summary>
        /// Copies the source's property store and every backing field, ColumnID and host/confirmed
        /// flags included, then raises a single notification with an empty property name.
        /// BoundName, IsInternalColumn, the move/delete flags and the cached meta info are not
        /// copied. Copying a column onto itself does nothing.
        /// </summary>
        public void Copy(DataGridColumn column) {
            if (this.Equals(column)) return;

            this.PropertyBag.CopyPropertiesFrom(column.PropertyBag, true);

            this.m_DefaultText                  = column.m_DefaultText               ;
            this.m_DataField                    = column.m_DataField                 ;
            this.m_DateFormat                   = column.m_DateFormat                ;
            this.m_RefField                     = column.m_RefField                  ;
            // The value list is cloned so later item edits on either column stay separate; colour
            // objects are shared by reference.
            this.m_ValueList                    = (string[])column.m_ValueList.Clone();
            this.m_Choices                      = column.m_Choices                   ;
            this.m_ColumnID                     = column.m_ColumnID                  ;
            this.m_Length                       = column.m_Length                    ;
            this.m_LengthDefault                = column.m_LengthDefault             ;
            this.m_DefaultType                  = column.m_DefaultType               ;
            this.m_ImageIndex                   = column.m_ImageIndex                ;
            this.m_Alignment                    = column.m_Alignment                 ;
            this.m_AlignmentDefault             = column.m_AlignmentDefault          ;
            this.m_Left                         = column.m_Left                      ;
            this.m_Width                        = column.m_Width                     ;
            this.m_WidthChars                   = column.m_WidthChars                ;
            this.m_CellCount                    = column.m_CellCount                 ;
            this.m_Visible                      = column.m_Visible                   ;
            this.m_VisibleDefault               = column.m_VisibleDefault            ;
            this.m_Enabled                      = column.m_Enabled                   ;
            this.m_Selected                     = column.m_Selected                  ;
            this.m_Confirmed                    = column.m_Confirmed                 ;
            this.m_IsHostColumn                 = column.m_IsHostColumn              ;
            this.m_IsHostColumnEditable         = column.m_IsHostColumnEditable      ;
            this.m_Used                         = column.m_Used                      ;
            this.m_AllowSort                    = column.m_AllowSort                 ;
            this.m_GroupRepeat                  = column.m_GroupRepeat               ;
            this.m_PopulateHidden               = column.m_PopulateHidden            ;
            this.m_MixedDecimalAlignment        = column.m_MixedDecimalAlignment     ;
            this.m_DataForeColor                = column.m_DataForeColor             ;
            this.m_DataBackColor                = column.m_DataBackColor             ;
            this.m_DataAltForeColor             = column.m_DataAltForeColor          ;
            this.m_DataAltBackColor             = column.m_DataAltBackColor          ;
            this.m_EntryForeColor               = column.m_EntryForeColor            ;
            this.m_EntryBackColor               = column.m_EntryBackColor            ;
            this.m_HeaderForeColor              = column.m_HeaderForeColor           ;
            this.m_HeaderBackColor              = column.m_HeaderBackColor           ;
            this.m_HeaderForeDefaultColor       = column.m_HeaderForeDefaultColor    ;
            this.m_HeaderBackDefaultColor       = column.m_HeaderBackDefaultColor    ;
            this.m_Tag                          = column.m_Tag                       ;

            this.m_SortTypeDefault              = column.m_SortTypeDefault;
            this.m_IsSortTypeDefaultModified    = column.m_IsSortTypeDefaultModified;

            this.m_Format                       = column.m_Format;

            OnPropertyChanged(string.Empty);
        }

        #endregion

        #region Private

        /// <summary>
        /// Inverts the pixel formula: subtracts the 6-pixel padding, divides, truncates to four
        /// decimals, then steps up by 0.0001 until converting back reaches at least the original
        /// width. Character width 7, width 100: 94/7 truncates to 13.4285, giving 99.9995, so 99;
        /// it steps to 13.4286, giving 100.
        /// </summary>
        private double CalculateWidthChars(int width) {
            double d = (width - 6.0) / m_Grid.DefaultCharWidth;
            d = ((int)(d * 10000)) / 10000.0;
            while ((int)((d * m_Grid.DefaultCharWidth) + 6) < width) d += 0.0001;
            // Widths under the padding give a negative count, which clamps to 0.
            d = Math.Max(d, 0);
            return d;
        }
        /// <summary>
        /// Forward pixel formula: length 10 with a character width of 7 gives 76 pixels.
        /// </summary>
        internal int CalculateDefaultWidth(int length) {
            return (length * m_Grid.DefaultCharWidth) + 6;
        }

        #endregion

        #region IObjectMetaInfoAccessor 

        /// <summary>
        /// Exposes the base accessor's ObjectName through the meta-info interface.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;
        #endregion

        #region ColumnProperties enum 

        /*! \enum ColumnProperties
         * Values that represent ColumnProperties. Used to define get and set values for columns 
         */
        public enum ColumnProperties {
            /// align
            ColumnPrpAlignment = 1001,
            /// allowsort
            ColumnPrpAllowsort,
            /// choices
            ColumnPrpChoices,
            /// column
            ColumnPrpColumn,
            /// data1bclr
            ColumnPrpDataBclr,
            /// data1fclr
            ColumnPrpDataFclr,
            /// data2bclr
            ColumnPrpDataAltBclr,
            /// data2fclr
            ColumnPrpDataAltFclr,
            /// field
            ColumnPrpDatafield,
            /// enable
            ColumnPrpEnabled,
            /// entrybclr
            ColumnPrpEntrybclr,
            /// entryfclr
            ColumnPrpEntryfclr,
            /// group
            ColumnPrpGrouprepeat,
            /// headbclr
            ColumnPrpHeaderbclr,
            /// headfclr
            ColumnPrpHeaderfclr,
            /// image
            ColumnPrpImageindex,
            /// not defined
            ColumnPrpIndex,
            /// not defined
            ColumnPrpLeft,
            /// list
            ColumnPrpList,
            /// length
            ColumnPrpLength,
            /// name
            ColumnPrpName,
            /// tag
            ColumnPrpTag,
            /// text
            ColumnPrpText,
            /// type
            ColumnPrpType,
            /// usecolors
            ColumnPrpUsecolors,
            /// visible
            ColumnPrpVisible,
            /// width
            ColumnPrpWidth,
            /// widthchars
            ColumnPrpWidthchars,
            /// not defined
            ColumnPrpCells,
            /// text
            ColumnPrpDesignertext,
            /// date
            ColumnPrpDateformat,
            /// reffld
            ColumnPrpReffld,
            /// sorttype
            ColumnPrpSortType,
            /// populatehidden
            ColumnPrpPopulateHidden,
            /// format
            ColumnPrpFormat
        };
        #endregion
    }
}
