/*
 * Models one cell of a data grid whose displayed settings mostly fall back through layers: a value
 * set on the cell, then its row or column, then grid-wide or host defaults. Unset state is kept as
 * null, Unknown or 0 in the backing fields, and each getter walks that chain at read time, so a
 * column or grid change shows in every cell that has not overridden it. Writes go through
 * SetProperty or OnPropertyChanged; Text also marks the cell and its row as changed and can
 * rebuild combined header text. Indexed access to List through GetPropertyValue and
 * SetPropertyValue reads and edits the cached combo-box array, and FindRepeatCell links a cell to
 * an equal cell in the row above for grouped display.
 */
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Runtime;
using ixrinia.Utilities;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.Serialization;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Represents a cell in the <see cref="DataGridField"/> and provides
    /// custom (write/read) properties to modify/get the field settings.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ixrinia.Fields", Name = nameof(DataGridCell))]
    [DebuggerDisplay("Cell(Text: {Text}, Type: {Type})")]
    [ObjectClass(ObjectClass.DataGridCell)]
    [DisplayName("DataGridCell")]
    [DefaultProperty(nameof(DataGridCell.Text))]
    [Browsable(false)]
    public class DataGridCell : ObjectAccessor, IDataGridCell, IObjectMetaInfoAccessor, IComparable<DataGridCell>
    {
        /// <summary>
        /// Raises PropertyChanged for a property whose value changed elsewhere (in the column,
        /// row or host field the cell reads).
        /// </summary>
        internal void TriggerPropertyChanged(params string[] propertyNames)
        {
            // Each name is raised separately in the order given; a call with no names raises
            // nothing.
            foreach (var propertyName in propertyNames)
                OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Numeric property codes tied to properties through PropertyCode attributes and matched in
        /// GetPropertyValue, SetPropertyValue and HasPropertyValue. Only the first member has an
        /// explicit value, so the rest count up by one: CellPrpChoices is 2002, CellPrpList 2010
        /// and CellPrpWidth 2018.
        /// </summary>
        public enum CellProperties
        {
            CellPrpBackClr = 2001,
            CellPrpChoices,
            CellPrpColumn,
            CellPrpEnabled,
            CellPrpForeClr,
            CellPrpHeight,
            CellPrpImageIndex,
            CellPrpLeft,
            CellPrpLength,
            CellPrpList,
            CellPrpReadonly,
            CellPrpRow,
            CellPrpTag,
            CellPrpText,
            CellPrpTop,
            CellPrpType,
            CellPrpVisible,
            CellPrpWidth,
        }
        /// <summary>
        /// Shared grid state, used for grid-wide defaults, the read-only flag, rows, database and
        /// subfile; assigned only in the constructor.
        /// </summary>
        readonly DataGridShared m_Grid;
        /// <summary>
        /// Null means no color was set on this cell; the BackColor and ForeColor getters then
        /// resolve one, and HasPropertyValue reports false.
        /// </summary>
        LookColor m_BackColor;
        LookColor m_ForeColor;
        /// <summary>
        /// Starts at -1; ImageIndex notifies only when a different value is stored.
        /// </summary>
        int m_ImageIndex = -1;
        string m_Text;
        /// <summary>
        /// Filled from the column's List on the first read of ComboBoxValues, then cached.
        /// </summary>
        string[] m_ComboBoxValues;
        /// <summary>
        /// The nullable overrides m_Enabled, m_HostAttributes, m_ReadOnly and m_Visible use null to
        /// mean that the getter falls back to the column, the grid or a fixed default.
        /// </summary>
        bool? m_Enabled = null;
        uint? m_HostAttributes = null;
        /// <summary>
        /// Computed once by the static constructor and assigned to CssClass by SelectColors.
        /// </summary>
        static readonly string s_HostCssColor;
        /// <summary>
        /// Set through IsChanged; setting it to true also marks the owning row.
        /// </summary>
        bool m_Changed;
        bool? m_ReadOnly;
        /// <summary>
        /// Unknown marks "not set" for both alignment fields and lets the getters fall through to
        /// the column.
        /// </summary>
        DataGridAlignment m_Alignment = DataGridAlignment.Unknown;
        DataGridAlignment m_AlignmentDefault = DataGridAlignment.Unknown;
        /// <summary>
        /// The default value 0 is treated as unset by the Type getter.
        /// </summary>
        DataGridCellType m_Type;
        bool? m_Visible = null;
        /// <summary>
        /// Cell in an earlier row whose equal value this cell repeats; it is set internally and
        /// never to this cell itself.
        /// </summary>
        DataGridCell m_RepeatCell;
        /// <summary>
        /// Semicolon-separated checked and unchecked texts read by GetCheckValues; an empty value
        /// defers to the column's Choices.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpChoices)]
        public string Choices { get; set; } = string.Empty;
        [DataMember(IsRequired = true)]
        public virtual int FieldID { get; set; } = -1;

        /// <summary>
        /// Runs once for the type before first use, so all cells share one CSS name built from the
        /// placeholder host color.
        /// </summary>
        static DataGridCell()
        {
            s_HostCssColor = Field.CreateHostAttributeCssName(new HostAttribute(HostColors.PlaceholderText));
        }

        #region Constructors
        /// <summary>
        /// Text starts empty and both colors start unset, so every appearance property is resolved
        /// from row, column or grid until it is overridden. Row and column are stored as given, and
        /// most getters later dereference them.
        /// </summary>
        internal DataGridCell(DataGridShared owner, DataGridRow row, DataGridColumn column)
        {
            m_Grid = owner;
            RowPtr = row;
            ColumnPtr = column;
            m_ForeColor = null;
            m_BackColor = null;
            m_Text = string.Empty;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the alignment of the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [TypeConverter(typeof(EnumConverter<DataGridAlignment>))]
        public DataGridAlignment Alignment
        {
            get
            {
                // Resolution order is the cell value, then the column value if the column marks it
                // as modified, then AlignmentDefault, which prefers a cell default over the column
                // default. For example, with the cell at Unknown, the column not modified and
                // m_AlignmentDefault at Unknown, the result is ColumnPtr.AlignmentDefault.
                if (m_Alignment != DataGridAlignment.Unknown)
                {
                    return m_Alignment;
                }

                if (ColumnPtr.IsAlignmentModified)
                {
                    return ColumnPtr.Alignment;
                }

                return AlignmentDefault;
            }

            set
            {
                m_Alignment = value;
            }
        }

        public DataGridAlignment AlignmentDefault
        {
            get
            {
                if (m_AlignmentDefault != DataGridAlignment.Unknown)
                {
                    return m_AlignmentDefault;
                }

                return ColumnPtr.AlignmentDefault;
            }

            set
            {
                m_AlignmentDefault = value;
            }
        }

        /// <summary>
        /// Gets or sets the background color of the <see cref="DataGridCell"/>.
        /// </summary>
        /// <remarks>
        /// The background color refers to rectangular area that is shown
        /// within the boundaries of the <see cref="DataGridCell"/> object.
        /// </remarks>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpBackClr)]
        [RuntimeOnly]
        public LookColor BackColor
        {
            get
            {
                // An explicit cell color wins; otherwise ResolveBackColor walks through row,
                // column and grid.
                return m_BackColor ?? ResolveBackColor();
            }

            set
            {
                // Continues only on a real change; in a header row the value is also stored as the
                // column's HeadingBackColorDefault.
                if (SetProperty(ref m_BackColor, value))
                {
                    if (ColumnPtr != null && RowPtr != null && RowPtr.Header)
                    {
                        ColumnPtr.HeadingBackColorDefault = value;
                    }
                }
            }
        }

        LookColor ResolveBackColor()
        {
            // A color set on the row beats column and grid settings; only when the row has none
            // does category-based resolution run, with grid defaults as the fallback.
            if (RowPtr.HasPropertyValue(nameof(BackColor)))
            {
                return RowPtr.BackColor;
            }
            else
            {
                return ResolveBackColor(true);
            }
        }

        /// <summary>
        /// Picks the cell's category in a fixed order. Editable comes first, so an editable cell in
        /// a header or alternate row still gets entry colors, then header, alternate row and plain
        /// data. With useGridForDefaultValues false the fallback is null, so the result is null
        /// unless column colors or host colors supply one.
        /// </summary>
        public LookColor ResolveBackColor(bool useGridForDefaultValues)
        {
            if (IsEditableType(this))
            {
                return ResolveEntryBackColor(useGridForDefaultValues ? m_Grid.DataGridField.EntryBackColor : null);
            }
            else if (IsInHeader)
            {
                return ResolveHeadingBackColor(useGridForDefaultValues ? m_Grid.DataGridField.HeadingBackColor : null);
            }
            else if (IsInAlternateRow)
            {
                return ResolveDataAltBackColor(useGridForDefaultValues ? m_Grid.DataGridField.DataAltBackColor : null);
            }
            else
            {
                return ResolveDataBackColor(useGridForDefaultValues ? m_Grid.DataGridField.DataBackColor : null);
            }
        }

        /// <summary>
        /// Gets the index of the column of the <see cref="DataGridCell"/> within its row.
        /// </summary>
        public int CellIndex
        {
            get
            {
                // Computed on every read by searching the row for this cell's column.
                return RowPtr.IndexOf(ColumnPtr);
            }
        }

        /// <summary>
        /// Gets the host column of the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpColumn)]
        [ReadOnly(true)]
        public int Column
        {
            get
            {
                return HostColumn;
            }
        }

        /// <summary>
        /// Returns the host subfile index of the cell.
        /// </summary>
        [DataMember(IsRequired = true)]
        public virtual int HostColumn
        {
            get
            {
                // A base cell has no host position; -1 here also makes CompareTo order by
                // ColumnPtr.Index.
                return -1;
            }
        }

        public string[] ComboBoxValues 
        {
            get 
            {
                // The first read builds the array by splitting the column's List on ';', so
                // "A;B;C" gives three entries; a cell with no column gets an empty array. Later
                // reads return the cached array, so a later change to the column's List does not
                // reach this cell unless the cell's own List is set.
                if (m_ComboBoxValues == null)
                {
                    if (ColumnPtr != null)
                    {
                        ComboBoxValues = ColumnPtr.List.Split(';');
                    }
                    else
                    {
                        m_ComboBoxValues = new string[0];
                    }
                }

                return m_ComboBoxValues;
            }

            // Private, so only this class can replace the array, through List, SetPropertyValue
            // and the lazy getter.
            private set
            {
                m_ComboBoxValues = value;
            }
        }

        /// <summary>
        /// Gets the column object associated with the <see cref="DataGridCell"/>.
        /// </summary>
        IDataGridColumn IDataGridCell.ColumnPtr
        {
            get
            {
                return ColumnPtr;
            }
        }

        /// <summary>
        /// Set in the constructor. Most resolution getters dereference it without a null check,
        /// while Enabled, Visible, ComboBoxValues and the color setters do check it.
        /// </summary>
        public DataGridColumn ColumnPtr { get; set; }

        public int DecimalPlaces { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="DataGridCell"/> can
        /// be selected and can respond to user interaction.
        /// </summary>
        /// <remarks>
        /// If false, the <see cref="DataGridCell"/> is drawn with its disabled colors.
        /// </remarks>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpEnabled)]
        public bool Enabled
        {
            get
            {
                // An explicit value wins; otherwise the column decides, and a cell without a
                // column is enabled.
                if (m_Enabled != null)
                {
                    return m_Enabled.Value;
                }
                else
                {
                    return (this.ColumnPtr == null) || this.ColumnPtr.Enabled;
                }
            }

            set
            {
                SetProperty(ref m_Enabled, value);
            }
        }

        public FieldFormatWord FieldFormatWord { get; set; }

        /// <summary>
        /// Gets or sets the foreground color of the <see cref="DataGridCell"/>.
        /// </summary>
        /// <remarks>
        /// The foreground color refers to the color used to draw the text 
        /// displayed within the boundaries of the <see cref="DataGridCell"/> object.
        /// </remarks>
        [PropertyCode(CellProperties.CellPrpForeClr)]
        [RuntimeOnly]
        public LookColor ForeColor
        {
            get
            {
                // A disabled cell always draws with the fixed palette color at index 17, whatever
                // color is set on the cell, row or column.
                if (!Enabled)
                {
                    return LookColor.FromIndex(17);
                }
                else
                {
                    return m_ForeColor ?? ResolveForeColor();
                }
            }

            set
            {
                // Same pattern as BackColor: a changed value in a header row is also stored as the
                // column's HeadingForeColorDefault.
                if (SetProperty(ref m_ForeColor, value))
                {
                    if (ColumnPtr != null && RowPtr != null && RowPtr.Header)
                    {
                        ColumnPtr.HeadingForeColorDefault = value;
                    }
                }
            }
        }

        LookColor ResolveForeColor()
        {
            // The row-level fore color comes first, then the category chain with grid defaults.
            if (RowPtr.HasPropertyValue(nameof(ForeColor)))
            {
                return RowPtr.ForeColor;
            }
            else
            {
                return ResolveForeColor(true);
            }
        }

        public LookColor ResolveForeColor(bool useGridForDefaultValues)
        {
            // Same category order as ResolveBackColor(bool), using the matching fore color
            // sources.
            if (IsEditableType(this))
            {
                return ResolveEntryForeColor(useGridForDefaultValues ? m_Grid.DataGridField.EntryForeColor : null);
            }
            else if (IsInHeader)
            {
                return ResolveHeadingForeColor(useGridForDefaultValues ? m_Grid.DataGridField.HeadingForeColor : null);
            }
            else if (IsInAlternateRow)
            {
                return ResolveDataAltForeColor(useGridForDefaultValues ? m_Grid.DataGridField.DataAltForeColor : null);
            }
            else
            {
                return ResolveDataForeColor(useGridForDefaultValues ? m_Grid.DataGridField.DataForeColor : null);
            }
        }

        /// <summary>
        /// Gets an object specifying the data type and format of the
        /// <see cref="DataGridCell"/>.
        /// </summary>
        public virtual Format Format
        {
            get
            {
                // Read from the column each time; the cell holds no format of its own.
                return ColumnPtr.Format;
            }
        }

        /// <summary>
        /// Gets the height of the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpHeight)]
        [ReadOnly(true)]
        public int Height
        {
            get
            {
                // Height, Left, Top and Width are all derived from Rectangle, so they change only
                // when Rectangle is reassigned.
                return Rectangle.Height;
            }
        }

        /// <summary>
        /// Gets the host field attributes of the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        public uint HostAttributes
        {
            get
            {
                return HostAttrs;
            }
        }

        public uint HostAttrs
        {
            get
            {
                // With no host attributes assigned, the getter returns 6291456, which equals
                // 2097152 + 4194304. These are the two bits that Visible and
                // SelectDisplayAttribute test, so both tests see their bit set.
                if (m_HostAttributes != null)
                {
                    return m_HostAttributes.Value;
                }
                else
                {
                    return 6291456u;
                }
            }

            set
            {
                m_HostAttributes = value;
            }
        }

        /// <summary>
        /// Gets or sets the index number to the image displayed in the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpImageIndex)]
        public int ImageIndex
        {
            get
            {
                return m_ImageIndex;
            }

            set 
            {
                // Skips the notification when the value is unchanged.
                if (value != m_ImageIndex)
                {
                    m_ImageIndex = value;
                    OnPropertyChanged(nameof(ImageIndex));
                }
            }
        }

        /// <summary>
        /// Per-cell host defaults that the Resolve* helpers consult when the grid uses host colors;
        /// when one is null, the grid's default for that category is used instead.
        /// </summary>
        internal LookColor PSBackColorDefault { get; set; }

        internal LookColor PSForeColorDefault { get; set; }

        /// <summary>
        /// Returns true of the value of the cell is automatically
        /// entered when typing into the previous column.
        /// </summary>
        public bool IsAutoEnter
        {
            get
            {
                return this.FieldFormatWord.IsAutoEnter;
            }
        }

        public bool IsChanged
        {
            get
            {
                return m_Changed;
            }

            set
            {
                // Setting true carries over to the row's Changed flag; setting false clears only
                // this cell and leaves the row as it was.
                m_Changed = value;
                if (value)
                {
                    RowPtr.Changed = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a check box is checked or not.
        /// </summary>
        /// <remarks>
        /// Getting this value returns null if the text of the cell matches
        /// neither the checked nor the unchecked choice of a tri-state check box.
        /// </remarks>
        public bool? IsChecked
        {
            get
            {
                // Index 0 means unchecked, 1 checked and 2 indeterminate. With the default choices
                // "1;0;2", the text "1" gives true and "0" gives false. Any other text gives null
                // on a tri-state grid and false otherwise.
                int index = GetCheckValues(out string check0, out string check1, out string check2);
                if (index == 2)
                {
                    return null;
                }
                else
                {
                    return index == 1;
                }
            }
            set
            {
                // The write goes through Text, so it notifies, marks the cell changed and may
                // recombine headers. A null write stores check2, which GetCheckValues fills with
                // the current text only when that text matched neither choice on a tri-state grid;
                // otherwise check2 is empty.
                GetCheckValues(out string check0, out string check1, out string check2);

                if (value != null)
                {
                    Text = value.Value ? check1 : check0;
                }
                else
                {
                    Text = check2;
                }
            }
        }
        
        public bool IsInAlternateRow
        {
            get
            {
                // When this cell repeats a cell from an earlier line, the alternation of that
                // cell's row is used, so a repeated group keeps one shading instead of
                // alternating.
                var repeat = RepeatCell;
                if (repeat != null && repeat.RowPtr.Line < RowPtr.Line)
                {
                    return repeat.RowPtr.IsAlternate;
                }

                return RowPtr.IsAlternate;
            }
        }

        [DataMember(IsRequired = true)]
        public virtual bool IsInHeader
        {
            get
            {
                return RowPtr.Header;
            }
        }

        /// <summary>
        /// Returns true if the text in the <see cref="DataGridCell"/> is rendered
        /// right to left.
        /// </summary>
        public virtual bool IsRightToLeft
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the object's left coordinate.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpLeft)]
        [ReadOnly(true)]
        public int Left
        {
            get
            {
                return Rectangle.Left;
            }
        }

        /// <summary>
        /// Gets or sets the length of the text in the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpLength)]
        public int Length { get; set; }

        /// <summary>
        /// Returns the host subfile length of the cell.
        /// </summary>
        public virtual int HostLength
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Gets or sets the semicolon separated list of values of the <see cref="DataGridCell"/>.
        /// </summary>
        /// <remarks>
        /// A value starting with '+' appends its items to the current list.
        /// </remarks>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpList)]
        public string List 
        { 
            get
            {
                // Joined back from the cached array, so ["A","B"] gives "A;B".
                var values = ComboBoxValues;
                return string.Join(";", values);
            }

            set 
            {
                if (!string.IsNullOrEmpty(value))
                {
                    var list = value;
                    // A leading '+' appends, so a current "A;B" with the value "+C;D" becomes
                    // "A;B;C;D", four entries. Without the '+' the list is replaced; a null or
                    // empty value clears it to an empty array.
                    if (value[0] == '+')
                    {
                        list = List + ";" + list.Substring(1);
                    }

                    ComboBoxValues = list.Split(';');
                }
                else
                {
                    ComboBoxValues = new string[0];
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="DataGridCell"/> can be modified by the user.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpReadonly)]
        public virtual bool ReadOnly
        {
            get
            {
                // A non-editable type is read-only whatever was set; for an editable type an
                // explicit value wins, then ReadOnlyDefault.
                if (!IsEditableType(this))
                {
                    return true;
                }

                if (m_ReadOnly == null)
                {
                    return ReadOnlyDefault;
                }

                return m_ReadOnly.Value;
            }

            set
            {
                SetProperty(ref m_ReadOnly, value);
            }
        }
        public bool ReadOnlyDefault
        {
            get
            {
                // A read-only grid makes every cell read-only by default, but an explicit ReadOnly
                // false on an editable cell still overrides this through the ReadOnly getter.
                if (m_Grid.IsReadOnly)
                {
                    return true;
                }

                if (!IsEditableType(this))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the absolute screen rectangle of the <see cref="DataGridCell"/>.
        /// </summary>
        public Rectangle Rectangle { get; set; }

        public DataGridCell RepeatCell
        {
            get
            {
                return m_RepeatCell;
            }

            internal set
            {
                // Self-assignment is ignored. A self-link would make the walk in FindRepeatCell
                // step to the same cell forever, because a row is never after itself.
                if (this != value)
                {
                    m_RepeatCell = value;
                }
            }
        }

        /// <summary>
        /// Gets the host row of the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpRow)]
        [ReadOnly(true)]
        public int Row
        {
            get
            {
                return HostRow;
            }
        }

        /// <summary>
        /// Returns the host subfile row of the cell.
        /// </summary>
        public virtual int HostRow
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Gets the row object associated with the <see cref="DataGridCell"/>.
        /// </summary>
        IDataGridRow IDataGridCell.RowPtr
        {
            get
            {
                return RowPtr;
            }
        }

        public DataGridRow RowPtr { get; set; }

        [DataMember(IsRequired = true)]
        [ReadOnly(true)]
        public int RowIndex
        {
            get
            {
                // -1 when the cell has no row.
                return RowPtr?.Index ?? -1;
            }
        }

        /// <summary>
        /// Returns whether the cell wraps into the next line or is on the
        /// same line as the previous cell staring at column 0.
        /// </summary>
        public bool SpanLine { get; set; }

        /// <summary>
        /// User-defined value that contains data about the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpTag)]
        public int Tag { get; set; }

        /// <summary>
        /// Gets or sets the text of the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpText)]
        public virtual string Text 
        {
            get
            {
                return m_Text;
            }

            set
            {
                // Only an actual change marks the cell and its row as changed. A header-text
                // change on a grid that shows columns rebuilds the column's combined header cells.
                if (SetProperty(ref m_Text, value))
                {
                    IsChanged = true;
                    if (RowPtr.Header && m_Grid.DataGridField.ShowColumns)
                    {
                        ColumnPtr.CombineHeaderCells();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the text without SetProperty, so there is no change notification, no IsChanged
        /// and no header recombining; Initialise loads text through it.
        /// </summary>
        protected string TextInternal
        {
            get
            {
                return m_Text;
            }

            set
            {
                if (value != m_Text)
                {
                    m_Text = value;
                }
            }
        }

        /// <summary>
        /// Gets the CSS class of the <see cref="DataGridCell"/>.
        /// </summary>
        public string CssClass { get; protected set; }

        public bool TriStateCheckBox
        {
            get
            {
                // Grid-wide setting; GetCheckValues uses it to decide whether unmatched text
                // counts as indeterminate.
                return m_Grid.TriStateCheckBoxes;
            }
        }

        /// <summary>
        /// Gets the object's top coordinate.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpTop)]
        [ReadOnly(true)]
        public int Top
        {
            get
            {
                return Rectangle.Top;
            }
        }

        /// <summary>
        /// Gets the type of the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpType)]
        [TypeConverter(typeof(EnumConverter<DataGridCellType>))]
        public virtual DataGridCellType Type
        {
            get
            {
                // Resolution order is the cell type, then the column type, then TypeDefault, with
                // 0 meaning unset at both levels.
                if (m_Type != 0)
                {
                    return m_Type;
                }

                if (ColumnPtr.Type != 0)
                {
                    return ColumnPtr.Type;
                }

                return TypeDefault;
            }

            internal set
            {
                m_Type = value;
            }
        }

        protected virtual DataGridCellType TypeDefault
        {
            get
            {
                // Only a connected database with a column that cannot delete gives
                // DataEntrySelectableText; every other case gives Text.
                if (m_Grid.Database.IsConnected)
                {
                    if (ColumnPtr.CanDelete)
                    {
                        return DataGridCellType.Text;
                    }
                    else
                    {
                        return DataGridCellType.DataEntrySelectableText;
                    }
                }
                else
                {
                    return DataGridCellType.Text;
                }
            }
        }

        /// <summary>
        /// Returns or sets a value indicating whether text entered into the
        /// <see cref="DataGridCell"/> is automatically converted to all uppercase characters.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool UpperCase { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpVisible)]
        public bool Visible 
        { 
            get
            {
                // An explicit value comes first. In a host subfile, visibility comes from bit
                // 2097152 of HostAttrs, which the default attribute value has set; otherwise it
                // comes from the column, and a cell without a column is visible.
                if (m_Visible != null)
                {
                    return m_Visible.Value;
                }
                else
                {
                    if (m_Grid.Subfile.IsHostSubfile)
                    {
                        return (HostAttrs & 2097152u) == 2097152u;
                    }
                    else
                    {
                        return (this.ColumnPtr == null) || this.ColumnPtr.Visible;
                    }
                }
            }

            set
            {
                SetProperty(ref m_Visible, value);
            }
        }

        /// <summary>
        /// Gets the width of the <see cref="DataGridCell"/>.
        /// </summary>
        [DataMember(IsRequired = true)]
        [PropertyCode(CellProperties.CellPrpWidth)]
        [ReadOnly(true)]
        public int Width
        {
            get
            {
                return Rectangle.Width;
            }
        }
        #endregion
        #region Methods
        public virtual ObjectMetaInfo ObjectMetaInfo
        {
            get
            {
                // Looks up the meta info registered for DataGridCell and falls back to a new
                // instance when none is registered; subclasses get the same lookup unless they
                // override it.
                return ObjectMetaInfoRegistry.Get(typeof(DataGridCell)) ?? new ObjectMetaInfo(typeof(DataGridCell));
            }
        }

        public override object GetPropertyValue(string propertyName, int[] index)
        {
            // An unknown property name yields null rather than an exception.
            if (!TryGetPropertyMetaInfo(propertyName, out var propertyMetaInfo))
            {
                return null;
            }

            // List is indexed: exactly one index selects one combo-box entry, so index [1] of
            // "A;B;C" returns "B". A missing, multi-element or out-of-range index returns null,
            // and other properties go to the base accessor.
            if (propertyMetaInfo.PropertyCode == (ushort)CellProperties.CellPrpList)
            {
                if (index == null || index.Length != 1)
                {
                    return null;
                }

                int i = index[0];
                if (i < 0 || i >= ComboBoxValues.Length)
                {
                    return null;
                }
                else
                {
                    return ComboBoxValues[i];
                }
            }

            return base.GetPropertyValue(propertyName, index);
        }

        public override void SetPropertyValue(string propertyName, int[] index, object value)
        {
            // Unknown names are ignored.
            if (!TryGetPropertyMetaInfo(propertyName, out var propertyMetaInfo))
            {
                return;
            }

            if (propertyMetaInfo.PropertyCode == (ushort)CellProperties.CellPrpList)
            {
                if (index == null || index.Length != 1)
                {
                    return;
                }

                int i = index[0];

                // Index -1 appends: a two-entry list is copied into a new three-entry array with
                // the value as the last entry. A valid index overwrites that entry in the cached
                // array, and any other index is ignored.
                if (i == -1)
                {
                    var values = new string[ComboBoxValues.Length + 1];
                    ComboBoxValues.CopyTo(values, 0);
                    values[ComboBoxValues.Length] = value.ToString();
                    ComboBoxValues = values;
                }
                else
                {
                    if (i < 0 || i >= ComboBoxValues.Length)
                    {
                        return;
                    }
                    ComboBoxValues[i] = value.ToString();
                }
            }
            else
            {
                base.SetPropertyValue(propertyName, index, value);
            }
        }

        /// <summary>
        /// Returns the cell in the previous row that this one repeats, or null. It requires a
        /// column that groups repeated values, a non-header row, a Text or DataEntryNumeric type,
        /// non-empty text for Text cells, a row index of at least 1 and a previous row that is not
        /// a header.
        /// </summary>
        public DataGridCell FindRepeatCell()
        {
            if (!ColumnPtr.GroupRepeated)
            {
                return null;
            }

            if (RowPtr.Header)
            {
                return null;
            }

            if (Type != DataGridCellType.Text && Type != DataGridCellType.DataEntryNumeric)
            {
                return null;
            }

            if (Type == DataGridCellType.Text && string.IsNullOrEmpty(m_Text))
            {
                return null;
            }

            int rowIndex = RowPtr.Index;
            if (rowIndex < 1)
            {
                return null;
            }

            // The previous row is fetched from the grid's row list by Index, one less than this
            // row's.
            var prevRow = m_Grid.Rows.Get(rowIndex - 1);
            if (prevRow == null)
            {
                return null;
            }

            if (prevRow.Header)
            {
                return null;
            }

            for (int i = 0; i < prevRow.Count; i++)
            {
                DataGridCell curCell = prevRow[i];

                // Only the first cell with the same HostColumn is considered. Any mismatch in
                // type, text or visibility ends the search with null rather than trying later
                // cells.
                if (HostColumn == curCell.HostColumn)
                {
                    if (Type != curCell.Type)
                    {
                        return null;
                    }

                    if (m_Text != curCell.m_Text)
                    {
                        return null;
                    }

                    if (!curCell.Visible)
                    {
                        return null;
                    }

                    // Walks back to the head of a repeat chain. For example, if rows 3, 4 and 5
                    // hold equal text and the cell in row 4 already links to row 3, row 5 finds
                    // row 4 and follows the link on to row 3. The walk stops if a link points to a
                    // later row.
                    while (curCell.RepeatCell != null)
                    {
                        if (curCell.RepeatCell.RowPtr.Row > curCell.RowPtr.Row)
                        {
                            break;
                        }

                        curCell = curCell.RepeatCell;
                    }

                    return curCell;
                }
            }

            return null;
        }

        int GetCheckValues(out string check0, out string check1, out string check2)
        {
            check0 = string.Empty;
            check1 = string.Empty;
            check2 = string.Empty;

            // Tries the cell's Choices, then the column's, then "1;0;2". Only two entries are
            // read: the text before the first ';' is the checked value and the text between the
            // first and second ';' is the unchecked value, so "Y;N;?" gives check1 "Y" and check0
            // "N". A string with no ';' sets only check1 and leaves check0 empty.
            string checkChoices = Choices;

            if (string.IsNullOrEmpty(checkChoices))
            {
                checkChoices = ColumnPtr.Choices;
            }
            if (string.IsNullOrEmpty(checkChoices))
            {
                checkChoices = "1;0;2";
            }

            int index = checkChoices.IndexOf(';');
            if (index == -1)
            {
                check1 = checkChoices;
            }
            else
            {
                check1 = checkChoices.Substring(0, index);
                check0 = checkChoices.Substring(index + 1, checkChoices.Length - (index + 1));
                index = check0.IndexOf(';');
                if (index != -1)
                {
                    check0 = check0.Remove(index, check0.Length - index);
                }
            }

            // check0 is tested first, so if both texts are equal the result is 0. Text matching
            // neither counts as unchecked on a two-state grid; on a tri-state grid it is returned
            // as check2 with index 2.
            if (m_Text == check0)
            {
                return 0;
            }
            else if (m_Text == check1)
            {
                return 1;
            }
            else
            {
                if (!TriStateCheckBox)
                {
                    return 0;
                }

                check2 = m_Text;
                return 2;
            }
        }

        /// <summary>
        /// Returns a string that represents the <see cref="DataGridCell"/> object.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + ": " + Text;
        }

        /// <summary>
        /// Initialises the cell with the specified length and text.
        /// </summary>
        /// <remarks>
        /// In a header row the text is appended to the existing text and the
        /// header cells of the column are combined.
        /// </remarks>
        /// <param name="length">The minimum length of the cell.</param>
        /// <param name="textTrimmed">The trimmed text of the cell.</param>
        internal virtual void Initialise(int length, string textTrimmed)
        {
            // Length only grows: an existing 10 with a length of 6 keeps 10.
            Length = Math.Max(length, Length);

            if (RowPtr.Header)
            {
                // Header rows build up text over several calls, joined by a space, so "Order"
                // followed by "Date" gives "Order Date"; data rows replace the text instead.
                TextInternal = !string.IsNullOrEmpty(Text) ? string.Join(" ", Text, textTrimmed) : textTrimmed;
                ColumnPtr.CombineHeaderCells();
            }
            else
            {
                TextInternal = textTrimmed;
            }
        }

        internal virtual void SelectColors()
        {
            // Assigns the CSS class shared by all cells of this type; the method is virtual, so
            // derived cells can choose differently.
            CssClass = s_HostCssColor;
        }

        protected DisplayAttribute SelectDisplayAttribute()
        {
            DisplayAttribute displayAttribute = null;
            var displayScheme = m_Grid.DataGridField.Screen.DisplayAttributes;

            // Same category order as the color resolvers, but an editable cell gets GRIDENABLED
            // only while bit 4194304 of HostAttrs is clear. With the default attribute value that
            // bit is set, so the cell falls through to heading, alternate or subfile.
            if ((HostAttrs & 4194304u) == 0 && IsEditableType(this))
            {
                displayAttribute = displayScheme[DisplayCategory.GRIDENABLED];
            }
            else if (IsInHeader)
            {
                displayAttribute = displayScheme[DisplayCategory.GRIDHEADING];
            }
            else if (IsInAlternateRow)
            {
                displayAttribute = displayScheme[DisplayCategory.GRIDIMPROPER];
            }
            else
            {
                displayAttribute = displayScheme[DisplayCategory.SUBFILE];
            }

            return displayAttribute;
        }

        /// <summary>
        /// Occurs when the value of the <see cref="DataGridCell"/> has changed.
        /// </summary>
        public void OnChange()
        {
            // Raises the owning grid field's OnChange handler with this cell as the argument.
            var field = m_Grid.DataGridField;
            field.TriggerEvent(nameof(OnChange), field.OnChange, this);
        }

        #region ResolveColor
        /// <summary>
        /// Every resolver here uses the same order. Column colors apply when the column has
        /// UseColors; otherwise, when the grid field uses host colors, the cell's PS default
        /// applies, then the grid's default for that category. Otherwise the caller's fallback
        /// applies, which can be null.
        /// </summary>
        LookColor ResolveDataBackColor(LookColor colorDefault)
        {
            if (ColumnPtr.UseColors)
            {
                return ColumnPtr.DataBackColor;
            }
            else if (m_Grid.DataGridField.UseHostColors)
            {
                return PSBackColorDefault ?? m_Grid.DataGridField.DataBackColorDefault;
            }
            else
            {
                return colorDefault;
            }
        }

        LookColor ResolveDataAltBackColor(LookColor colorDefault)
        {
            if (ColumnPtr.UseColors)
            {
                return ColumnPtr.DataAltBackColor;
            }
            else if (m_Grid.DataGridField.UseHostColors)
            {
                return PSBackColorDefault ?? m_Grid.DataGridField.DataAltBackColorDefault;
            }
            else
            {
                return colorDefault;
            }
        }

        LookColor ResolveDataForeColor(LookColor colorDefault)
        {
            if (ColumnPtr.UseColors)
            {
                return ColumnPtr.DataForeColor;
            }
            else if (m_Grid.DataGridField.UseHostColors)
            {
                return PSForeColorDefault ?? m_Grid.DataGridField.DataForeColorDefault;
            }
            else
            {
                return colorDefault;
            }
        }

        LookColor ResolveDataAltForeColor(LookColor colorDefault)
        {
            if (ColumnPtr.UseColors)
            {
                return ColumnPtr.DataAltForeColor;
            }
            else if (m_Grid.DataGridField.UseHostColors)
            {
                return PSForeColorDefault ?? m_Grid.DataGridField.DataAltForeColorDefault;
            }
            else
            {
                return colorDefault;
            }
        }
        
        LookColor ResolveEntryBackColor(LookColor colorDefault)
        {
            if (ColumnPtr.UseColors)
            {
                return ColumnPtr.EntryBackColor;
            }
            else if (m_Grid.DataGridField.UseHostColors)
            {
                return PSBackColorDefault ?? m_Grid.DataGridField.EntryBackColorDefault;
            }
            else
            {
                return colorDefault;
            }
        }

        LookColor ResolveEntryForeColor(LookColor colorDefault)
        {
            if (ColumnPtr.UseColors)
            {
                return ColumnPtr.EntryForeColor;
            }
            else if (m_Grid.DataGridField.UseHostColors)
            {
                return PSForeColorDefault ?? m_Grid.DataGridField.EntryForeColorDefault;
            }
            else
            {
                return colorDefault;
            }
        }

        LookColor ResolveHeadingBackColor(LookColor colorDefault)
        {
            if (ColumnPtr.UseColors)
            {
                return ColumnPtr.HeadingBackColor;
            }
            else if (m_Grid.DataGridField.UseHostColors)
            {
                return PSBackColorDefault ?? m_Grid.DataGridField.HeadingBackColorDefault;
            }
            else
            {
                return colorDefault;
            }
        }

        LookColor ResolveHeadingForeColor(LookColor colorDefault)
        {
            if (ColumnPtr.UseColors)
            {
                return ColumnPtr.HeadingForeColor;
            }
            else if (m_Grid.DataGridField.UseHostColors)
            {
                return PSForeColorDefault ?? m_Grid.DataGridField.HeadingForeColorDefault;
            }
            else
            {
                return colorDefault;
            }
        }
        #endregion ResolveColor

        /// <summary>
        /// Returns a value indicating whether the specified property has been set by the user.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public override bool HasPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Colors are checked on the backing fields because their getters always resolve
                // some value; this tells a cell-level override apart from an inherited one.
                case nameof(BackColor):
                    return m_BackColor != null;
                case nameof(ForeColor):
                    return m_ForeColor != null;
                default:
                    return base.HasPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Returns a value indicating whether the specified property has been set by the user.
        /// </summary>
        /// <param name="propertyCode">The code of the property.</param>
        public override bool HasPropertyValue(ushort propertyCode)
        {
            // Maps the two color codes to the name overload so that both paths agree; other codes
            // go to the base.
            switch ((CellProperties)propertyCode)
            {
                case CellProperties.CellPrpBackClr:
                    return HasPropertyValue(nameof(BackColor));
                case CellProperties.CellPrpForeClr:
                    return HasPropertyValue(nameof(ForeColor));
                default:
                    return base.HasPropertyValue(propertyCode);
            }
        }

        public static bool IsEditableType(IDataGridCell cell)
        {
            if (cell == null)
            {
                return false;
            }

            var type = cell.Type;
            // Text, DataEntryNumeric, DataEntryHiddenLineObject and DataEntryStatusLine are not
            // editable, every other type is, and a null cell is not. Reading Type may fall back to
            // the column and then to TypeDefault.
            switch (type)
            {
                case DataGridCellType.Text:
                case DataGridCellType.DataEntryNumeric:
                case DataGridCellType.DataEntryHiddenLineObject:
                    return false;
            }

            return type != DataGridCellType.DataEntryStatusLine;
        }
        #endregion Methods

        #region ObjectAccessor
        string IObjectMetaInfoAccessor.ObjectName
        {
            get => base.ObjectName;
        }
        #endregion

        #region IComparable
        public int CompareTo(DataGridCell other)
        {
            // When the grid does not show columns and this cell has a host column, cells sort by
            // HostColumn; otherwise they sort by their column's Index. Only this cell's HostColumn
            // is tested, and the other cell's is compared as it is.
            if (m_Grid?.DataGridField?.ShowColumns == false && HostColumn >= 0)
            {
                return Comparer<int>.Default.Compare(HostColumn, other.HostColumn);
            }
            else
            {
                return Comparer<int>.Default.Compare(ColumnPtr.Index, other.ColumnPtr.Index);
            }
        }
        #endregion IComparable
    }
}
