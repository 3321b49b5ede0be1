using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;

using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Controls;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.License;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;

using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.Observables;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
#pragma warning disable CS3003 // Type is not CLS-compliant
	[ObjectClass(ObjectClass.AddOn)]
	[ControlType(ControlType.Grid, true)]
	[ControlDesigner("DataGridControlDesigner")]
	[DDS("SFL")]
	public sealed class DataGridField : Field, IDataGridField, IDataGrid, IObjectMetaInfoAccessor, IVariableFacet, IDataSource, IObservable<IDataTable>
#pragma warning restore CS3003 // Type is not CLS-compliant
	{
		#region Fields is where we declare member variables which are completely internal...
		public const int DEFAULT_BACKCOLOR_REPEAT = 1;
		private IDataGridCell m_ActiveCell;             // Active cell in grid (normal member variable)
		private IDataGridCell m_FirstVisibleCell;  // First cell which is visible in grid (normal member variable)
		private IDataGridCell m_DroppedFilesCell;  // Cell where last file drop took place (normal member variable)
		private Collection m_DroppedFiles;              // List of files which were dropped (normal member variable)
		private string m_ErrorMessage;                  // Error description (normal member variable)
		private int m_LoadedPercent;
		private bool? m_IsScrollable;
		private static readonly ObjectMetaInfo s_StaticDataGridMetaInfo;
		private ObjectMetaInfo m_DataGridMetaInfo;

		readonly ObservableItem<IDataTable> m_ObservableItem = new ObservableItem<IDataTable>(null);
		#endregion

		#region Properties is where we provide fields accessor methods...

		internal DataGridShared Shared { get; }
		internal Func<DBServerType, DbNavigator> CreateDbNavigator { get; }
		private ILoggerFactory LoggerFactory { get; }
		public DataGridOptions GridOptions { get; }

		public OpenAccessDataSource OpenAccessDataSource { get; private set; }

		public IDataGridSource DataGridSource => OpenAccessDataSource;

		internal bool IsAsync => Screen.RecognitionConfiguration.ClientType == ClientType.Desktop || Screen.RecognitionConfiguration.ClientType == ClientType.Web;

		static DataGridField()
		{
			s_StaticDataGridMetaInfo = ObjectMetaInfoRegistry.Get(typeof(DataGridField)) ?? new ObjectMetaInfo(typeof(DataGridField));
		}

		public DataGridField(Screen screen, Func<DBServerType, DbNavigator> createDbNavigator, ILoggerFactory loggerFactory)
			: this(screen, new HostField(screen.HostScreen) { Type = FieldType.SFL }, createDbNavigator, loggerFactory)
		{
		}

		public DataGridField(Screen screen, HostField hostField, Func<DBServerType, DbNavigator> createDbNavigator, ILoggerFactory loggerFactory)
			: base(screen, hostField)
		{
			HostField.Class = FieldClass.DataGrid;
			CreateDbNavigator = createDbNavigator;
			LoggerFactory = loggerFactory;

			GridOptions = new DataGridOptions();

			Shared = new DataGridShared(this);
		}

		protected override void Dispose(bool dispose)
		{
			if (dispose)
			{
				DestroyOpenAccessDataSource();
				// The data source is destroyed before the database and the observable, so no load
				// events arrive while those are disposed.
				Shared.Database.Dispose();
				m_ObservableItem.Dispose();
			}
			base.Dispose(dispose);
		}

		/// <summary>
		/// Gets or sets the active cell in the grid. WARNING: The row and col index values 
		/// of the current grid are kept up-to-date using this and a level up property named 
		/// CurGrid.ActiveCell. You should try and avoid using CurGrid.RowIndex and CurGrid.ColIndex.
		/// Use either the ActiveRow property or the ActiveCell property instead.
		/// </summary>
		public IDataGridCell ActiveCell
		{
			// If the cached cell still matches RowIndex and ColIndex it is returned without a
			// lookup.
			get
			{
				// If the active cell exists and has the same coordinates then just return it as-is.
				if (m_ActiveCell != null && m_ActiveCell.ColumnPtr.Index == ColIndex && m_ActiveCell.RowIndex == RowIndex)
				{
					return m_ActiveCell;
				}

				// Protected fields never get the focus, so we only want to find the cell and update it if:
				//   There is no focus field (e.g. because it's an MDI application).
				// or:
				//   The screen's current focus field is *this* field - in other words, this screen contains 
				//   the currently focused field.
				// or:
				//   The screen's current focus field is the link field for *this* field - in other words, this 
				//   screen contains the currently focused field.
				if (this.Screen.FocusField == null || this.Screen.FocusField == this || ReferenceEquals(this.Screen.FocusField?.Link, this))
				{
					m_ActiveCell = Shared.GetCellByRowColumn(RowIndex, ColIndex);
				}

				// Return the entry field.
				return m_ActiveCell;
			}

			set
			{
				if (value != m_ActiveCell)
				{
					m_ActiveCell = value;
					// The indexes are synced only for a cell that has a column. A null value
					// clears the cache but leaves the indexes as they were.
					if (m_ActiveCell?.ColumnPtr != null)
					{
						ColIndex = m_ActiveCell.ColumnPtr.Index;
						RowIndex = m_ActiveCell.RowIndex;
					}
					OnPropertyChanged("ActiveCell");
				}
			}
		}

		public int ActivePage => DataGridSource?.ActivePage ?? 0;

		/// <summary>
		/// Returns the delimited options.
		/// </summary>
		private string ActiveOptions
		{
			get
			{
				// The live options win over the default, and whitespace-only text counts as empty.
				string strDelimitedOptions = GridOptions.ToString();
				if (!string.IsNullOrWhiteSpace(strDelimitedOptions))
				{
					return strDelimitedOptions;
				}
				return OptionsDefault;
			}
		}

		public bool AddNewDatabaseFields => Screen.Repository.Subfiles.AddNewDatabaseFields;

		/// <summary>
		/// Gets or sets a value which allows drag/drop support.
		/// </summary>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which allows drag/drop support.")]
		[DefaultValue(false)]
		[PropertyCode((int)FieldPropertyCodes.AllowDrop)]
		[Advanced]
		public bool AllowDrop
		{
			get
			{
				return (bool)this["AllowDrop"];
			}
			set
			{
				this["AllowDrop"] = value;
			}
		}

		public bool AllowSort
		{
			get
			{
				if (IsAdded)
				{
					return true;
				}
				return Screen.Repository.Subfiles.AllowSortDefault;
			}
		}

		/// <summary>
		/// Gets or sets whether columns are auto-sized to fit the widest cell contents..
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets whether columns are auto-sized to fit the widest cell contents.")]
		[DefaultValue(true)]
		[PropertyCode((int)DataGridPropertyCodes.AutoFitColumns)]
		public bool AutoFitColumns
		{
			get
			{
				return Shared.Columns.IsAutoFit;
			}
			set
			{
				Shared.Columns.IsAutoFit = value;
				// The value is written both to the live columns and to the stored property, so it
				// persists.
				this["AutoFitColumns"] = value;
			}
		}

		public bool AutoFitColumnsDefault => Screen.Repository.Subfiles.AutoFitColumns;

		/// <summary>
		/// Gets or sets the number of rows to repeat before alternating the background color.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the number of rows to repeat before alternating the background color.")]
		[DefaultValue(DEFAULT_BACKCOLOR_REPEAT)]
		[PropertyCode((int)FieldPropertyCodes.BackColorRepeat)]
		[Advanced]
		public int BackColorRepeat
		{
			get
			{
				return Shared.RowColorRepeat;
			}
			set
			{
				Shared.RowColorRepeat = value;
				this.SetShort(FieldPropertyCodes.BackColorRepeat, (short)value);
				// Changing the repeat count changes which rows alternate, so rows must be
				// reindexed.
				Rows.ReIndexRequired = true;
			}
		}
		/// <summary>
		/// Gets or sets the number of records to request when requesting records from openlook.
		/// </summary>
		[PropertyCategory("openlook")]
		[Description("Gets or sets the number of records to request when requesting records from openlook.")]
		[PropertyCode((int)DataGridPropertyCodes.BlockSize)]
		public int BlockSize
		{
			get
			{
				// Negative stored block sizes fall back to the repository default.
				int iBlockSize = (int)this["BlockSize", BlockSizeDefault];
				if (iBlockSize < 0)
				{
					return BlockSizeDefault;
				}
				return iBlockSize;
			}
			set
			{
				this["BlockSize"] = value;
			}
		}

		private int BlockSizeDefault => Screen.Repository.Subfiles.BlockSize;

		/// <summary>
		/// Gets or sets the background color of grids caption bar.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the background color of grid's caption bar.")]
		[DefaultValue(2147483650L)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)DataGridPropertyCodes.CaptionBackColor)]
		[Advanced]
		public LookColor CaptionBackColor
		{
			get
			{
				return GetColor(DataGridPropertyCodes.CaptionBackColor, CaptionBackColorDefault);
			}
			set
			{
				// A change is stored and the grid is notified only when the colour actually
				// differs.
				if (CaptionBackColor != value)
				{
					SetColor(DataGridPropertyCodes.CaptionBackColor, value);
					Shared.OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.CaptionBackColor);
				}
			}
		}
		public LookColor CaptionBackColorDefault => LookColor.FromIndex(2);

		/// <summary>
		/// Gets or sets the foreground color of the grid caption bar.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the foreground color of grid's caption bar.")]
		[DefaultValue(2147483657L)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)DataGridPropertyCodes.CaptionForeColor)]
		[Advanced]
		public LookColor CaptionForeColor
		{
			get
			{
				return GetColor(DataGridPropertyCodes.CaptionForeColor, CaptionForeColorDefault);
			}
			set
			{
				if (CaptionForeColor != value)
				{
					SetColor(DataGridPropertyCodes.CaptionForeColor, value);
					Shared.OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.CaptionForeColor);
				}
			}
		}
		public LookColor CaptionForeColorDefault => LookColor.FromIndex(9);

		/// <summary>
		/// Gets or sets the text to be shown in the grids caption bar.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the text to be shown in the grid's caption bar.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.CaptionText)]
		public string CaptionText
		{
			get
			{
				return GetText(DataGridPropertyCodes.CaptionText, CaptionTextDefault);
			}
			set
			{
				Shared.CaptionText = value;
				SetText(DataGridPropertyCodes.CaptionText, value);
			}
		}
		public static string CaptionTextDefault => string.Empty;

		/// <summary>
		/// Gets or sets the CCSID.
		/// </summary>
		[PropertyCategory("Font")]
		[Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's code page and character set.")]
		[PropertyCode((int)FieldPropertyCodes.CCSID)]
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

		/// <summary>
		/// Gets the collection of cells.
		/// </summary>
		[PropertyCategory("Runtime")]
		[PropertyCode((int)DataGridPropertyCodes.Cells)]
		[RuntimeOnly]
		public DataGridCells Cells => new DataGridCells(this);
		IDataGridCells IDataGrid.Cells => Cells;

		/// <summary>
		/// Gets the column count.
		/// </summary>
		[Browsable(false)]
		[PropertyCategory("Runtime")]
		[Description("Gets the column count.")]
		[PropertyCode((int)FieldPropertyCodes.ColCount)]
		[RuntimeOnly]
		public int ColCount => Shared.Columns.Count;

		/// <summary>
		/// Gets the number of cells in each row.
		/// </summary>
		[PropertyCategory("Runtime")]
		[Description("Gets the number of cells in each row.")]
		[PropertyCode((int)FieldPropertyCodes.ColCounts)]
		[RuntimeOnly]
		public Objects.Collection ColCounts => new Objects.Collection(Shared.Rows.Select(row => row?.Count ?? 0));

		/// <summary>
		/// Gets or sets the active column in the grid. WARNING: The row and col index values 
		/// of the current grid are kept up-to-date using this and a level up property named 
		/// CurGrid.ActiveCell. You should try and avoid using CurGrid.RowIndex and CurGrid.ColIndex.
		/// Use either the ActiveRow property or the ActiveCell property instead.
		/// </summary>
		[PropertyCategory("Runtime")]
		[Description("Gets or sets the active column in the grid.")]
		[PropertyCode((int)FieldPropertyCodes.RCol)]
		[RuntimeOnly]
		public int ColIndex { get; set; }

		/// <summary>
		/// Gets the columns collection.
		/// </summary>
		[PropertyCategory("Misc")]
		[Description("Gets the collection of columns.")]
		[DefaultValue((string)null)]
		[PropertyCode((int)DataGridPropertyCodes.Columns)]
		[PropertyEditor("DataGridColumnCollectionPropertyEditor")]
		[DisplayName("Columns")]
		public DataGridColumns Columns => Shared.Columns;
		IDataGridColumns IDataGrid.Columns => Shared.Columns;

		/// <summary>
		/// Gets or sets the command type in the source object.
		/// </summary>
		[PropertyCategory("Data")]
		[Description("Gets or sets the command type in the source object (ADO only).")]
		[DefaultValue(DBCommandType.Unknown)]
		[PropertyCode((int)FieldPropertyCodes.CommandType)]
		[TypeConverter(typeof(EnumConverter<DBCommandType>))]
		[Advanced]
		public DBCommandType CommandType
		{
			get
			{
				return (DBCommandType)this["CommandType", CommandTypeDefault];
			}
			set
			{
				SetShort(FieldPropertyCodes.CommandType, (short)value);
			}
		}
		public static DBCommandType CommandTypeDefault => DBCommandType.Unknown;

		/// <summary>
		/// Gets the connection string used to establish a connection to the data source.
		/// </summary>
		[PropertyCategory("Data")]
		[Description("Gets the connection string used to establish a connection to the data source.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.ConnectionString)]
		[PropertyEditor("ConnectionStringPropertyEditor")]
		public string ConnectionString
		{
			get
			{
				return (string)this["ConnectionString"];
			}
			set
			{
				try
				{
					SetText(FieldPropertyCodes.ConnectionString, value);
				}
				catch (Exception exception)
				{
					DebugSingleton.Trace("ConnectionString: " + exception.Message);
				}
			}
		}

		/// <summary>
		/// Gets the type of cursor for the recordset.
		/// </summary>
		[PropertyCategory("Data")]
		[Description("Gets the location of the cursor service for a recordset (ADO only).")]
		[DefaultValue(DBCursorLocation.Client)]
		[PropertyCode((int)FieldPropertyCodes.CursorLocation)]
		[TypeConverter(typeof(EnumConverter<DBCursorLocation>))]
		[Advanced]
		public DBCursorLocation CursorLocation
		{
			get
			{
				return (DBCursorLocation)this["CursorLocation", CursorLocationDefault];
			}
			set
			{
				SetShort(FieldPropertyCodes.CursorLocation, (short)value);
			}
		}
		public static DBCursorLocation CursorLocationDefault => DBCursorLocation.Client;

		/// <summary>
		/// Gets the type of cursor for the recordset.
		/// </summary>
		[PropertyCategory("Data")]
		[Description("Gets the type of cursor for the recordset (ADO only).")]
		[DefaultValue(DBCursorType.Static)]
		[PropertyCode((int)FieldPropertyCodes.CursorType)]
		[TypeConverter(typeof(EnumConverter<DBCursorType>))]
		[Advanced]
		public DBCursorType CursorType
		{
			get
			{
				return (DBCursorType)this["CursorType", CursorTypeDefault];
			}
			set
			{
				SetShort(FieldPropertyCodes.CursorType, (short)value);
			}
		}
		public static DBCursorType CursorTypeDefault => DBCursorType.Static;

		/// <summary>
		/// Gets or sets the background color of alternate read-only cells within the grid.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the background color of alternate read-only cells within the grid.")]
		[DefaultValue(16777215)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.DataAltBackColor)]
		[Advanced]
		public LookColor DataAltBackColor
		{
			get
			{
				return GetColor(FieldPropertyCodes.DataAltBackColor, DataAltBackColorDefault);
			}
			set
			{
				if (DataAltBackColor != value)
				{
					SetColor(FieldPropertyCodes.DataAltBackColor, value);
					// Both rows and cells re-read BackColor, because both paint it.
					Rows.TriggerPropertyChangedInRows("BackColor");
					Rows.TriggerPropertyChangedInCells("BackColor");
					ShowUseHostColorsHint();
				}
			}
		}
		public LookColor DataAltBackColorDefault => Screen.DisplayAttributes.BackgroundColor(DisplayCategory.GRIDIMPROPER, 7471104u);

		/// <summary>
		/// Gets or sets the foreground color of alternate read-only cells within the grid.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the foreground color of alternate read-only cells within the grid.")]
		[DefaultValue(0)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.DataAltForeColor)]
		[Advanced]
		public LookColor DataAltForeColor
		{
			get
			{
				return GetColor(FieldPropertyCodes.DataAltForeColor, DataAltForeColorDefault);
			}
			set
			{
				if (DataAltForeColor != value)
				{
					SetColor(FieldPropertyCodes.DataAltForeColor, value);
					Rows.TriggerPropertyChangedInCells("ForeColor");
					ShowUseHostColorsHint();
				}
			}
		}
		public LookColor DataAltForeColorDefault => Screen.DisplayAttributes.ForegroundColor(DisplayCategory.GRIDIMPROPER, 7471104u);

		/// <summary>
		/// Gets or sets the background color of read-only cells within the grid.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the background color of read-only cells within the grid.")]
		[DefaultValue(15193806)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.DataBackColor)]
		[Advanced]
		public LookColor DataBackColor
		{
			get
			{
				return GetColor(FieldPropertyCodes.DataBackColor, DataBackColorDefault);
			}
			set
			{
				if (DataBackColor != value)
				{
					SetColor(FieldPropertyCodes.DataBackColor, value);
					Rows.TriggerPropertyChangedInRows("BackColor");
					Rows.TriggerPropertyChangedInCells("BackColor");
					ShowUseHostColorsHint();
				}
			}
		}
		public LookColor DataBackColorDefault => Screen.DisplayAttributes.BackgroundColor(DisplayCategory.SUBFILE, 7471104u);

		/// <summary>
		/// Gets or sets the foreground color of read-only cells within the grid.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the foreground color of read-only cells within the grid.")]
		[DefaultValue(0)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.DataForeColor)]
		[Advanced]
		public LookColor DataForeColor
		{
			get
			{
				return GetColor(FieldPropertyCodes.DataForeColor, DataForeColorDefault);
			}
			set
			{
				if (DataForeColor != value)
				{
					SetColor(FieldPropertyCodes.DataForeColor, value);
					Rows.TriggerPropertyChangedInCells("ForeColor");
					ShowUseHostColorsHint();
				}
			}
		}
		public LookColor DataForeColorDefault => Screen.DisplayAttributes.ForegroundColor(DisplayCategory.SUBFILE, 7471104u);

		/// <summary>
		/// Gets the total number of rows in the grid, including heading rows.
		/// </summary>
		[Browsable(false)]
		public int DataRowCount => RowCount - HeaderRowCount;

		public bool DataSourceUpdated => false;

		/// <summary>
		/// Gets or sets the default context menu option for the grid.
		/// </summary>
		[PropertyCategory("Subfile")]
		[Description("Gets or sets the default context menu option for the grid.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.DefaultOption)]
		public string DefaultOption
		{
			get
			{
				return GridOptions.DefaultOption;
			}
			set
			{
				// The stored default is written and Options listeners are notified, because the
				// context menu includes the default.
				GridOptions.SetDefaultOption(value, true);
				this["DefaultOption"] = value;
				OnPropertyChanged("Options");
			}
		}
		public string DefaultOptionDefault
		{
			get
			{
				// Host grids and generated forms take the repository default. Added grids on other
				// forms have none.
				if (!HostField.IsAdded || Screen.IsGeneratedForm)
				{
					return Screen.Repository.Subfiles.DefaultOption;
				}
				return string.Empty;
			}
		}

		[Browsable(false)]
		public string DefaultOptionDescription => GridOptions.DefaultDescription;

		/// <summary>
		/// Contains the name of the files that have been dropped.
		/// </summary>
		[PropertyCode((int)FieldPropertyCodes.DroppedFiles)]
		[ReadOnly(true)]
		[RuntimeOnly]
		public Collection DroppedFiles
		{
			get { return m_DroppedFiles ?? (m_DroppedFiles = new Collection()); }
			set { SetProperty(ref m_DroppedFiles, value); }
		}

		/// <summary>
		/// The cell last dropped on.
		/// </summary>
		[PropertyCode((int)DataGridPropertyCodes.DroppedFilesCell)]
		[ReadOnly(true)]
		[RuntimeOnly]
		public IDataGridCell DroppedFilesCell
		{
			get { return m_DroppedFilesCell; }
			set { SetProperty(ref m_DroppedFilesCell, value); }
		}

		/// <summary>
		/// Gets or sets the background color of grid entry capable cells.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the background color of grid entry capable cells.")]
		[DefaultValue(16777215)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.EntryBackColor)]
		[Advanced]
		public LookColor EntryBackColor
		{
			get
			{
				return GetColor(FieldPropertyCodes.EntryBackColor, EntryBackColorDefault);
			}
			set
			{
				if (EntryBackColor != value)
				{
					SetColor(FieldPropertyCodes.EntryBackColor, value);
					Rows.TriggerPropertyChangedInRows("BackColor");
					Rows.TriggerPropertyChangedInCells("BackColor");
					ShowUseHostColorsHint();
				}
			}
		}
		public LookColor EntryBackColorDefault => Screen.DisplayAttributes.BackgroundColor(DisplayCategory.GRIDENABLED, 7471104u);

		/// <summary>
		/// Gets or sets the foreground color of grid entry capable cells.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the foreground color of grid entry capable cells.")]
		[DefaultValue(0)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.EntryForeColor)]
		[Advanced]
		public LookColor EntryForeColor
		{
			get
			{
				return GetColor(FieldPropertyCodes.EntryForeColor, EntryForeColorDefault);
			}
			set
			{
				if (EntryForeColor != value)
				{
					SetColor(FieldPropertyCodes.EntryForeColor, value);
					Rows.TriggerPropertyChangedInCells("ForeColor");
					ShowUseHostColorsHint();
				}
			}
		}
		public LookColor EntryForeColorDefault => Screen.DisplayAttributes.ForegroundColor(DisplayCategory.GRIDENABLED, 7471104u);

		public string ErrorMessage
		{
			get { return m_ErrorMessage; }
			private set { SetProperty(ref m_ErrorMessage, value); }
		}

		public IDataGridCell FirstVisibleCell
		{
			get { return m_FirstVisibleCell; }
			set { SetProperty(ref m_FirstVisibleCell, value); }
		}


		/// <summary>
		/// Gets or sets the number of host data rows within a single datagrid row.
		/// </summary>
		[PropertyCategory("Subfile")]
		[Description("Gets or sets the number of host data rows within a single datagrid row.")]
		[DefaultValue(1)]
		[PropertyCode((int)DataGridPropertyCodes.FoldCount)]
		[Advanced]
		public int FoldCount
		{
			get
			{
				return Shared.Subfile.FoldCount;
			}
			set
			{
				if (value != FoldCount)
				{
					// The fold count is at least 1. Changing it rebuilds the whole grid.
					int foldCount = Math.Max(1, value);
					Shared.Subfile.FoldCount = foldCount;
					SetShort(DataGridPropertyCodes.FoldCount, (short)foldCount);
					RecreateDataGrid();
				}
			}
		}

		[PropertyCategory("Font")]
		[Description("Gets or sets a value which determines if text should be shown in a bold font.")]
		[DefaultValue(false)]
		[PropertyCode((int)FieldPropertyCodes.FontBold)]
		public override bool FontBold
		{
			get => base.FontBold;
			set => base.FontBold = value;
		}

		[PropertyCategory("Font")]
		[Description("Gets or sets a value which determines if text should be shown with an italic style.")]
		[DefaultValue(false)]
		[PropertyCode((int)FieldPropertyCodes.FontItalic)]
		public override bool FontItalic
		{
			get => base.FontItalic;
			set => base.FontItalic = value;
		}

		[PropertyCategory("Font")]
		[Description("Gets or sets the name of the font family used to display text.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.FontName)]
		[PropertyEditor("FontNamePropertyEditor")]
		public override string FontName
		{
			get => base.FontName;
			set => base.FontName = value;
		}

		[PropertyCategory("Font")]
		[Description("Gets or sets the font point size used to display text.")]
		[DefaultValue(11)]
		[PropertyCode((int)FieldPropertyCodes.FontSize)]
		[PropertyEditor("FontSizePropertyEditor")]
		public override int FontSize
		{
			get => base.FontSize;
			set => base.FontSize = value;
		}

		[PropertyCategory("Font")]
		[Description("Gets or sets a value which determines if text should be shown underlined (applies to headers only).")]
		[DefaultValue(false)]
		[PropertyCode((int)FieldPropertyCodes.FontUnderline)]
		public override bool FontUnderline
		{
			get => base.FontUnderline;
			set => base.FontUnderline = value;
		}

		/// <summary>
		/// Gets or sets a value which specfies the start of a group of controls.
		/// </summary>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which specfies the start of a group of controls.")]
		[DefaultValue(true)]
		[PropertyCode((int)FieldPropertyCodes.GroupStart)]
		[Advanced]
		[NewlookObsolete(true)]
		public bool GroupStart
		{
			get
			{
				return (bool)this["GroupStart"];
			}
			set
			{
				this["GroupStart"] = value;
			}
		}

		public bool HasScrollUp => Screen.HasGrid && Screen.HostScreen.HasScrollUp;

		public bool HasScrollDown => Screen.HasGrid && Screen.HostScreen.HasScrollDown;

		/// <summary>
		/// Gets or sets the background color of the column headings.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the background color of the column headers.")]
		[DefaultValue(16750899)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.HeadingBackColor)]
		[Advanced]
		public LookColor HeadingBackColor
		{
			get
			{
				return GetColor(FieldPropertyCodes.HeadingBackColor, HeadingBackColorDefault);
			}
			set
			{
				if (HeadingBackColor != value)
				{
					SetColor(FieldPropertyCodes.HeadingBackColor, value);
					Rows.TriggerPropertyChangedInRows("BackColor");
					Rows.TriggerPropertyChangedInCells("BackColor");
					ShowUseHostColorsHint();
				}
			}
		}
		public LookColor HeadingBackColorDefault => Screen.DisplayAttributes.BackgroundColor(DisplayCategory.GRIDHEADING, 7471104u);

		/// <summary>
		/// Gets or sets the foreground color of the column headings.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the foreground color of the column headers.")]
		[DefaultValue(0)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode((int)FieldPropertyCodes.HeadingForeColor)]
		[Advanced]
		public LookColor HeadingForeColor
		{
			get
			{
				return GetColor(FieldPropertyCodes.HeadingForeColor, HeadingForeColorDefault);
			}
			set
			{
				if (HeadingForeColor != value)
				{
					SetColor(FieldPropertyCodes.HeadingForeColor, value);
					Rows.TriggerPropertyChangedInCells("ForeColor");
					ShowUseHostColorsHint();
				}
			}
		}
		public LookColor HeadingForeColorDefault => Screen.DisplayAttributes.ForegroundColor(DisplayCategory.GRIDHEADING, 7471104u);

		/// <summary>
		/// Gets the number of heading rows in the grid.  
		/// The value is not predictable while the grid is being populated.
		/// </summary>
		[PropertyCategory("Runtime")]
		[Description("Gets the number of heading rows in the grid.")]
		[PropertyCode((int)FieldPropertyCodes.HeadRows)]
		[RuntimeOnly]
		public int HeadRows => Shared.Rows.HeaderCount;

		public int HeaderRowCount => HeadRows;

		public bool HideDataGridThumb => Screen.Settings.Display.HideDataGridThumb;

		/// <summary>
		/// Gets or sets the name of the ImageList control which is associated with this control.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets the name of the ImageList control which is associated with this control.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.ImageList)]
		[Advanced]
		public string ImageList
		{
			get
			{
				return (string)this["ImageList"];
			}
			set
			{
				SetText(DataGridPropertyCodes.ImageList, value);
				UpdateDependentFields();
			}
		}

		public DataGridInitialRow InitialRow { get; set; }

		public bool IsScrollable
		{
			// Unless set explicitly, only added grids that show columns scroll.
			get => m_IsScrollable ?? IsAdded && ShowColumns;
			set => m_IsScrollable = value;
		}

		/// <summary>
		/// The grid is paged only when an Open Access source exists. A database connection alone is
		/// not enough, because DataGridSource comes from Open Access.
		/// </summary>
		public bool IsPaged =>
			HasDataSource
			&& DataGridSource != null;

		/// <summary>
		/// Gets the last regular entry field option selected from the input field of the grid.
		/// </summary>
		[PropertyCategory("Runtime")]
		[Description("Gets the last option selected with the grid context menu.")]
		[PropertyCode((int)FieldPropertyCodes.LastOption)]
		[RuntimeOnly]
		public string LastOption
		{
			get
			{
				return GridOptions.LastOption;
			}
			set
			{
				if (value != GridOptions.LastOption)
				{
					GridOptions.LastOption = value;
					OnPropertyChanged("LastOption");
				}
			}
		}

		/// <summary>
		/// Gets or sets the last scrolling action when the scrolling event is triggered.
		/// </summary>
		[PropertyCategory("Runtime")]
		[Description("Gets the last scrolling action when the scrolling event is triggered.")]
		[PropertyCode((int)DataGridPropertyCodes.LastScroll)]
		[ReadOnly(true)]
		[RuntimeOnly]
		public int LastScroll
		{
			get
			{
				return (int)this["LastScroll"];
			}
			set
			{
				this["LastScroll"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether all records should be requested from openlook when
		/// loading the screen.
		/// </summary>
		[PropertyCategory("openlook")]
		[Description("Gets or sets whether all records should be requested from openlook when loading the screen.")]
		[PropertyCode((int)DataGridPropertyCodes.LoadAllRecords)]
		public bool LoadAllRecords
		{
			get
			{
				return (bool)this["LoadAllRecords", LoadAllRecordsDefault];
			}
			set
			{
				this["LoadAllRecords"] = value;
			}
		}

		private bool LoadAllRecordsDefault => Screen.Repository.Subfiles.LoadAllRecords;

		[Browsable(false)]
		public int LoadedPercent
		{
			get { return m_LoadedPercent; }
			set { SetProperty(ref m_LoadedPercent, value); }
		}

		/// <summary>
		/// Gets the type of lock placed on records in a recordset when editing.
		/// </summary>
		[PropertyCategory("Data")]
		[Description("Gets the type of lock placed on records in a recordset when editing (ADO only).")]
		[DefaultValue(DBLockType.Optimistic)]
		[PropertyCode((int)FieldPropertyCodes.LockType)]
		[TypeConverter(typeof(EnumConverter<DBLockType>))]
		[Advanced]
		public DBLockType LockType
		{
			get
			{
				return (DBLockType)this["LockType", LockTypeDefault];
			}
			set
			{
				SetShort(FieldPropertyCodes.LockType, (short)value);
			}
		}
		public static DBLockType LockTypeDefault => DBLockType.Optimistic;

		/// <summary>
		/// Gets the maximum number of pages of the grid's data source.
		/// </summary>
		public int MaxPages => DataGridSource?.MaxPages ?? -1;

		/// <summary>
		/// Gets the text of the grid's host subfile marker.
		/// </summary>
		[PropertyCategory("Subfile")]
		[Description("Gets or sets the text of the grid's host subfile marker.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.Marker)]
		[ReadOnly(true)]
		public string Marker => GetText(FieldPropertyCodes.Marker, string.Empty);

		public override ObjectMetaInfo ObjectMetaInfo
		{
			get
			{
				if (m_DataGridMetaInfo == null)
				{
					if (IsAdded)
					{
						// For added grids FoldCount and ShowColumns appear read-only. The meta
						// info is cached for each instance on first access.
						int[] readOnlyPropertyCodes = new[] { (int)DataGridPropertyCodes.FoldCount, (int)DataGridPropertyCodes.ShowColumns, };
						IEnumerable<PropertyMetaInfo> readOnlyPropertyMetaInfos = s_StaticDataGridMetaInfo.Properties
							.Where(propertyMetaInfo => readOnlyPropertyCodes.Contains(propertyMetaInfo.PropertyCode))
							.Select(propertyMetaInfo => new PropertyMetaInfo(propertyMetaInfo, new ReadOnlyAttribute(true)));
						var properties = new List<PropertyMetaInfo>(s_StaticDataGridMetaInfo.Properties.Where(propertyMetaInfo => !readOnlyPropertyCodes.Contains(propertyMetaInfo.PropertyCode)).Concat(readOnlyPropertyMetaInfos));
						m_DataGridMetaInfo = new ObjectMetaInfo(typeof(DataGridField), properties);
					}
					else
					{
						// Grids that were not added share the static meta info.
						m_DataGridMetaInfo = s_StaticDataGridMetaInfo;
					}
				}
				return m_DataGridMetaInfo;
			}
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the AllRecordsLoaded event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the AllRecordsLoaded event occurs.  The LoadAllRecords property must be enabled for this event to fire.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.OnAllRecordsLoaded)]
		[Advanced]
		public string OnAllRecordsLoaded
		{
			get { return (string)this["OnAllRecordsLoaded"]; }
			set { this["OnAllRecordsLoaded"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the BeginEdit event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the BeginEdit event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.OnBeginEdit)]
		[SupportedProduct(SupportedProduct.webaccess)]
		[Advanced]
		public string OnBeginEdit
		{
			get { return (string)this["OnBeginEdit"]; }
			set { this["OnBeginEdit"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the BOF event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the BOF event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.OnBOF)]
		[Advanced]
		public string OnBOF
		{
			get { return (string)this["OnBOF"]; }
			set { this["OnBOF"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Change event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Change event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnChange)]
		public string OnChange
		{
			get { return (string)this["OnChange"]; }
			set { this["OnChange"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Click event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnClick)]
		public string OnClick
		{
			get { return (string)this["OnClick"]; }
			set { this["OnClick"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the ColumnResize event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the ColumnResize event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.OnColumnResize)]
		[SupportedProduct(SupportedProduct.webaccess)]
		[Advanced]
		public string OnColumnResize
		{
			get { return (string)this["OnColumnResize"]; }
			set { this["OnColumnResize"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the DblClick event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnDblClick)]
		[Advanced]
		public string OnDblClick
		{
			get { return (string)this["OnDblClick"]; }
			set { this["OnDblClick"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Drop event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Drop event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnDrop)]
		[SupportedProduct(SupportedProduct.webaccess)]
		[Advanced]
		public string OnDrop
		{
			get { return (string)this["OnDrop"]; }
			set { this["OnDrop"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the EndEdit event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the EndEdit event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.OnEndEdit)]
		[SupportedProduct(SupportedProduct.webaccess)]
		[Advanced]
		public string OnEndEdit
		{
			get { return (string)this["OnEndEdit"]; }
			set { this["OnEndEdit"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the EOF event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the EOF event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.OnEOF)]
		[Advanced]
		public string OnEOF
		{
			get { return (string)this["OnEOF"]; }
			set { this["OnEOF"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the GotFocus event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnGotFocus)]
		[SupportedProduct(SupportedProduct.webaccess)]
		[Advanced]
		public string OnGotFocus
		{
			get { return (string)this["OnGotFocus"]; }
			set { this["OnGotFocus"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the LoadRecord event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the LoadRecord event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.OnLoadRecord)]
		[Advanced]
		public string OnLoadRecord
		{
			get { return (string)this["OnLoadRecord"]; }
			set { this["OnLoadRecord"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the LostFocus event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnLostFocus)]
		[SupportedProduct(SupportedProduct.webaccess)]
		[Advanced]
		public string OnLostFocus
		{
			get { return (string)this["OnLostFocus"]; }
			set { this["OnLostFocus"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Option event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Option event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnOption)]
		public string OnOption
		{
			get { return (string)this["OnOption"]; }
			set { this["OnOption"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Scroll event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Scroll event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.OnScroll)]
		[SupportedProduct(SupportedProduct.webaccess)]
		[Advanced]
		public string OnScroll
		{
			get { return (string)this["OnScroll"]; }
			set { this["OnScroll"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the ShowOptions event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the ShowOptions event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.OnShowOptions)]
		public string OnShowOptions
		{
			get { return (string)this["OnShowOptions"]; }
			set { this["OnShowOptions"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the macro or script to be run when the Sort event occurs.
		/// </summary>
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Sort event occurs.")]
		[DefaultValue("")]
		[PropertyCode((int)DataGridPropertyCodes.OnSort)]
		[SupportedProduct(SupportedProduct.webaccess)]
		[Advanced]
		public string OnSort
		{
			get { return (string)this["OnSort"]; }
			set { this["OnSort"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the column to which grid options should be applied.
		/// </summary>
		[PropertyCategory("Subfile")]
		[Description("Gets or sets the name of the column to which grid options should be applied.")]
		[DefaultValue("")]
		[DisplayName("OptionColumn")]
		[PropertyCode((int)DataGridPropertyCodes.OptionColumn)]
		public string OptionColumn
		{
			get
			{
				return Shared.OptionColumn;
			}
			set
			{
				Shared.OptionColumn = value;
				SetText(DataGridPropertyCodes.OptionColumn, value);
			}
		}

		public IDataGridColumn OptionColumnObject
		{
			get
			{
				IDataGridColumn optionColumn = null;
				if (!string.IsNullOrWhiteSpace(OptionColumn))
				{
					optionColumn = Columns.FindByName(OptionColumn);
				}
				return optionColumn;
			}
		}

		/// <summary>
		/// Gets or sets the options to be displayed in the grid’s context menu.
		/// </summary>
		[PropertyCategory("Subfile")]
		[Description("Gets or sets the options to be displayed in the grid's context menu.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.GridOptions)]
		public string Options
		{
			get
			{
				return GetText(FieldPropertyCodes.GridOptions, ActiveOptions);
			}

			// The raw text is always stored. Values starting with "=" or "+" are calculated and
			// are parsed later in CalculateProperties, so they do not replace the live options
			// here.
			set
			{
				// Always save the text version.
				SetText(FieldPropertyCodes.GridOptions, value);

				// Update the processed version, unless legacy calculations are invovled.
				if (string.IsNullOrEmpty(value))
				{
					// An empty value clears the live options.
					GridOptions.ReplaceOptions(value);
				}
				else if (!value.StartsWith("=", StringComparison.Ordinal) &&
					!value.StartsWith("+", StringComparison.Ordinal))
				{
					GridOptions.ReplaceOptions(value);
				}
			}
		}

		/// <summary>
		/// The default options come from explicit grid choices, then from the first choices field
		/// linked to this grid, then from DefaultOption. "=Select;" is always appended.
		/// </summary>
		public string OptionsDefault
		{
			get
			{
				string optionList = string.Empty;
				string strOptions = DefaultOption;

				// Check for GridChoices before checking the screen's choice fields
				string gridChoices = GetText(FieldPropertyCodes.GridChoices, HostField.ChoiceValues);
				if (!string.IsNullOrEmpty(gridChoices))
				{
					strOptions = gridChoices;
				}
				else
				{
					// 5250 fields can have choices as well as grids. Automatically add choices to context menu
					Screen screen = Screen;
					for (int fieldIndex = 0; fieldIndex < screen.FieldCount; fieldIndex++)
					{
						Field field = screen[fieldIndex];
						if (FieldClass.Choices == field.HostField.Class && ReferenceEquals(field.Link, this))
						{
							string choiceValuesStr = field.HostField.ChoiceValues;
							// An empty choice list on the linked field keeps the value found so
							// far. Only the first linked choices field is used.
							strOptions = !string.IsNullOrEmpty(choiceValuesStr) ? choiceValuesStr : strOptions;
							break;
						}
					}
				}
				optionList += strOptions;

				optionList += "=Select;";
				return optionList;
			}
		}

		/// <summary>
		/// Gets or sets the read-only status of the control.
		/// </summary>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets the read-only status of the control.")]
		[DefaultValue(false)]
		[PropertyCode((int)FieldPropertyCodes.ReadOnly)]
		[Advanced]
		public override bool ReadOnly
		{
			get
			{
				return Shared.IsReadOnly;
			}
			set
			{
				Shared.IsReadOnly = value;
				SetBoolean(FieldPropertyCodes.ReadOnly, value);
			}
		}

		/// <summary>
		/// Gets the total number of rows in the grid, including heading rows.
		/// </summary>
		[PropertyCategory("Runtime")]
		[Description("Gets the total number of rows in the grid.")]
		[PropertyCode((int)FieldPropertyCodes.RowCount)]
		[RuntimeOnly]
		public int RowCount => Rows.Count;

		/// <summary>
		/// Gets or sets the active row in the grid.
		/// </summary>
		[PropertyCategory("Runtime")]
		[Description("Gets or sets the active row in the grid.")]
		[PropertyCode((int)FieldPropertyCodes.RowIndex)]
		[RuntimeOnly]
		public int RowIndex { get; set; }

		/// <summary>
		/// Gets the rows collection.
		/// </summary>
		[PropertyCategory("Runtime")]
		[PropertyCode((int)DataGridPropertyCodes.Rows)]
		[RuntimeOnly]
		public DataGridRows Rows => Shared.Rows;
		IDataGridRows IDataGrid.Rows => Shared.Rows;

		/// <summary>
		/// Gets or sets the server type of the external data source.
		/// </summary>
		[PropertyCategory("Data")]
		[Description("Gets or sets the server type of the external data source.")]
		[DefaultValue(DBServerType.SQL)]
		[PropertyCode((int)FieldPropertyCodes.Server)]
		[TypeConverter(typeof(EnumConverter<DBServerType>))]
		public DBServerType Server
		{
			get
			{
				return (DBServerType)this["Server", ServerDefault];
			}
			set
			{
				SetShort(FieldPropertyCodes.Server, (short)value);
			}
		}
		public static DBServerType ServerDefault => DBServerType.SQL;

		/// <summary>
		/// Gets or sets whether the caption bar of the grid is visible.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets whether the caption bar of the grid is visible.")]
		[DefaultValue(false)]
		[PropertyCode((int)DataGridPropertyCodes.ShowCaption)]
		public bool ShowCaption
		{
			get
			{
				return Shared.ShowCaption;
			}
			set
			{
				Shared.ShowCaption = value;
				SetBoolean(DataGridPropertyCodes.ShowCaption, value);
			}
		}
		public bool ShowCaptionDefault => HostField.IsAdded;

		/// <summary>
		/// Gets or sets whether the grid header cells are displayed.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets whether the grid header cells are displayed.")]
		[DefaultValue(true)]
		[PropertyCode((int)DataGridPropertyCodes.ShowColumnHeaders)]
		public bool ShowColumnHeaders
		{
			get
			{
				return (bool)this["ShowColumnHeaders"];
			}
			set
			{
				this["ShowColumnHeaders"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the data is displayed in columns.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets whether the data is displayed in columns.")]
		[DefaultValue(true)]
		[PropertyCode((int)DataGridPropertyCodes.ShowColumns)]
		public bool ShowColumns
		{
			// If this field has been added, always treat it as if ShowColumns is true 
			get => IsAdded || (bool)this["ShowColumns", ShowColumnsDefault];
			set
			{
				// A change notifies the grid and rebuilds it, because the cell layout depends on
				// this setting.
				if (ShowColumns != value)
				{
					SetBoolean(DataGridPropertyCodes.ShowColumns, value);
					Shared.OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.ShowColumns);
					RecreateDataGrid();
				}
			}
		}
		private bool ShowColumnsDefault
		{
			get
			{
				if (IsAdded)
				{
					return true;
				}
				// Host grids default to columns only when auto-detection is on and the columns
				// line up.
				return Screen.Repository.Subfiles.AutoDetectColumns && Shared.Columns.IsNeatlyAligned;
			}
		}

		/// <summary>
		/// Gets or sets whether the horizontal scroll bar is displayed within the datagrid.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets whether the horizontal scroll bar is displayed within the datagrid.")]
		[DefaultValue(ShowScroll.None)]
		[PropertyCode((int)DataGridPropertyCodes.HorzScrollBarVisible)]
		[TypeConverter(typeof(EnumConverter<ShowScroll>))]
		[Advanced]
		public ShowScroll ShowHorzScrollBar
		{
			get
			{
				return (ShowScroll)GetShort(DataGridPropertyCodes.HorzScrollBarVisible, (short)ShowHorzScrollBarDefault);
			}
			set
			{
				SetShort(DataGridPropertyCodes.HorzScrollBarVisible, (short)value);
				Shared.OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.HorzScrollBarVisible);
			}
		}
		private ShowScroll ShowHorzScrollBarDefault => ShowScroll.None;

		/// <summary>
		/// Gets or sets whether the progress bar is displayed within the datagrid while data loads.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets whether the progress bar is displayed within the datagrid while data loads.")]
		[DefaultValue(false)]
		[PropertyCode((int)DataGridPropertyCodes.ProgressBarVisible)]
		[Advanced]
		public bool ShowProgressBar
		{
			get
			{
				return (bool)this["ShowProgressBar"];
			}
			set
			{
				this["ShowProgressBar"] = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the vertical scroll bar is displayed within the datagrid.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets whether the vertical scroll bar is displayed within the datagrid.")]
		[DefaultValue(ShowScroll.None)]
		[PropertyCode((int)DataGridPropertyCodes.VertScrollBarVisible)]
		[TypeConverter(typeof(EnumConverter<ShowScroll>))]
		[Advanced]
		public ShowScroll ShowVertScrollBar
		{
			get
			{
				return (ShowScroll)GetShort(DataGridPropertyCodes.VertScrollBarVisible, (short)ShowVertScrollBarDefault);
			}
			set
			{
				SetShort(DataGridPropertyCodes.VertScrollBarVisible, (short)value);
				Shared.OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.VertScrollBarVisible);
			}
		}
		private ShowScroll ShowVertScrollBarDefault
		{
			get
			{
				// Host grids that do not scroll show the vertical bar automatically only when the
				// repository asks to hide it otherwise.
				if (!IsAdded
					&& !IsScrollable
					&& Screen.Repository.Subfiles.AutoHideVerticalScrollbar)
				{
					return ShowScroll.Automatic;
				}
				return ShowScroll.None;
			}
		}

		/// <summary>
		/// Gets or sets the name of the data source.
		/// </summary>
		[PropertyCategory("Data")]
		[Description("Gets or sets the name of the data source.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.Source)]
		[PropertyEditor("SourcePropertyEditor")]
		public string Source
		{
			get
			{
				return GetText(FieldPropertyCodes.Source, string.Empty);
			}
			set
			{
				try
				{
					SetText(FieldPropertyCodes.Source, value);
				}
				catch (Exception exception)
				{
					DebugSingleton.Trace("Source: " + exception.Message);
				}
			}
		}

		public int SubfileHeight => Shared.Subfile.Height;

		public int SubfileWidth => Shared.Subfile.Width;

		/// <summary>
		/// Gets or sets a value which determines whether the Tab key can be used
		/// to set focus to the control.
		/// </summary>
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
		[DefaultValue(true)]
		[PropertyCode((int)FieldPropertyCodes.TabStop)]
		[Advanced]
		public override bool TabStop
		{
			get
			{
				return (bool)this["TabStop", TabStopDefault];
			}
			set
			{
				this["TabStop"] = value;
			}
		}
		protected override bool TabStopDefault
		{
			get
			{
				// Grids that are protected on the host screen are not tab stops by default.
				return Screen != null && !DataGridShared.IsGridProtected(Screen, HostField.Index);
			}
		}

		/// <summary>
		/// Gets the control's type.
		/// </summary>
		[PropertyCategory("Misc")]
		[Description("Gets the control's type.")]
		[DefaultValue(ControlType.Grid)]
		[PropertyCode((int)FieldPropertyCodes.Type)]
		[TypeConverter(typeof(EnumConverter<ControlType>))]
		[Advanced]
		public override ControlType Type => ControlType.Grid;

		/// <summary>
		/// Gets or sets whether the colors for cells is determined by the host colors or
		/// the datagrid properties.
		/// </summary>
		[PropertyCategory("Appearance")]
		[Description("Gets or sets whether the colors for cells is determined by the host colors or the datagrid properties.")]
		[DefaultValue(false)]
		[PropertyCode((int)DataGridPropertyCodes.UseHostColors)]
		public bool UseHostColors
		{
			get
			{
				return (bool)this["UseHostColors", UseHostColorsDefault];
			}
			set
			{
				if (value != UseHostColors)
				{
					SetBoolean(DataGridPropertyCodes.UseHostColors, value);
					Rows.TriggerPropertyChangedInCells("ForeColor");
					Rows.TriggerPropertyChangedInCells("BackColor");
				}
			}
		}
		public bool UseHostColorsDefault => !HostField.IsAdded;

		/// <summary>
		/// Gets or sets the name of the variable that stays synchronized with the
		/// contents of the control.
		/// </summary>
		[PropertyCategory("Misc")]
		[Description("Gets or sets the name of the variable that stays synchronized with the contents of the control.")]
		[DefaultValue("")]
		[PropertyCode((int)FieldPropertyCodes.Variable)]
		public string Variable
		{
			get
			{
				return base.Variable;
			}
			set
			{
				base.Variable = value;
			}
		}

		public override bool Visible
		{
			get
			{
				return (bool)this["Visible", VisibleDefault];
			}
			set
			{
				base.Visible = value;
			}
		}
		private bool VisibleDefault => base.Visible;

		/// <summary>
		/// Gets or sets the properties for the grid stored in XML.
		/// </summary>
		[Browsable(false)]
		[PropertyCode((int)DataGridPropertyCodes.XmlData)]
		[DefaultValue("")]
		public string XmlData
		{
			get
			{
				return (string)this["XmlData", string.Empty];
			}
			set
			{
				this["XmlData"] = value;
			}
		}
		#endregion

		#region Methods is where public and private methods reside...
		// Public methods...
		public TriggerResult Click(object clickedOn = null)
		{
			TriggerResult ret = TriggerResult.NotTriggeredResult;
			bool execClick = true;
			if (!string.IsNullOrEmpty(OnClick))
			{
				// A URL in OnClick is opened instead of run as a script. The click still bubbles.
				if (Validate.IsUrl(OnClick))
				{
					OpenHyperlink(OnClick);
				}
				else
				{
					// The row and column are overridden only while the script runs, so it can read
					// which header (row -999) or row (column -999) was clicked. They are put back
					// afterwards.
					int activeRow = RowIndex;
					int activeCol = ColIndex;
					if (clickedOn is IDataGridColumn dataGridColumn)
					{
						RowIndex = -999;
						ColIndex = dataGridColumn.Index;
						// Clicking a disabled column header neither runs the script nor bubbles
						// the click.
						execClick = dataGridColumn.Enabled;
					}
					else if (clickedOn is IDataGridRow dataGridRow)
					{
						RowIndex = dataGridRow.Row;
						ColIndex = -999;
					}
					else
					{
						// With no active cell the click is treated as disabled.
						execClick = ActiveCell?.Enabled ?? false;
					}
					if (execClick)
					{
						ret = TriggerEvent("OnClick", OnClick);
					}

					RowIndex = activeRow;
					ColIndex = activeCol;
				}
			}
			if (execClick)
			{
				BubbleClickEvent(ret);
			}
			return ret;
		}

		public TriggerResult SelectOption(string option)
		{
			// An empty option falls back to DefaultOption. If that is empty too, Warning is
			// returned and no event fires.
			if (string.IsNullOrEmpty(option))
			{
				option = DefaultOption;
			}
			if (string.IsNullOrEmpty(option))
			{
				/* There is a default option message associated with the subfile that should have been displayed. */
				return TriggerResult.Warning;
			}

			LastOption = option;
			return TriggerEvent("OnOption", OnOption);
		}

		/// <summary>
		/// Clears all the grid cells.
		/// </summary>
		[NewlookMethod]
		public bool Clear()
		{
			return Clear(false);
		}

		/// <summary>
		/// Clears all the grid cells.
		/// </summary>
		/// <param name="removeColumns">Set to true to remove column information (as well as rows)</param>
		[NewlookMethod]
		public bool Clear(bool removeColumns)
		{
			Shared.Rows.RemoveAll(removeColumns);
			if (removeColumns)
			{
				Shared.Columns.Clear();
			}
			return true;
		}

		///<summary>
		///Ensures that the specified row, column is in view.
		///This method overrides the EnsureVisible method and 
		///provides disambiguation from Field.EnsureVisible.   
		///For datagrids, this method is much the same as the 
		///original EnsureVisible, but is provided for clarity 
		///of intent.                                           
		///</summary>
		/// <param name="rowIndex">Index of the row to make visible in the grid</param>
		///<param name="columnIndex">Index of the col to make visible in the grid</param>
		[NewlookMethod]
		public bool EnsureVisible(int rowIndex, int columnIndex)
		{
			DataGridCell cell = Shared.GetCellByRowColumn(rowIndex, columnIndex);
			if (cell == null)
			{
				return false;
			}
			FirstVisibleCell = cell;
			return true;
		}

		/// <summary>
		/// Gets the column at the left of the grid
		/// </summary>
		/// <returns>The grid's left-most column index.</returns>
		[NewlookMethod]
		public int GetFirstVisibleColumn()
		{
			return FirstVisibleCell?.ColumnPtr.Index ?? 0;
		}

		/// <summary>
		/// Gets the visible row (e.g. from a scroll operation).
		/// </summary>
		/// <returns>The number of the row that is now in view (not necessarily starting at row 1),
		/// or zero if the grid is empty or there is an error.</returns>
		[NewlookMethod]
		public int GetFirstVisibleRow()
		{
			return FirstVisibleCell?.RowIndex ?? 0;
		}

		///<summary>
		///Replaces the contents of grid with the content in the database file.
		///</summary>
		[NewlookMethod]
		public bool Refresh()
		{
			// Publishing a new table makes observers rebuild from the current rows.
			m_ObservableItem.ObservableValue = new DataGridDataTable(this);
			OnPropertyChanged("Rows");
			return true;
		}

		///<summary>
		///Finds the first occurrence of the specified text.     
		///<para>After searching in a column, the active row will</para> 
		/// be set to the first occurrence of the text (if        
		///<para>found). The active cell will not change.  You</para>
		/// must use the FirstVisibleRow to see this part of the  
		///grid.    
		///</summary>
		/// <param name="columnIndex">Column to search</param>
		/// <param name="startRow">Index of the row in the grid after which to begin the search</param>
		///<param name="findText">Text to be found.</param>
		///<param name="caseSensitive">True to enable case sensitive text search</param>
		///<returns>The row index of the cell containing the search text, or -1 if the search fails.  All rows scrolled off the screen are searched.</returns>
		[NewlookMethod]
		public int SearchColumn(int columnIndex, int startRow, string findText, bool caseSensitive)
		{
			// The search starts at the row after startRow and is clamped to the valid range.
			// startRow -1 searches from row 0, and an out-of-range start finds nothing.
			startRow += 1;
			startRow = Math.Max(startRow, 0);
			startRow = Math.Min(startRow, Rows.Count);

			for (int rowIndex = startRow; rowIndex < Rows.Count; rowIndex++)
			{
				DataGridCell cell = Shared.GetCellByRowColumn(rowIndex, columnIndex);
				if (cell != null)
				{
					// The match is a whole-text ordinal comparison, not a substring search.
					StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
					if (string.Compare(cell.Text, findText, comparison) == 0)
					{
						return rowIndex;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Sets the active cell for the grid
		/// </summary>
		///<param name="rowIndex">Index of the row to activate</param>
		///<param name="columnIndex">Index of the column to activate</param>
		[NewlookMethod]
		public void SetActiveCell(int rowIndex, int columnIndex)
		{
			// Bounds checking.
			rowIndex = Math.Max(rowIndex, 0);
			// The row is clamped to the last row. If the grid is empty this is -1, the cell lookup
			// returns null and the active cell stays unchanged.
			rowIndex = Math.Min(rowIndex, RowCount - 1);
			columnIndex = Math.Max(columnIndex, 0);
			columnIndex = Math.Min(columnIndex, Shared.Columns.Count);
			// Create the new cell only if necessary.
			DataGridCell cell = Shared.GetCellByRowColumn(rowIndex, columnIndex);
			if (cell != null)
			{
				ActiveCell = cell;
			}
		}

		///<summary>
		///Inserts the specified row before the specified row index.
		///</summary>
		///<param name="iRowIndex">Index of the row before which a new blank row should be inserted</param>
		[NewlookMethod]
		public bool InsertRow(int iRowIndex)
		{
			// Bounds checking.
			iRowIndex = Math.Max(iRowIndex, 0);
			// Count is allowed as an index, so a row can be appended at the end.
			iRowIndex = Math.Min(iRowIndex, Shared.Rows.Count);

			if (Shared.Rows.Insert(iRowIndex) == null)
			{
				return false;
			}
			return true;
		}

		///<summary>
		///Deletes the row with the specified index.
		///</summary>
		///<param name="iRowIndex">Index of the row to be deleted</param>
		[NewlookMethod]
		public bool DeleteRow(int iRowIndex)
		{
			if (!Shared.Rows.Remove(iRowIndex))
			{
				return false;
			}
			return true;
		}

		///<summary>
		///Inserts a column before the specified index.
		///</summary>
		///<param name="colIndex">Index of the column before which the column should be inserted</param>
		///<param name="title">The column title, which is used to set the Description of the new column</param>
		///<param name="type">The data type of the column</param>
		[NewlookMethod]
		public bool InsertColumn(int colIndex, string title = "", DataGridCellType type = DataGridCellType.DataGrid_EntryCell)
		{
			colIndex = Math.Max(colIndex, 0);
			// Count is allowed as an index, so a column can be appended.
			colIndex = Math.Min(colIndex, Shared.Columns.Count);
			DataGridColumn column = Shared.Columns.Insert(colIndex, title);
			column.Type = type;

			// Each row gets an empty cell only when columns are shown. Auto-fit is off while
			// filling so widths are not recalculated for each cell.
			if (ShowColumns)
			{
				bool autoFit = AutoFitColumns;
				AutoFitColumns = false;
				for (int rowIndex = 0; rowIndex < Shared.Rows.Count; rowIndex++)
				{
					CreateCell(rowIndex, colIndex, column.Length, string.Empty);
				}
				AutoFitColumns = autoFit;
			}

			return true;
		}

		/// <summary>
		/// Inserts a column at the specified index, populated with the values from the
		/// indicated column from an array
		/// </summary>
		/// <param name="columnIndex">The index of the column to be inserted</param>
		/// <param name="array">The array containing the contents for the new column</param>
		/// <param name="arrayColumnIndex">The column of the array from which to take the column contents</param>
		/// <returns>True if the column is inserted succesfully</returns>
		[NewlookMethod]
		public bool InsertColumnArray(int columnIndex, object array, int arrayColumnIndex)
		{
			// Non-VArray input is converted first. A null or empty array inserts nothing and
			// returns false.
			VArray varray = array as VArray ?? (VArray)Value.Converter.ToValue(array);
			if ((VArray)null == varray || varray.Count == 0)
			{
				return false;
			}

			if (!InsertColumn(columnIndex, string.Empty, DataGridCellType.DataGrid_OutputCell))
			{
				return false;
			}

			DataGridColumn column = Shared.Columns[columnIndex];
			if (column == null)
			{
				return false;
			}

			// The column stays unconfirmed while it is being filled and is confirmed once all
			// values are in.
			column.IsConfirmed = false;

			bool autoFit = AutoFitColumns;
			AutoFitColumns = false;
			for (int arrayRowIndex = 0; arrayRowIndex < varray.Count; arrayRowIndex++)
			{
				Value arrayValue = varray[arrayRowIndex];
				// Array row N fills grid row N. Entries that are not arrays, and null values, are
				// skipped and leave no cell.
				if (arrayValue.IsArray)
				{
					Value columnValue = ((VArray)arrayValue)[arrayColumnIndex];
					if (!columnValue.IsNull)
					{
						string text = (string)columnValue;
						// Length -1 is passed because the cell length is not taken from the column
						// here.
						CreateCell(arrayRowIndex, columnIndex, -1, text);
					}
				}
			}

			column.IsConfirmed = true;
			AutoFitColumns = autoFit;
			return true;
		}

		///<summary>
		///Deletes the column with the specified index.
		///</summary>
		///<param name="iColIndex">Index of the column to be deleted</param>
		[NewlookMethod]
		public bool DeleteColumn(int iColIndex)
		{
			// The unsigned comparison rejects negative indexes and indexes past the end in one
			// test.
			if ((uint)iColIndex >= (uint)Shared.Columns.Count)
			{
				return false;
			}
			Shared.Columns.RemoveAt(iColIndex);
			return true;
		}

		///<summary>
		///Sorts the grid by the contents of the specified column. 
		///<para>A sort order can be specified; otherwise, the host </para>
		///behaviour is emulated to determine sort direction.      
		///</summary>
		/// <param name="iColIndex">Index of the column by which the grid should be sorted</param>
		/// <param name="iSortOrder">1-ascending, 2-descending, 0-toggle between ascending and descending</param>
		[NewlookMethod]
		public bool SortColumn(int iColIndex, int iSortOrder = 0)
		{
			// The sort order is 1 for ascending, 2 for descending and 0 for toggle. Rows listeners
			// are told only when a sort happened.
			bool bSorted = Shared.Rows.Sort(iColIndex, iSortOrder);
			if (bSorted)
			{
				OnPropertyChanged("Rows");
			}
			return bSorted;
		}

		///<summary>
		///Allows writing a new record to the back-end data 
		///<para>source.    </para>
		///</summary>
		[NewlookMethod]
		public bool AddRecord()
		{
			// The record buffer is updated by changes to grid cells - there is no need to call Update() first,
			// as we don't need to write the record to the database immediately.
			return Shared.Database.AddRecord();
		}

		///<summary>
		///Allows marking an existing record in the back-end data 
		///<para>source file for deletion.    </para>
		///</summary>
		///<param name="recordIndex">Index number of the record to be deleted</param>
		[NewlookMethod]
		public bool DeleteRecord(int recordIndex)
		{
			return Shared.Database.DeleteRecord(recordIndex);
		}

		/// <summary>
		/// Binds columns in the grid to fields in a database table.
		/// </summary>
		[NewlookMethod]
		public bool DataBind()
		{
			return DataBind(Screen.IsDesignMode, true);
		}

		/// <summary>
		/// Binds columns in the grid to fields in a database table.
		/// </summary>
		public bool DataBindNoThrow()
		{
			return DataBind(Screen.IsDesignMode, false);
		}

		/// <summary>
		/// loadOnlyColumns binds the column layout without loading records, and design mode uses
		/// this. With throwExceptions false, failures are turned into ErrorMessage.
		/// </summary>
		private bool DataBind(bool loadOnlyColumns, bool throwExceptions = false)
		{
			try
			{
				// We need to unbind here in case the datasource has changed.
				DataUnbind(false);

				// If there is no database connectionstring then we have nothing to bind to.
				if (!HasDatabaseConnectionString || !Screen.IsDataBindingEnabled)
				{
					return false;
				}

				// DataBind is a licenced feature so fail unless the licence supports it.
				if (!LicenseSingleton.License.IsDatabaseSupportAllowed)
				{
					throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.LicenseMissing78);
				}

				// The page size is the number of text lines that fit in the grid height. Example:
				// height 240 with a 16-pixel font gives 15 records.
				if (Layout is IClassicFieldLayout classicFieldLayout)
				{
					// We need the page size so we can only load this many records at a time.
					Shared.Database.PageSize = Height / classicFieldLayout.FontCharHeight;
				}

				Shared.Database.LoadRecord += OnDataSourceLoadRecord;
				Shared.Database.AllRecordsLoaded += OnDataSourceAllRecordsLoaded;
				// Bind the data.
				return Shared.Database.Bind(loadOnlyColumns);
			}
			catch (Exception exception)
			{
				DebugSingleton.Trace("DataBind: " + exception.Message);
				if (throwExceptions)
				{
					// A bare throw rethrows with the original stack. The finally block still
					// refreshes first.
					throw;
				}
				UpdateErrorMessageFromException(exception);
				return false;
			}
			finally
			{
				Refresh();
			}
		}

		/// <summary>
		/// Unbinds columns in the grid from fields in a database table.
		/// </summary>
		[NewlookMethod]
		public bool DataUnbind()
		{
			return DataUnbind(true);
		}

		private bool DataUnbind(bool refresh)
		{
			// The error is cleared and the handlers are detached before unbinding, so no load
			// events reach a grid that is being cleared.
			try
			{
				ErrorMessage = null;
				// Detach the grid row events from the database.
				Shared.Database.LoadRecord -= OnDataSourceLoadRecord;
				Shared.Database.AllRecordsLoaded -= OnDataSourceAllRecordsLoaded;
				// Unbind the users fields.
				Shared.Database.Unbind();
				// Clear the datagrid.
				Shared.Rows.RemoveAll(false);
			}
			finally
			{
				if (refresh)
				{
					Refresh();
				}
			}
			return true;
		}

		public override Field Clone()
		{
			DataGridField cloneField = new DataGridField(Screen, CreateDbNavigator, LoggerFactory);
			cloneField.Copy(this);
			return cloneField;
		}

		public override DisplayCategory DisplayCategory => DisplayCategory.SUBFILE;

		public IDisposable Subscribe(IObserver<IDataTable> observer)
		{
			// The table is created lazily on first subscription.
			if (m_ObservableItem.ObservableValue == null)
			{
				m_ObservableItem.ObservableValue = new DataGridDataTable(this);
			}
			return m_ObservableItem.Subscribe(observer);
		}

		/// <summary>
		/// Gets the default value for Size
		/// </summary>
		internal override Size GetDefaultSize()
		{
			return new Size(240, 120);
		}

		/// <summary>
		/// Live state in Shared and GridOptions is reset before the base clears the stored value.
		/// Rendering is notified after that, so it reads the new defaults.
		/// </summary>
		protected override void ResetPropertyValue(PropertyMetaInfo propertyMetaInfo)
		{
			switch ((DataGridPropertyCodes)propertyMetaInfo.PropertyCode)
			{
				case DataGridPropertyCodes.ShowCaption:
					Shared.ShowCaption = ShowCaptionDefault;
					break;
				case DataGridPropertyCodes.AutoFitColumns:
					Shared.Columns.IsAutoFit = AutoFitColumnsDefault;
					break;
				case DataGridPropertyCodes.OptionColumn:
					Shared.OptionColumn = (string)GetDefaultValue(propertyMetaInfo);
					break;
				case DataGridPropertyCodes.FoldCount:
					Shared.Subfile.FoldCount = (int)GetDefaultValue(propertyMetaInfo);
					break;
			}

			switch ((FieldPropertyCodes)propertyMetaInfo.PropertyCode)
			{
				case FieldPropertyCodes.GridOptions:
					GridOptions.ReplaceOptions(string.Empty);
					break;
				case FieldPropertyCodes.DefaultOption:
					GridOptions.SetDefaultOption(DefaultOptionDefault, false);
					break;
				case FieldPropertyCodes.BackColorRepeat:
					Shared.RowColorRepeat = (int)GetDefaultValue(propertyMetaInfo);
					break;
			}

			base.ResetPropertyValue(propertyMetaInfo);

			switch ((FieldPropertyCodes)propertyMetaInfo.PropertyCode)
			{
				case FieldPropertyCodes.HeadingBackColor:
				case FieldPropertyCodes.EntryBackColor:
				case FieldPropertyCodes.DataBackColor:
				case FieldPropertyCodes.DataAltBackColor:
					Rows.TriggerPropertyChangedInRows("BackColor");
					Rows.TriggerPropertyChangedInCells("BackColor");
					break;
				case FieldPropertyCodes.HeadingForeColor:
				case FieldPropertyCodes.EntryForeColor:
				case FieldPropertyCodes.DataForeColor:
				case FieldPropertyCodes.DataAltForeColor:
					Rows.TriggerPropertyChangedInCells("ForeColor");
					break;
				case FieldPropertyCodes.BackColorRepeat:
					Rows.ReIndexRequired = true;
					break;
			}

			// Layout properties need a full rebuild after reset.
			switch ((DataGridPropertyCodes)propertyMetaInfo.PropertyCode)
			{
				case DataGridPropertyCodes.ShowColumns:
				case DataGridPropertyCodes.FoldCount:
					RecreateDataGrid();
					break;
			}
		}

		public void CreateOpenAccessDataSource()
		{
			// No Open Access data source is created in emulator mode or when the screen data is
			// not job data.
			if (Screen.HostScreen.IsEmulatorMode)
			{
				return;
			}

			if (!(Screen.ScreenData is JobData jobData))
			{
				return;
			}

			// The subfile is found by the field's link, or by its name on generated Open Access
			// screens.
			string subfileName = HostField.GetText(FieldPropertyCodes.Link, string.Empty);
			if (Screen.OA.IsGenerated)
			{
				subfileName = HostField.GetText(FieldPropertyCodes.Name, string.Empty);
			}

			Subfile subfile = jobData.FindSubfile(subfileName);
			// At design time only the scroll flag is taken from the subfile. No data source is
			// created and no records are requested.
			if (Screen.IsDesignMode)
			{
				if (subfile != null)
				{
					IsScrollable = subfile.IsScrollable;
				}
				return;
			}
			if (subfile != null)
			{
				CheckForHiddenColumnsToPopulate(subfile);

				// A data source is needed only if the subfile scrolls or hidden columns must be
				// filled. The hidden-column list must therefore be built first.
				if (subfile.IsScrollable
					|| subfile.HiddenColumnsToPopulate().Count != 0)
				{
					CreateOpenAccessDataSource(subfile);
				}

				if (subfile.InitialRecordToShow >= 0)
				{
					// The initial row is the grid row index, which is the header rows plus the
					// record offset from the subfile's first record. Example: 2 headers,
					// InitialRecordToShow 30, FirstRecord 20 gives row 12.
					int row = HeaderRowCount + (subfile.InitialRecordToShow - subfile.FirstRecord);
					InitialRow = new DataGridInitialRow(row, subfile.ShouldSetCursorOnInitialRecord, subfile.ShouldPositionInitialRecordAtTop);
				}
			}
		}

		public void CreateOpenAccessDataSource(Subfile subfile)
		{
			// A negative RecordCount means the total is unknown, so MaxRows is left alone. Each
			// record occupies FoldSize grid rows. Example: 1 header row and 10 records with
			// FoldSize 2 gives 21.
			if (subfile.RecordCount >= 0)
			{
				Shared.Rows.MaxRows = HeaderRowCount + (subfile.RecordCount * subfile.FoldSize);
			}
			if (subfile.InitialRowData.Count > 0)
			{
				LoadSubfileRows(subfile, subfile.InitialRowData);
			}

			// A non-scrollable subfile holds only what is on screen, so the block size becomes the
			// data rows already present. This value is also written back to the BlockSize
			// property.
			if (!subfile.IsScrollable)
			{
				BlockSize = Rows.Count - HeaderRowCount;
			}
			// This must happen after the initial rows are loaded, because BlockSize above depends
			// on Rows.Count.
			OpenAccessDataSource dataSource = new OpenAccessDataSource(subfile, BlockSize, LoadAllRecords, RuntimeEnvironment.Dispatcher, LoggerFactory);
			if (IsAsync)
			{
				// Async clients process requests in the background. Sync clients only need events
				// enabled.
				dataSource.StartAsyncProcessing(CancellationToken.None);
			}
			else
			{
				Screen.IsEventsEnabled = true;
			}

			dataSource.ApplyExtraSubfileCells += OnDataSourceApplyExtraSubfileCells;
			dataSource.AllRecordsLoaded += OnDataSourceAllRecordsLoaded;

			// size is the number of data records already present, that is the rows beyond the
			// header rows.
			int size = Rows.Count - HeadRows;
			// A trailing null row is a placeholder, not a loaded record, so it is taken out of the
			// count.
			if (Rows.LastOrDefault() == null)
			{
				size--; // we just loaded the last cell (e.g. we're at the far right of a wide subfile) 
			}
			// Don't request more than would fill up the screen.
			int requestSize = BlockSize - size;
			// Don't request past the end of the data.
			if (subfile.LastRecord > 0)
			{
				// When the last record number is known, the request is capped at LastRecord - size
				// + 1 and never falls below zero. Example: LastRecord 14 with 12 loaded allows at
				// most 3 (records 12..14, zero-based).
				requestSize = Math.Max(0, Math.Min(requestSize, subfile.LastRecord - size + 1));
			}

			// Hidden columns must be filled for every record, so the request is widened to cover
			// the records already shown as well.
			if (subfile.HiddenColumnsToPopulate().Count != 0)
			{
				if (subfile.IsScrollable)
				{
					// For a scrollable subfile the request restarts at record 0 and grows by the
					// records already loaded.
					requestSize += size;
					size = 0;
				}
				else
				{
					// For a non-scrollable subfile, the existing rows are re-requested starting at
					// the subfile's first record.
					size = subfile.FirstRecord;
					requestSize = Rows.Count - HeadRows;
				}
			}

			// If the initial record to show would not be reached by this request, the page that
			// holds it is loaded instead. Example: InitialRecordToShow 45 with BlockSize 20 gives
			// page 2, starting at record 40, for 20 records. The BlockSize > 0 test guards the
			// division.
			if (size + requestSize <= subfile.InitialRecordToShow && BlockSize > 0)
			{
				int page = subfile.InitialRecordToShow / BlockSize;
				dataSource.ActivePage = page;
				size = page * BlockSize;
				requestSize = BlockSize;
			}
			if (requestSize > 0)
			{
				dataSource.Request(size, requestSize);
			}
			// In async mode with a known record count, null placeholder rows are appended until
			// the grid has one row per record. The full extent then exists before the data
			// arrives.
			if (IsAsync && subfile.LastRecord > 0)
			{
				while (Rows.Count < HeaderRowCount + subfile.RecordCount)
				{
					Rows.Add(null);
				}
			}
			IsScrollable = subfile.IsScrollable;

			// Synchronous screens keep the data source only when not all records are loaded (needed for the vertical scroll bar).
			if (IsAsync || !dataSource.LoadAllRecords)
			{
				OpenAccessDataSource = dataSource;
			}
			else
			{
				dataSource.Dispose();
			}
		}

		private void DestroyOpenAccessDataSource()
		{
			if (OpenAccessDataSource == null)
			{
				return;
			}

			// Handlers are detached before disposal, then the grid is emptied so no rows from the
			// old source stay.
			OpenAccessDataSource.ApplyExtraSubfileCells -= OnDataSourceApplyExtraSubfileCells;
			OpenAccessDataSource.AllRecordsLoaded -= OnDataSourceAllRecordsLoaded;
			OpenAccessDataSource.Dispose();
			OpenAccessDataSource = null;

			Shared.Columns.Clear();
			Shared.Rows.Clear();
		}

		private void CheckForHiddenColumnsToPopulate(Subfile subfile)
		{
			// A screen without an id fills no hidden columns.
			if (Screen.ScreenID != null)
			{
				// Only named, visible host fields qualify, and a grid column must already exist
				// for them. Hidden grid columns qualify only when PopulateHidden is set.
				foreach (RecordFormatField field in subfile.RecordFormat.Fields)
				{
					if (!string.IsNullOrEmpty(field.Name) && Usage.Enabled == field.Usage) // "Enabled" means visible/NOT dspatr(pr)
					{
						DataGridColumn column = Shared.Columns.FindByName(field.Name);
						if (column != null)
						{
							if (column.Visible || column.PopulateHidden)
							{
								subfile.AddHiddenColumnToPopulate(field.Name);
							}
						}
					}
				}
			}
		}
		#endregion

		#region Virtual and Override methods...
		public override object GetPropertyValue(string propertyName, int[] index)
		{
			if (Shared == null)
			{
				return null;
			}
			if (!TryGetPropertyMetaInfo(propertyName, out PropertyMetaInfo propertyMetaInfo))
			{
				return null;
			}
			short propertyCode = (short)propertyMetaInfo.PropertyCode;
			switch (propertyCode)
			{
				case (short)FieldPropertyCodes.ColCount:
					// With no index ColCount is the column count. With one index it is that row's
					// cell count, where a null row counts as 0 and an out-of-range row gives null.
					if (index == null || index.Length == 0)
					{
						return ConvertValue(propertyMetaInfo, Shared.Columns.Count);
					}
					if (index.Length == 1)
					{
						int rowIndex = index[0];
						if (rowIndex < 0 || rowIndex >= Shared.Rows.Count)
						{
							return null;
						}
						DataGridRow row = Shared.Rows[rowIndex];
						int cellCount = 0;
						if (row != null)
						{
							cellCount = row.Count;
						}
						return ConvertValue(propertyMetaInfo, cellCount);
					}
					break;
				case (short)FieldPropertyCodes.Cell:
					{
						if (index == null || index.Length != 2)
						{
							return null;
						}
						// Cell uses a row and cell position within the row, not a column index.
						DataGridCell cell = Shared.GetCellByRowCell(index[0], index[1]);
						if (cell == null)
						{
							return null;
						}
						return ConvertValue(propertyMetaInfo, cell.Text);
					}
				case (short)DataGridPropertyCodes.Cells:
					{
						if (index == null || index.Length != 2)
						{
							return null;
						}
						DataGridCell cell = Shared.GetCellByRowCell(index[0], index[1]);
						if (cell != null)
						{
							return cell;
						}
						// A missing cell falls through to the base lookup.
						break;
					}
				case (short)DataGridPropertyCodes.Rows:
					{
						if (index == null || index.Length != 1)
						{
							return null;
						}
						DataGridRow row = Shared.Rows[index[0]];
						if (row != null)
						{
							return row;
						}
						break;
					}
				case (short)DataGridPropertyCodes.Columns:
					{
						if (index == null || index.Length != 1)
						{
							return null;
						}
						DataGridColumn column = Shared.Columns[index[0]];
						if (column != null)
						{
							return column;
						}
						break;
					}
			}
			return base.GetPropertyValue(propertyName, index);
		}

		public override void SetPropertyValue(string propertyName, int[] index, object _value)
		{
			if (Shared == null)
			{
				return;
			}
			if (!TryGetPropertyMetaInfo(propertyName, out PropertyMetaInfo propertyMetaInfo))
			{
				return;
			}
			short propertyCode = (short)propertyMetaInfo.PropertyCode;
			Value value = Value.Converter.ToValue(_value);
			if (propertyCode == (short)FieldPropertyCodes.Cell)
			{
				if (index == null || index.Length != 2)
				{
					return;
				}
				DataGridCell cell = Shared.GetCellByRowCell(index[0], index[1]);
				if (cell == null)
				{
					return;
				}
				string text = (string)value;
				// Text too long for a cell with a positive length is cut to the cell length.
				// Example: length 5, "1234567" right-aligned gives "34567", otherwise "12345".
				if (!string.IsNullOrEmpty(text) && text.Length > cell.Length && cell.Length > 0)
				{
					// Keep the right-most characters for right-aligned cells.
					text = cell.Alignment == DataGridAlignment.Right ? text.Substring(text.Length - cell.Length, cell.Length) : text.Substring(0, cell.Length);
				}
				cell.Text = text;
				return;
			}
			base.SetPropertyValue(propertyName, index, _value);
		}

		protected internal override void PersistProperties(bool isCopying)
		{
			// The columns are saved to XmlData after the base persists, so the column layout is
			// written too.
			base.PersistProperties(isCopying);
			XmlData = SaveColumnsToXml(isCopying);
		}

		public void SetOptionsProperty(string value)
		{
			SetText(FieldPropertyCodes.GridOptions, value);
		}

		/// <summary>
		/// Calculated option text is evaluated here. Appended results add to the live options and
		/// replaced results swap them. The stored text is then set to the resulting option list.
		/// </summary>
		protected override bool CalculateProperties(CalculatePropertyHelper helper)
		{
			string options = GetText(FieldPropertyCodes.GridOptions, string.Empty);
			if (!string.IsNullOrEmpty(options))
			{
				CalculatePropertyOptions calculateOptions = new CalculatePropertyOptions
				{
					AllowAppend = true,
					CalculatedPropertyCallback = (propertyMetaInfo, value, append) =>
					{
						if (append)
						{
							GridOptions.AppendOptions(value.ToString());
						}
						else
						{
							GridOptions.ReplaceOptions(value.ToString());
						}
						SetText(FieldPropertyCodes.GridOptions, ActiveOptions);
					}
				};
				// If no calculation took place and the live options differ from the stored text,
				// the stored text is parsed directly.
				if (!helper.CalculateProperty((int)FieldPropertyCodes.GridOptions, calculateOptions) && string.CompareOrdinal(ActiveOptions, options) != 0)
				{
					GridOptions.ReplaceOptions(options);
				}
			}
			return base.CalculateProperties(helper);
		}

		private bool HasDatabaseConnectionString => !string.IsNullOrEmpty(ConnectionString) && !string.IsNullOrEmpty(Source);

		private bool HasDataSource
		{
			get
			{
				if (OpenAccessDataSource != null)
				{
					return true;
				}
				return HasDatabaseConnectionString;
			}
		}

		public DataGridCell CreateCell(int rowIndex, int columnIndex, int length, string text)
		{
			// A missing row is inserted at that index. An unknown column throws.
			DataGridRow row = Rows.Get(rowIndex) ?? Shared.Rows.Insert(rowIndex);
			DataGridColumn column = Columns[columnIndex];
			if (column == null)
			{
				throw new NewlookRuntimeException();
			}
			return Shared.CreateCell(row, column, length, text);
		}

		private Value GetContents()
		{
			VArray contents = new VArray();
			if (Shared != null)
			{
				for (int rowCount = Shared.Rows.Count, rowIndex = 0; rowIndex < rowCount; rowIndex++)
				{
					VArray rowContents = new VArray();
					DataGridRow row = Shared.Rows[rowIndex];
					if (row == null)
					{
						continue;
					}
					// With columns shown, values are ordered by column with "" for missing cells.
					// Otherwise the row's cells are listed in order. Null rows and empty rows are
					// skipped and leave gaps.
					if (ShowColumns)
					{
						int columnCount = Columns.Count;
						if (columnCount == 0)
						{
							continue;
						}
						for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
						{
							DataGridColumn column = Columns[columnIndex];
							DataGridCell cell = row.FindCellByColumnID(column.ColumnID);
							string text = string.Empty;
							if (cell != null)
							{
								text = cell.Text;
							}
							rowContents[columnIndex] = new Value(text);
						}
					}
					else
					{
						int cellCount = row.Count;
						if (cellCount == 0)
						{
							continue;
						}
						for (int cellIndex = 0; cellIndex < cellCount; cellIndex++)
						{
							rowContents[cellIndex] = new Value(row[cellIndex].Text);
						}
					}
					contents[rowIndex] = new Value(rowContents);
				}
			}
			return new Value(contents);
		}

		public Value? GetVariableValue()
		{
			return GetContents();
		}

		public void UpdateVariableValue(Value value)
		{
		}

		public override void UpdateHostCursorPosition()
		{
			// Added grids have no host cells behind them, so no host cursor is moved for them.
			if (IsAdded)
			{
				return;
			}
			if (ActiveCell != null)
			{
				int hostRow = ActiveCell.HostRow;
				int hostColumn = ActiveCell.HostColumn;
				if (hostRow < 0 || hostColumn < 0)
				{
					return;
				}
				// The host presentation space is row-major, so the linear cursor position is row *
				// PsCols + column. Example: row 3, column 10 on an 80-column screen gives 250.
				int cursorPosition = hostRow * Screen.PsCols + hostColumn;
				// The upper bound allows PsRows * PsCols itself, one past the last cell, so that
				// value is passed through as well.
				if (cursorPosition >= 0 && cursorPosition <= Screen.PsRows * Screen.PsCols)
				{
					Screen.HostScreen.CursorPosition = cursorPosition;
				}
				HostField hostField = Screen.HostScreen.FindField(hostRow, hostColumn);
				if (hostField == null)
				{
					return;
				}
				int subfileRow = hostField.OA.SubfileRow;
				if (subfileRow >= 0)
				{
					// CursorRRN is updated only when the host field under the cursor carries a
					// subfile row (>= 0). Header and non-subfile fields leave the previous RRN in
					// place.
					Screen.HostScreen.CursorRRN = subfileRow;
				}
				if (Screen.IsOpenAccessScreen && !Screen.IsEmulatorMode)
				{
					// Map the unfolded cursor position back onto the folded host rows.
					if (Screen.ScreenData is JobData jobData && FoldCount > 1 && !jobData.IsFolded)
					{
						// Worked example with HostRow 5, HeadRows 1, subfileRow 2, FoldCount 2 and
						// PsCols 80. The first data row is 6 and the folded row is 8. Each record
						// spans 160 positions, so the record starts at 6*80 + 2*160 = 800. A
						// cursor at 815 gives an offset of 15, and the new position is 8*80 + 15 =
						// 655.
						int firstDataRow = HostRow + HeadRows;
						int foldedRow = firstDataRow + subfileRow;
						int recordSize = FoldCount * Screen.PsCols;
						int recordStart = firstDataRow * Screen.PsCols + subfileRow * recordSize;
						int columnOffset = cursorPosition - recordStart;
						// Clamping to PsCols - 1 keeps a cursor that sat on the second or later
						// line of a record on the single folded row. Without it the position would
						// spill onto the next row.
						columnOffset = Math.Min(columnOffset, Screen.PsCols - 1);
						cursorPosition = foldedRow * Screen.PsCols + columnOffset;
						if (cursorPosition >= 0 && cursorPosition <= Screen.PsRows * Screen.PsCols)
						{
							Screen.HostScreen.CursorPosition = cursorPosition;
						}
					}
				}
				// When an active cell exists the base positioning is skipped entirely, even if the
				// cell had no host coordinates.
				return;
			}
			base.UpdateHostCursorPosition();
		}

		/// <summary>
		/// The order matters: options, then clearing and the XML columns, then cells, then the
		/// default option and marker. The data source is created only once the grid exists.
		/// </summary>
		internal override void Create()
		{
			base.Create();

			if (Layout is IClassicFieldLayout classicFieldLayout)
			{
				Shared.DefaultCharWidth = classicFieldLayout.FontCharAvgWidth;
			}
			LoadSubfileOptions();
			PrepareGrid();
			LoadAllCells();
			FinalizeGrid();

			// It's important that we create the data source after the grid is setup.
			CreateOpenAccessDataSource();

			if (HasDatabaseConnectionString)
			{
				DataBindNoThrow();
			}

			Rows.ReIndexRequired = true;

			// There must have been an observation before this so update here.
			if (m_ObservableItem.ObservableValue != null)
			{
				Refresh();
			}
		}

		private void LoadSubfileOptions()
		{
			// Choice fields linked to this grid's host field add their values and descriptions to
			// the context menu.
			Screen.HostScreen.Fields.Where(hostField => hostField.Link == HostField && hostField.Class == FieldClass.Choices).
				ForEach(hostField => GridOptions.Add(hostField.ChoiceValues, hostField.ChoiceDescriptions));
		}

		private DataGridCell GetCell(int row, int cell)
		{
			return Shared.GetCellByRowCell(row, cell);
		}

		/// <summary>
		/// Prepares the grid to have its cells generated.
		/// </summary>
		private void PrepareGrid()
		{
			// The fold count is read first because splitting headers and unfolding depend on it.
			Shared.Subfile.FoldCount = GetShort((ushort)DataGridPropertyCodes.FoldCount, (short)1);
			Shared.IsReadOnly = (bool)this["ReadOnly"];
			Shared.DecimalSymbol = Screen.DecimalSymbol;
			Shared.TriStateCheckBoxes = Screen.Repository.CheckFields.UseTriState;
			Shared.ShowCaption = (bool)this["ShowCaption", ShowCaptionDefault];
			Shared.CaptionText = (string)this["CaptionText"];
			Shared.Columns.IsAutoFit = (bool)this["AutoFitColumns", AutoFitColumnsDefault];
			Shared.RowColorRepeat = (int)this["BackColorRepeat"];

			// Rows and columns are cleared before XML loading, so a rebuild starts from nothing.
			Shared.Rows.RemoveAll(true);
			Shared.Columns.Clear();

			// Do an initial assumption that this grid will be neatly aligned.
			Shared.Columns.IsNeatlyAligned = true;

			// Load properties from XML-format storage.
			LoadColumnsFromXml(XmlData, false);
		}
		/// <summary>
		/// Adds all the rows and columns to the grid.
		/// We only add columns if they are listed in the columns collection. If we populate the grid with all columns then the grid becomes too busy and impossible to navigate.
		/// </summary>
		private void LoadAllCells()
		{
			// We only add columns if they are listed in the columns collection.
			// If we populate the grid with all columns then the grid becomes too busy and impossible to navigate.

			// Show columns defaults to True if the grid was automatically created.
			if (!(bool)this["ShowColumns", ShowColumnsDefault])
			{
				Shared.Columns.IsNeatlyAligned = false;
			}

			// Add all cells within the subfile area.
			foreach (Field field in EnumerateSubfileCells())
			{
				// Create the cells within HostFields, for example by creating hidden columns
				field.Create();
				Screen.SetMade(field);
			}

			// Add all subfile heading fields.
			foreach (Field field in EnumerateSubfileHeaders())
			{
				// Create the cells within HostFields, for example by creating hidden columns
				field.Create();
				Screen.SetMade(field);
			}
			CheckIfNeatlyAligned();

			// Explicitly set OptionColumn now in case columns were not auto-aligned
			Shared.OptionColumn = GetText(DataGridPropertyCodes.OptionColumn, string.Empty);

			// Empty columns which ARE part of the grid aren't displayed at runtime.
			if (ShowColumns)
			{
				Shared.Columns.HideEmptyColumns();
				Shared.Columns.HideOptionColumn();
			}

			// Rows are unfolded after all cells are placed, and before the row model is built.
			if (Shared.Subfile.FoldCount > 1)
			{
				Shared.Subfile.UnfoldRows();
			}

			// Cell creation is complete and the data grid object model needs to be updated.
			Shared.Rows.CreateAllRows();
		}
		/// <summary>
		/// Enumerates subfile cells, which are created according to the field template information 
		/// for this datagrid - specifically, the fact that this field has an Underline of False and a 
		/// background colour of Black, whereas any cells in the Columns collection have at least an 
		/// Underline of True or a BackColor other than Black.
		/// </summary>
		private IEnumerable<Field> EnumerateSubfileCells()
		{
			// Only fields after the grid's own field are scanned. Zapped fields are skipped.
			for (int i = HostField.Index + 1; i < Screen.FieldCount; i++)
			{
				Field field = Screen[i];
				if (ReferenceEquals(field.Link, this) && field.HostField.Is(FieldClass.SubfileCell) && !field.HostField.IsZapped)
				{
					yield return field;
				}
			}
		}
		/// <summary>
		/// Enumerates subfile headings.
		/// </summary>
		private IEnumerable<Field> EnumerateSubfileHeaders()
		{
			// Indicate whether the header should be split into individual columns
			bool bSplitHeaders = CalculateSplitHeaders();

			for (int i = HostField.Index + 1; i < Screen.FieldCount; i++)
			{
				Field field = Screen[i];
				if (ReferenceEquals(field.Link, this) && field.HostField.Is(FieldClass.SubfileHeading) && !field.HostField.IsZapped)
				{
					if (bSplitHeaders)
					{
						Shared.Subfile.SplitHeader(field);
					}
					yield return field;
				}
			}
		}

		/// <summary>
		/// Indicates whether all the columns should be split using the itemized headings.
		/// </summary>
		private bool CalculateSplitHeaders()
		{
			// If it's not a host subfile screen, then we can preset to split the headings
			// But only if ShowColumns is set
			// any smartform added datagrid - if we always split the heading into columns we ensure that 
			//            the column ids are always consistent with each other if a RECNO$ heading is added later
			//            e.g. if we had a SmartForm Button option to increase the width of the first column then this 
			//            moves to a higher column id (because the RECNO$ column gets added later) and the grid options 
			//            and Rows property for example are no longer consistent with the column properties
			//			  e.g. screens/7.43_smartform_grid_column_consistency
			bool bSplit = !HostField.IsAdded;

			if (Shared.Subfile.FoldCount > 1)
			{
				// Folding the text doesn't work so well with the field-level headings
				bSplit = false;
			}

			if (bSplit)
			{
				// We have to detect what the header is going to look like. 
				// In V4L2P2, headers appear above the subfile items.
				// If the first data field begins at row 3 and the headings are composed of 1 or 2 rows, 
				// then the headings are probably ours and not the host systems.
				int startrow = HostField.Index + 1, endrow;

				// Scan the startrow for a host field (other than a heading itself)
				for (; startrow < Screen.FieldCount; startrow++)
				{
					Field field = Screen[startrow];
					if (!field.HostField.IsZapped && !field.HostField.IsPadding(FieldClass.SubfileHeading))
					{
						break;
					}
				}

				// Scan the endrow for a host field (other than a heading itself)
				endrow = Screen.HostScreen.RowLast(HostField.Row);
				for (; endrow > startrow; endrow--)
				{
					Field field = Screen[endrow];
					if (!field.HostField.IsZapped && !field.HostField.IsPadding(FieldClass.SubfileHeading))
					{
						break;
					}
				}

				// We have to check that the attributes of the itemized headings are the same
				for (int headingIndex = startrow; headingIndex < endrow; headingIndex++)
				{
					Field heading = Screen[headingIndex];
					if (ReferenceEquals(heading.Link, this) && heading.HostField.Is(FieldClass.SubfileHeading))
					{
						Field nextheading = Screen[headingIndex + 1];
						// Adjacent headings on one row must share underline and colour. Any
						// mismatch means the host headings are not itemised, so they are not
						// split.
						if (heading.HostField.Row == nextheading.HostField.Row)
						{
							if (heading.HostField.HostAttribute.IsUnderlined != nextheading.HostField.HostAttribute.IsUnderlined || heading.HostField.HostAttribute.Color != nextheading.HostField.HostAttribute.Color)
							{
								bSplit = false;
								break;
							}
						}
					}
				}
			}

			if (bSplit)
			{
				// But only if ShowColumns is set
				if (!GetBoolean(DataGridPropertyCodes.ShowColumns, true))
				{
					bSplit = false;
				}
				else if (!HostField.IsAdded && !Screen.Repository.Subfiles.AutoDetectColumns)
				{
					bSplit = false;
				}
			}
			return bSplit;
		}

		/// <summary>
		/// Sets the grid's default option and subfile marker, and aligns
		/// controls with the grid columns.
		/// </summary>
		private void FinalizeGrid()
		{
			// An unset default option takes the derived default without marking it explicit.
			if (!IsSet(FieldPropertyCodes.DefaultOption))
			{
				GridOptions.SetDefaultOption(DefaultOptionDefault, false);
			}
			else
			{
				GridOptions.SetDefaultOption(GetText(FieldPropertyCodes.DefaultOption, string.Empty), true);
			}
			SetText(FieldPropertyCodes.Marker, Shared.Subfile.FindMarker());


			GuessColumnFilterFields();
		}

		private void RecreateDataGrid()
		{
			// The scope marks every property as changed for one rebuild, instead of notifying per
			// step.
			using (new ScopeEverythingChanged(this))
			{
				PrepareGrid();
				LoadAllCells();
				FinalizeGrid();

				if (HasDatabaseConnectionString)
				{
					DataBindNoThrow();
				}
				Rows.ReIndexRequired = true;
			}
		}
		/// <summary>
		/// Loads the columns collection from an XML-format string
		/// </summary>
		private void LoadColumnsFromXml(string strXml, bool deserializeInProgress)
		{
			// Load OpenAccess properties during this method so we don't have to care about the timing information
			if (!deserializeInProgress)
			{
				// Open Access subfile XML is loaded before the stored XML, so stored column
				// settings override it.
				GetOpenAccessSubfileProperties();
			}
			LoadColumnsFromXmlPrivate(strXml, deserializeInProgress);
			// Generated forms always get a hidden column 0 named SFLOPT_. Column ids then stay
			// consistent with the host option field.
			if (Screen.IsGeneratedForm)
			{
				DataGridColumn recnoColumn = Shared.Columns.FindByColumnId(0);
				if (recnoColumn == null)
				{
					// Used to be disabled
					recnoColumn = new DataGridColumn(Shared, 0, string.Empty)
					{
						Name = "SFLOPT_",
						Type = DataGridCellType.DataGrid_EntryCell,
						IsConfirmed = true,
						Visible = false,
						Width = 0,
						Length = 10
					};
					Shared.Columns.Insert(0, recnoColumn);
				}
			}
		}

		/// <summary>
		/// Loads the columns collection from an XML-format string
		/// </summary>
		private void LoadColumnsFromXmlPrivate(string strXml, bool deserializeInProgress)
		{
			if (string.IsNullOrEmpty(strXml))
			{
				return;
			}

			XmlDocument xmlDoc = new XmlDocument();
			// A null resolver stops the document from fetching external entities.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(strXml);
			XmlNode childrenNodes = xmlDoc.SelectSingleNode("DataGrid/Columns");
			if (childrenNodes == null)
			{
				throw new NewlookRuntimeException();
			}
			int countNodes = childrenNodes.ChildNodes.Count;
			int iColumn = 0;
			for (int i = 0; i < countNodes; i++)
			{
				XmlNode childNode = childrenNodes.ChildNodes[i];
				if (childNode == null)
				{
					throw new NewlookRuntimeException();
				}
				// Columns on added grids are always confirmed. Otherwise "confirm" defaults to
				// true when missing.
				bool isConfirmed = IsAdded || childNode.AttributeAsBool("confirm", "-1");

				// XmlData property contains the column ID which should be unique, and also column Name, which should be used to get a value for FriendlyName.
				int columnId = childNode.AttributeAsInt("column", "0");
				string sName = childNode.AttributeAsString("name", null);

				// An entry with id 0 and no name is ignored.
				if (columnId != 0 || !string.IsNullOrEmpty(sName))
				{
					DataGridColumn dataGridColumn = Shared.Columns.FindByColumnId(columnId);
					if (dataGridColumn == null)
					{
						// Outside deserialisation, unconfirmed columns that do not exist yet are
						// not created.
						if (!deserializeInProgress && !isConfirmed)
						{
							continue;
						}
						dataGridColumn = new DataGridColumn(Shared, columnId, string.Empty);
						Shared.Columns.Insert(iColumn, dataGridColumn);
					}
					else
					{
						// Existing columns are moved to the XML order. iColumn counts only the
						// entries that were applied.
						if (iColumn != dataGridColumn.Index && iColumn < Shared.Columns.Count)
						{
							Shared.Columns.Move(dataGridColumn.Index, iColumn);
						}
					}
					dataGridColumn.IsConfirmed = isConfirmed;
					iColumn++;
					dataGridColumn.Deserialize(childNode);
				}
			}
		}

		/// <summary>
		/// Saves the columns collection to an XML-format string
		/// </summary>
		private string SaveColumnsToXml(bool isCopying)
		{
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode rootNode = xmlDoc.CreateElement("DataGrid");
			xmlDoc.AppendChild(rootNode);
			XmlNode childrenNodes = xmlDoc.CreateElement("Columns");
			rootNode.AppendChild(childrenNodes);
			foreach (DataGridColumn dataGridColumn in Columns)
			{
				XmlElement childNode = xmlDoc.CreateElement("Column");
				childrenNodes.AppendChild(childNode);
				dataGridColumn.Serialize(childNode, isCopying);
			}
			return xmlDoc.OuterXml;
		}

		private void GetOpenAccessSubfileProperties()
		{
			if (!Screen.IsOpenAccessScreen || Screen.IsGeneratedForm)
			{
				return;
			}

			if (string.IsNullOrEmpty(HostField.OA.RecordFormat))
			{
				return;
			}

			if (!string.IsNullOrEmpty(HostField.OA.SubfileXml))
			{
				// We use the xml to populate the columns properties, if present.
				LoadColumnsFromXmlPrivate(HostField.OA.SubfileXml, true);
			}

			// A stored fold count overrides the one in Open Access.
			int foldCount = GetShort(DataGridPropertyCodes.FoldCount, (short)HostField.OA.FoldCount);
			Shared.Subfile.FoldCount = foldCount;
		}
		#endregion

		#region Member event handlers is where we perform certain event operations...
		/// <summary>
		/// Handles the ApplyExtraSubfileCells event of the Screen 
		/// </summary>
		/// <remarks>
		/// Raised from the OpenAccess thread 
		/// </remarks>
		private void OnDataSourceApplyExtraSubfileCells(OpenAccessDataSource dataSource, RequestedRows requestedRows)
		{
			// We don't need to worry about updating the openlook record buffer here
			// as that is already taken care of by the OpenAccess.HandleNewRecordData 
			// that is raised from OpenAccess.Poll (and the SubfileCell controls take 
			// their values from the record buffer, rather than the host screen itself). 
			LoadSubfileRows(dataSource.Subfile, requestedRows.Rows);
		}

		private void LoadSubfileRows(Subfile subfile, IReadOnlyCollection<RecordFormatData> requestedRows)
		{
			Shared.Subfile.LoadCells(subfile, requestedRows);
			// In async mode with an unknown end of data, one trailing null row is kept as a
			// placeholder for more data. An empty batch removes the placeholder, which marks the
			// end. A non-empty batch adds a new placeholder if the last row is now filled.
			if (IsAsync && subfile.LastRecord < 0 && RowCount > 0)
			{
				DataGridRow row = Rows.Get(RowCount - 1);
				if (requestedRows.Count == 0)
				{
					if (row == null)
					{
						Rows.Remove(RowCount - 1);
					}
					return;
				}
				if (row != null)
				{
					Rows.Add(null);
				}
			}
			// Rows are reindexed after every load so that row numbers and alternating colours
			// follow the new rows.
			Rows.ReIndexRequired = true;
			Rows.Reindex();
		}

		/// <summary>
		/// Requests more records from the OpenAccess data source, starting at the given row.
		/// </summary>
		public void RequestMoreData(int fromRowIndex)
		{
			if (OpenAccessDataSource == null)
			{
				return;
			}
			// Grid rows include the header rows, so the record index is the row index less the
			// header count.
			int recordIndex = fromRowIndex - HeaderRowCount;

			int requestSize = BlockSize;

			// Don't request past the end of the data.
			if (OpenAccessDataSource.Subfile.LastRecord > 0)
			{
				// The request is capped at the known last record. Example: LastRecord 99 with
				// recordIndex 95 gives at most 5.
				requestSize = Math.Min(requestSize, OpenAccessDataSource.Subfile.LastRecord - recordIndex + 1);
			}

			// Reduce size of chunk to minimal number of rows not already loaded
			for (int rowOffset = 1; rowOffset < requestSize; rowOffset++)
			{
				int loadedRowIndex = HeaderRowCount + recordIndex + rowOffset;
				DataGridRow dataGridRow = Rows.Get(loadedRowIndex);
				if (dataGridRow != null)
				{
					requestSize = rowOffset;
					break;
				}
			}

			OpenAccessDataSource.Request(recordIndex, requestSize);
		}

		/// <summary>
		/// Occurs when an external data source record has just been loaded into the grid cells.
		/// </summary>
		/// <param name="recordNumber">Number of the data source record which was just loaded</param>
		private void OnDataSourceLoadRecord(int recordNumber)
		{
			// The percentage is based on records loaded so far and capped at 100. Example: record
			// 49 of MaxRows 200 gives 25. It is -1 when MaxRows is unknown (0 or less).
			LoadedPercent = Rows.MaxRows > 0 ? (Math.Min(100, ((recordNumber + 1) * 100) / Rows.MaxRows)) : -1;
			TriggerEvent("OnLoadRecord", OnLoadRecord);
		}

		private void OnDataSourceAllRecordsLoaded()
		{
			LoadedPercent = 100;
			TriggerEvent("OnAllRecordsLoaded", OnAllRecordsLoaded);
			// The table is rebuilt only if something has already subscribed to it.
			if (m_ObservableItem.ObservableValue != null)
			{
				Refresh();
			}
		}

		public void OnOptionSubmit()
		{
			var settings = Screen.Settings;
			if (settings != null && settings.Preferences.SmartGridOption)
			{
				Screen.SubmitEvent(HostKey.ENTER);
			}
		}
		#endregion

		#region Functions is where method functions and callbacks reside...
		internal void ColumnPropertyChanged(string propertyName)
		{
			// Column edits change the serialised XML, so XmlData listeners are notified.
			OnPropertyChanged("XmlData");

			// ShowColumns property doesn't update if you change a column's Visible property
			if (propertyName == "Visible")
			{
				// Refresh dependent render properties
				OnPropertyChanged("ShowColumns");
			}
		}

		/// <summary>
		/// Sets the grid as neatly aligned based on the column start and end points.
		/// </summary>
		private void CheckIfNeatlyAligned()
		{
			// If it's not a host subfile screen, then we can preset to neatly align the rows.
			if (HostField.IsAdded)
			{
				return;
			}

			// If it's a host subfile screen, then we can check if the columns are all neatly aligned
			if (Screen.Repository.Subfiles.AutoDetectColumns)
			{
				Shared.Columns.CheckNeatlyAligned();
			}
		}

		private void ShowUseHostColorsHint()
		{
			// The hint appears only at design time, when host colours override the colour just
			// set.
			if (Screen.IsDesignMode && UseHostColors)
			{
				HintAssistant.Current.Show("HintUseHostColors");
			}
		}

		internal void UpdateErrorMessageFromException(Exception exception)
		{
			// The error text includes the connection string formatted by ConnectionParameters with
			// "Password" passed, and the source.
			ConnectionParameters connectionParameters = new ConnectionParameters(ConnectionString);
			string strConnectionString = connectionParameters.ToString("Password");
			StringBuilder errorBuilder = new StringBuilder(ExceptionHelper.Messages(exception));
			errorBuilder.Append($"\n\nConnectionString: {strConnectionString}");
			errorBuilder.Append($"\nSource: {Source}");
			ErrorMessage = errorBuilder.ToString();
		}

		/// <summary>
		/// Match any entry fields readily aligned with a grid column as belonging to that colum.
		/// </summary>
		/// <remarks>
		/// Although fields in the datagrid controls may start at any host field, it is only useful
		/// for the application/UI author to align controls with grid columns where the fields are 
		/// contained wholly within the columns.  There may be further checks but this seems a 
		/// reasonable first check.
		/// </remarks>
		private void GuessColumnFilterFields()
		{
			if (!Screen.AlignControlsToGridColumns)
			{
				return;
			}
			List<KeyValuePair<Field, DataGridColumn>> kvpList = new List<KeyValuePair<Field, DataGridColumn>>();

			// disable guess fields for data grids where the first sub file header is unprotected
			bool bCheckFirst = true;

			// Fields on the host row just above the grid are aligned to grid columns.
			int hostRow = HostRow - 1;
			if (hostRow >= 0)
			{
				// Get the location of the 'first column' and associated data.
				int firstColumn = Screen.HostScreen.RowFirst(hostRow);
				int lastColumn = Screen.HostScreen.RowLast(hostRow);
				// The start of the string of fields appearing above the first column.
				for (int colIndex = firstColumn; colIndex >= 0 && colIndex < Screen.Fields.Count && colIndex <= lastColumn; colIndex++)
				{
					Field field = Screen.Fields[colIndex];
					if (field.IsZapped || field.HasPropertyValue((ushort)FieldPropertyCodes.AlignToGridColumn))
					{
						continue;
					}
					if (bCheckFirst)
					{
						// If the first candidate field is unprotected, no fields are aligned at
						// all.
						if (!field.IsProtected)
						{
							return;
						}
						bCheckFirst = false;
					}
					int hostColumn = field.HostColumn;
					int hostLength = field.HostLength;

					// Merge in the heading's host column and text into the grid column properties
					HostField heading = FindHeaderBelow(field);
					if (heading != null && !string.IsNullOrWhiteSpace(heading.InitialText))
					{
						hostColumn = Math.Min(hostColumn, heading.Column);
						hostLength = Math.Max(hostLength, heading.InitialText.Length);
					}
					DataGridColumn ownerColumn = Columns.FindNearest(hostColumn, hostLength);
					if (ownerColumn == null)
					{
						return;
					}
					// A hidden matched column passes to its visible right neighbour. Otherwise
					// alignment stops with nothing applied.
					if (ownerColumn.Visible == false)
					{ // go to the next column to the right if this one is hidden
						int currentIndex = Columns.IndexOf(ownerColumn);
						DataGridColumn rightNeighbour = currentIndex < (Columns.Count - 1) ? Columns[currentIndex + 1] : null;
						if (rightNeighbour != null && rightNeighbour.Visible)
						{
							ownerColumn = rightNeighbour;
						}
						else
						{
							return;
						}
					}
					kvpList.Add(new KeyValuePair<Field, DataGridColumn>(field, ownerColumn));
				}
				// Defaults are applied only when every field found a column. Any early return
				// leaves all fields unaligned.
				foreach (KeyValuePair<Field, DataGridColumn> kvp in kvpList)
				{
					kvp.Key.AlignToGridColumnDefault = kvp.Value.Name;
				}
			}
		}

		private HostField FindHeaderBelow(IField field)
		{
			// Scan downwards towards the last row to find headings - at the same starting column.
			for (int rowIndex = field.HostRow + 1; rowIndex < Screen.PsRows; rowIndex++)
			{
				// Find the field at the right column of the next row.
				int rowStart = rowIndex * Screen.PsCols;
				int below = rowStart + field.HostColumn;
				HostField fieldBelow = Screen.HostScreen.FindFieldByCursor(below);

				if (fieldBelow != null && !fieldBelow.IsZapped)
				{
					if (!fieldBelow.Is(FieldClass.SubfileHeading))
					{
						break; // we are interested in subfile headings only
					}
					return fieldBelow;
				}
			}
			return null;
		}
		#endregion

		#region Interface implementations -- IObjectAccessor, ICellAccessor is where we implement interface methods...
		string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;
		public class DataGridCells : IDataGridCells
		{
			protected DataGridField m_DataGridField;
			internal DataGridCells(DataGridField dataGridField)
			{
				m_DataGridField = dataGridField;
			}

			IDataGridCell IDataGridCells.this[int row, int cell] => this[row, cell];

			public virtual DataGridCell this[int row, int cell] => m_DataGridField.GetCell(row, cell);
		}
		#endregion

	}
} // namespace ixrinia.ApplicationContext
