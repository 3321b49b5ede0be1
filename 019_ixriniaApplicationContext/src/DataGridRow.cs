using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// Represents a DataGridRow
	/// </summary>
	[DataContract(Name = "DataGridRow", Namespace = "http://schemas.datacontract.org/2004/07/ixrinia.Fields")]
	[ObjectClass(ObjectClass.DataGridRow)]
	[DisplayName("DataGridRow")]
	public class DataGridRow : ObjectAccessor, IDataGridRow, INotifyPropertyChanged, IObjectMetaInfoAccessor
	{
		/// <summary>
		/// Sorted reference to all cells in this row.
		/// </summary>
		private readonly List<DataGridCell> m_Cells;

		/// <summary>
		/// Reference to the DataGrid.
		/// </summary>
		private readonly DataGridShared m_Grid;

		/// <summary>
		/// Row index.
		/// </summary>
		private int m_Index;

		/// <summary>
		/// Line in the grid.
		/// </summary>
		private int m_Line;

		/// <summary>
		/// Row height.
		/// </summary>
		private int m_Height;

		/// <summary>
		/// Visibility flag for the row.
		/// </summary>
		private bool m_IsVisible;

		/// <summary>
		/// The enabled/disabled state of the row.
		/// </summary>
		/// <remarks>Disabled rows cannot be scrolled into.</remarks>
		private bool m_Enabled;

		/// <summary>
		/// Gets or sets whether the row should be ignored when sorting
		/// </summary>
		private bool m_ExcludeFromSort;

		/// <summary>
		/// Fore color for display.
		/// </summary>
		private LookColor m_ForeColor;

		/// <summary>
		/// Back color for display.
		/// </summary>
		private LookColor m_BackColor;

		/// <summary>
		/// Extra data.
		/// </summary>
		private int m_Tag;

		/// <summary>
		/// Initialises a new instance of the DataGridRow class.
		/// </summary>
		public DataGridRow(DataGridShared owner, int rowIndex)
		{
			m_Cells = new List<DataGridCell>();

			m_Grid = owner;
			// Row, index and line all start as the constructor index; index and line can drift
			// apart after a reindex.
			Row = rowIndex;
			m_Index = rowIndex;
			m_Line = rowIndex;
			Top = 0;
			m_Height = 0;
			Changed = false;
			Header = false;
			m_IsVisible = true;
			m_Enabled = true;
			m_ExcludeFromSort = false;
			m_ForeColor = null;
			m_BackColor = null;
			m_Tag = 0;
		}

		/// <summary>
		/// Property codes for the DatagridRow.
		/// DO NOT change these values.
		/// </summary>
		public enum RowProperties
		{
			RowPrpBackclr = 1501,
			RowPrpCells = 1502,
			RowPrpEnabled = 1503,
			RowPrpExcludefromsort = 1504,
			RowPrpForeclr = 1505,
			RowPrpHeight = 1506,
			RowPrpRow = 1507,
			RowPrpTag = 1508,
			RowPrpTop = 1509,
			RowPrpVisible = 1510
		}

		/// <summary>
		/// Gets the BackColor of this Row
		/// </summary>
		[PropertyCode(RowProperties.RowPrpBackclr)]
		[TypeConverter(typeof(LookColorConverter))]
		[RuntimeOnly]
		public LookColor BackColor
		{
			get { return ResolveBackColor(true); }
			set
			{
				// Cells are told about the change as well, since their displayed colour depends on
				// the row colour.
				SetProperty(ref m_BackColor, value, nameof(BackColor));
				TriggerPropertyChangedInCells(nameof(BackColor));
			}
		}

		/// <summary>
		/// Resolution order: the row's own colour, then the host defaults when UseHostColors is
		/// set, then the grid colours for header, alternate or data rows. When
		/// useGridForDefaultValues is false and host colours are not used, the result is null.
		/// </summary>
		public LookColor ResolveBackColor(bool useGridForDefaultValues)
		{
			if (m_BackColor != null)
			{
				return m_BackColor;
			}

			if (Header)
			{
				if (m_Grid.DataGridField.UseHostColors)
				{
					return m_Grid.DataGridField.HeadingBackColorDefault;
				}

				if (useGridForDefaultValues)
				{
					return m_Grid.DataGridField.HeadingBackColor;
				}

				return null;
			}

			if (IsAlternate)
			{
				if (m_Grid.DataGridField.UseHostColors)
				{
					return m_Grid.DataGridField.DataAltBackColorDefault;
				}

				if (useGridForDefaultValues)
				{
					return m_Grid.DataGridField.DataAltBackColor;
				}

				return null;
			}

			if (m_Grid.DataGridField.UseHostColors)
			{
				return m_Grid.DataGridField.DataBackColorDefault;
			}

			if (useGridForDefaultValues)
			{
				return m_Grid.DataGridField.DataBackColor;
			}

			return null;
		}

		/// <summary>
		/// Gets the Cells collection
		/// </summary>
		[PropertyCode(RowProperties.RowPrpCells)]
		[RuntimeOnly(true)]
		[ReadOnly(true)]
		public Collection Cells
		{
			// A new Collection wrapper is created on every call.
			get { return new Collection(m_Cells); }
		}

		/// <summary>
		/// Gets or sets whether the Row is changed.
		/// </summary>
		public bool Changed { get; set; }

		/// <summary>
		/// Gets the number of cells in the row.
		/// </summary>
		public int Count
		{
			get { return m_Cells.Count; }
		}

		/// <summary>
		/// Gets or sets the enabled/disabled state of the row. Default Value: True.
		/// </summary>
		/// <remarks>Disabled rows cannot be scrolled into.</remarks>
		[PropertyCode(RowProperties.RowPrpEnabled)]
		public bool Enabled
		{
			get { return m_Enabled; }
			set { SetProperty(ref m_Enabled, value, nameof(Enabled)); }
		}

		/// <summary>
		/// Gets or sets whether this row should be ignored when sorting.
		/// </summary>
		[PropertyCode(RowProperties.RowPrpExcludefromsort)]
		public bool ExcludeFromSort
		{
			get { return m_ExcludeFromSort; }
			set { SetProperty(ref m_ExcludeFromSort, value, nameof(ExcludeFromSort)); }
		}

		/// <summary>
		/// Gets the ForeColor of this Row
		/// </summary>
		[PropertyCode(RowProperties.RowPrpForeclr)]
		[TypeConverter(typeof(LookColorConverter))]
		[RuntimeOnly]
		public LookColor ForeColor
		{
			get { return ResolveForeColor(true); }
			set
			{
				SetProperty(ref m_ForeColor, value, nameof(ForeColor));
				TriggerPropertyChangedInCells(nameof(ForeColor));
			}
		}

		/// <summary>
		/// Resolved in the same order as ResolveBackColor, using the foreground colours.
		/// </summary>
		public LookColor ResolveForeColor(bool useGridForDefaultValues)
		{
			if (m_ForeColor != null)
			{
				return m_ForeColor;
			}

			if (Header)
			{
				if (m_Grid.DataGridField.UseHostColors)
				{
					return m_Grid.DataGridField.HeadingForeColorDefault;
				}

				if (useGridForDefaultValues)
				{
					return m_Grid.DataGridField.HeadingForeColor;
				}

				return null;
			}

			if (IsAlternate)
			{
				if (m_Grid.DataGridField.UseHostColors)
				{
					return m_Grid.DataGridField.DataAltForeColorDefault;
				}

				if (useGridForDefaultValues)
				{
					return m_Grid.DataGridField.DataAltForeColor;
				}

				return null;
			}

			if (m_Grid.DataGridField.UseHostColors)
			{
				return m_Grid.DataGridField.DataForeColorDefault;
			}

			if (useGridForDefaultValues)
			{
				return m_Grid.DataGridField.DataForeColor;
			}

			return null;
		}

		/// <summary>
		/// Gets a value indicating whether this is a heading row.
		/// </summary>
		public bool Header { get; internal set; }

		/// <summary>
		/// Gets or sets the Height of the Row.
		/// </summary>
		[PropertyCode(RowProperties.RowPrpHeight)]
		public int Height
		{
			get
			{
				// Hidden rows report a height of 0; an unset height of 0 falls back to the grid's
				// default row height.
				if (m_IsVisible == false)
				{
					return 0;
				}

				if (m_Height == 0)
				{
					return m_Grid.Rows.DefaultHeight;
				}

				return m_Height;
			}
			// Negative heights are stored as 0, which then means the grid default.
			internal set { m_Height = Math.Max(value, 0); }
		}

		/// <summary>
		/// Gets or sets the index of this row.
		/// </summary>
		public int Index
		{
			get
			{
				// Rows are reindexed before the value is read, so Index and Line reflect the
				// current visibility.
				m_Grid.Rows.Reindex();
				return m_Index;
			}
			set { m_Index = value; }
		}

		/// <summary>
		/// Gets a value indicaion whether the Row is an alternate color
		/// </summary>
		public bool IsAlternate
		{
			// Rows alternate in blocks of RowColorRepeat lines. With a repeat of 2, lines 0-1 are
			// normal and lines 2-3 are alternate.
			get { return (Line % (m_Grid.RowColorRepeat * 2)) >= m_Grid.RowColorRepeat; }
		}

		/// <summary>
		/// Gets or sets Line of the Datagrid
		/// </summary>
		public int Line
		{
			get
			{
				m_Grid.Rows.Reindex();
				return m_Line;
			}
			internal set { m_Line = value; }
		}

		/// <summary>
		/// Gets or sets the Row Index.
		/// </summary>
		[PropertyCode(RowProperties.RowPrpRow)]
		public int Row { get; internal set; }

		/// <summary>
		/// Gets or sets the Tag that allows another property to hold data that is
		/// not the value contained in the .Text property. Default Value: 0
		/// </summary>
		[PropertyCode(RowProperties.RowPrpTag)]
		public long Tag
		{
			get { return m_Tag; }
			// The long value is narrowed to int when stored; the upper bits are lost.
			set { SetProperty(ref m_Tag, (int)value, nameof(Tag)); }
		}

		/// <summary>
		/// Gets or sets the Top of the Row.
		/// </summary>
		[PropertyCode(RowProperties.RowPrpTop)]
		public int Top { get; internal set; }

		/// <summary>
		/// Gets or sets whether the row is visible.
		/// </summary>
		[PropertyCode(RowProperties.RowPrpVisible)]
		public bool Visible
		{
			get { return m_IsVisible; }
			set
			{
				if (value == m_IsVisible)
				{
					return;
				}

				m_IsVisible = value;
				OnPropertyChanged(nameof(Visible));
				// Changing visibility marks the rows for reindexing, because hidden rows shift the
				// lines and indexes.
				m_Grid.Rows.ReIndexRequired = true;
			}
		}

		/// <summary>
		/// Gets the cell with the specified index in the row.
		/// </summary>
		/// <param name="index">The zero based index</param>
		/// <returns>The cell or null if the index is invalid.</returns>
		IDataGridCell IDataGridRow.this[int index] => this[index];

		/// <summary>
		/// Gets the cell with the specified index in the row.
		/// </summary>
		/// <param name="index">The zero based index</param>
		/// <returns>The cell or null if the index is invalid.</returns>
		public DataGridCell this[int index]
		{
			get
			{
				if (index < 0 || index >= m_Cells.Count)
				{
					return null;
				}

				return m_Cells[index];
			}
		}

		/// <summary>
		/// Gets the cell represented by the specified column.
		/// </summary>
		/// <param name="column">A column in the terminal screen grid.</param>
		/// <returns>The cell represented by the specified column.</returns>
		IDataGridCell IDataGridRow.this[IDataGridColumn column] => this[IndexOf(column)];

		/// <summary>
		/// Gets the cell represented by the specified column.
		/// </summary>
		/// <param name="column">A column in the terminal screen grid.</param>
		/// <returns>The cell represented by the specified column.</returns>
		public DataGridCell this[DataGridColumn column] => FindCellByColumnID(column.ColumnID);

		/// <summary>
		/// Gets the index of the specified column.
		/// </summary>
		/// <param name="column">The column to return the index for.</param>
		/// <returns>The index of the specified column; otherwise –1.</returns>
		public int IndexOf(IDataGridColumn column)
		{
			for (var index = 0; index < Count; index++)
			{
				// Columns are matched by their column index, not by position in the row.
				if (m_Cells[index].ColumnPtr.Index == column.Index)
				{
					return index;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the cells in the row.
		/// </summary>
		/// <returns>An enumerator that iterates through the cells in the row.</returns>
		public IEnumerator<DataGridCell> GetEnumerator() => m_Cells.GetEnumerator();

		/// <summary>
		/// Returns an enumerator that iterates through the cells in the row.
		/// </summary>
		/// <returns>An enumerator that iterates through the cells in the row.</returns>
		IEnumerator<IDataGridCell> IEnumerable<IDataGridCell>.GetEnumerator() => m_Cells.GetEnumerator();

		/// <summary>
		/// Returns an enumerator that iterates through the cells in the row.
		/// </summary>
		/// <returns>An enumerator that iterates through the cells in the row.</returns>
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Gets the meta info for the DataGridRow class.
		/// </summary>
		/// <returns>The meta info of the DataGridRow class.</returns>
		public ObjectMetaInfo ObjectMetaInfo
		{
			get { return ObjectMetaInfoRegistry.Get(typeof(DataGridRow)); }
		}

		/// <summary>
		/// Tries to get the value of the specified property.
		/// </summary>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="index">The index used to access the collection of the property.</param>
		/// <param name="value">The value of the property. Initialized with null in case the access fails.</param>
		/// <returns>true - the value is retrieved successfully; otherwise, false.</returns>
		public override bool TryGetPropertyValue(string propertyName, int[] index, out object value)
		{
			value = null;
			if (!TryGetPropertyMetaInfo(propertyName, out var meta))
			{
				return false;
			}

			if (meta.PropertyCode == (ushort)RowProperties.RowPrpCells)
			{
				// Negative indexes pass this check and reach the indexer, which then returns null
				// while the method still reports success.
				if ((index == null) || (index.Length != 1) || (index[0] >= Count))
				{
					return false;
				}

				var indexCell = index[0];
				value = this[indexCell];
				return true;
			}

			return base.TryGetPropertyValue(propertyName, index, out value);
		}

		/// <summary>
		/// Appends a cell at the end of the row.
		/// </summary>
		/// <remarks>Method to be used only by the DataGridRows class.</remarks>
		[NewlookMethod]
		public void AddCell(DataGridCell cell)
		{
			m_Cells.Add(cell);
		}

		/// <summary>
		/// Fills the grid cells with blanks.
		/// </summary>
		internal void AutoFill()
		{
			var columns = m_Grid.Columns
				.Cast<DataGridColumn>()
				.Where(column => column.Visible || column.IsUsed);

			foreach (var column in columns)
			{
				// Get the length of the current row, maximum line length.
				// This is the cell count.
				var index = 0;
				// The column's position in the row; it equals Count when the row has no cell for
				// that column.
				foreach (var cell in this)
				{
					if (cell.ColumnPtr == column)
					{
						break;
					}

					index++;
				}

				// If string length is shorter than line length, pad to end of line.
				if (index >= Count)
				{
					var strTag = string.Empty;
					// Only the first header row with an unfolded host column of 3564 or more is
					// pre-filled with the column text.
					if (Header && Row == 0 && column.UnfoldedHostColumn >= 3564)
					{
						strTag = column.Text;
					}

					m_Grid.CreateCell(this, column, column.Length, strTag);
				}
			}
		}

		/// <summary>
		/// Adds a DataGridCell to the row such as the Index is sorted.
		/// </summary>
		/// <exception cref="InvalidOperationException">Is thrown when the cell with the specified index already exists.</exception>
		public void AddCellSortedByColumnIndex(DataGridCell cell)
		{
			// BinarySearch relies on the cell ordering and on the list already being sorted; a
			// negative result holds the insert position as its complement.
			var result = m_Cells.BinarySearch(cell);
			if (result >= 0)
			{
				throw new InvalidOperationException(string.Format("'Cell' already exists at 'Column({0})'.", cell.ColumnPtr.Index));
			}

			if (result < 0)
			{
				m_Cells.Insert(~result, cell);
			}
		}

		/// <summary>
		/// Sorts the cells in the row.
		/// </summary>
		internal void Sort()
		{
			m_Cells.Sort();
		}
		/// <summary>
		/// Removes a cell from the row.
		/// </summary>
		/// <param name="iIndex">The index of the cell to remove.</param>
		public void RemoveCell(int iIndex)
		{
			if (iIndex < 0 || iIndex >= this.Count)
			{
				throw new NewlookRuntimeException();
			}

			m_Cells.RemoveAt(iIndex);
		}

		/// <summary>
		/// Replaces the cell represented by the specified column with the placeholder cell.
		/// </summary>
		/// <param name="column">A column in the terminal screen grid.</param>
		/// <param name="cell">The placeholder cell.</param>
		public void ReplaceCell(DataGridColumn column, DataGridCell cell)
		{
			var index = IndexOf(column);

			// IndexOf returns -1 for a missing column, which makes this assignment throw.
			m_Cells[index] = cell;
		}

		/// <summary>
		/// Returns the cell of the column with the specified ID.
		/// </summary>
		public DataGridCell FindCellByColumnID(int columnID)
		{
			// Returns the first matching cell, or null if there is none.
			return m_Cells.FirstOrDefault(c => c.ColumnPtr.ColumnID == columnID);
		}

		/// <summary>
		/// Finds a DataGridCell by its ColumnIndex.
		/// </summary>
		/// <param name="columnIndex">The index</param>
		/// <returns>The found DataGridCell or null.</returns>
		IDataGridCell IDataGridRow.FindCellByColumnIndex(int columnIndex)
		{
			return FindCellByColumnIndex(columnIndex);
		}
		
		/// <summary>
		/// Finds a DataGridCell by its ColumnIndex.
		/// </summary>
		/// <param name="columnIndex">The index</param>
		/// <returns>The found DataGridCell or null.</returns>
		public DataGridCell FindCellByColumnIndex(int columnIndex)
		{
			return m_Cells.FirstOrDefault(c => c.ColumnPtr.Index == columnIndex);
		}
		
		/// <summary>
		/// Summarizes the row in a string.
		/// </summary>
		/// <returns>A string of the form "DataGridRow: &lt;cells&gt;" where the row's cells are returned as defined by <see cref="ToString()">Cell.ToString()</see>, joined with the ";" separator.</returns>
		public override string ToString() => $"{base.ToString()}: {String.Join(";", this.Select(cell => cell.ToString()))}";

		/// <summary>
		/// Triggers the PropertyChanged event of this row.
		/// </summary>
		/// <param name="propertyName">The name of the property that changes.</param>
		internal void TriggerPropertyChanged(string propertyName)
		{
			OnPropertyChanged(propertyName);
		}

		/// <summary>
		/// Triggers the ObjectPropertyChanged event of all cells in this row.
		/// </summary>
		/// <param name="propertyNames">The names of the properties that change.</param>
		internal void TriggerPropertyChangedInCells(params string[] propertyNames)
		{
			// Null cells are skipped.
			this.Where(cell => cell != null)
				.Select(cell => cell as DataGridCell)
				.ForEach(cell => cell.TriggerPropertyChanged(propertyNames));
		}

		/// <summary>
		/// Checks whether the object collection contains a value for the specified property.
		/// </summary>
		/// <param name="propertyName">The name of the property.</param>
		/// <returns>true - specified property has a value; otherwise, false indicates some other state.</returns>
		public override bool HasPropertyValue(string propertyName)
		{
			switch (propertyName)
			{
				case nameof(BackColor):
					// Only explicitly set colours count as values; resolved defaults do not.
					return m_BackColor != null;
				case nameof(ForeColor):
					return m_ForeColor != null;
				default:
					return base.HasPropertyValue(propertyName);
			}
		}

		/// <summary>
		/// Checks whether the object collection contains a value for the specified property.
		/// </summary>
		/// <param name="propertyCode">The code of the property.</param>
		/// <returns>true - specified property has a value; otherwise, false indicates some other state.</returns>
		public override bool HasPropertyValue(ushort propertyCode)
		{
			switch (propertyCode)
			{
				case (ushort)RowProperties.RowPrpBackclr:
					return HasPropertyValue(nameof(BackColor));
				case (ushort)RowProperties.RowPrpForeclr:
					return HasPropertyValue(nameof(ForeColor));
			}

			return base.HasPropertyValue(propertyCode);
		}
		/// <summary>
		///     Gets the name of the object.
		/// </summary>
		string IObjectMetaInfoAccessor.ObjectName => ObjectName;
	}
}
