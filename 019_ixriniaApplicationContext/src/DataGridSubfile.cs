/*
 * Turns a subfile's host screen fields into DataGrid rows, columns and cells, and undoes folding,
 * where one record spans several screen lines. CreateCell is called once per host field. It makes
 * the field's row relative to the subfile, shifts the column by PsCols for each fold line, and
 * then resolves or creates the row and column. LoadCells adds record-format data as new screen
 * fields, and LoadExtraCell moves each one onto its record's first line. UnfoldRows later merges
 * cells of continuation rows into the record's first row. m_CurrentRow and m_NonBlankDataCells
 * carry over between CreateCell calls, so the order fields arrive in affects the columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.OpenAccess;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
	public class DataGridSubfile
	{
		/// <summary>
		/// Shared grid state; rows, columns, the owning DataGridField and DefaultCharWidth all come
		/// from here.
		/// </summary>
		private readonly DataGridShared m_Grid;
		/// <summary>
		/// Row returned by the last ResolveRow call, reused while consecutive cells share a host
		/// row.
		/// </summary>
		private DataGridRow m_CurrentRow;
		/// <summary>
		/// Created on the first LoadExtraCell call and reused for every later cell.
		/// </summary>
		private RecognitionEngine m_RecognitionEngine;
		/// <summary>
		/// Counts data cells that have text or accept input; ResolveColumn treats a count of
		/// exactly one specially when a header arrives.
		/// </summary>
		private int m_NonBlankDataCells;

		/// <summary>
		/// Number of screen lines per record, 1 by default; the grid is notified with PROP_FOLD
		/// only when the value actually changes.
		/// </summary>
		public int FoldCount {
			get { return this.m_FoldCount; }
			set {
				if (value != this.m_FoldCount) {
					this.m_FoldCount = value;
					this.m_Grid.OnGridNotify(DataGridNotify.NOTIFY_CHANGE, DataGridPropertyCodes.PROP_FOLD);
				}
			}
		}

		public int Height {
			get { return this.IsHostSubfile ? this.m_Grid.DataGridField.HostField.Height : 0; }
		}

		public int Width {
			// Clipped to the screen width, so a host field wider than PsCols reports PsCols.
			get { return this.IsHostSubfile ? Math.Min(this.m_Grid.DataGridField.HostField.Width, this.m_Grid.DataGridField.Screen.PsCols) : 0; }
		}

		private int RowOffset {
			// Host row of the subfile field, subtracted from cell rows so grid rows start at 0;
			// added grids use 0.
			get { return this.IsHostSubfile ? this.m_Grid.DataGridField.HostField.Row : 0; }
		}

		public bool IsHostSubfile {
			get { return !this.m_Grid.DataGridField.IsAdded; }
		}

		private int m_FoldCount = 1;

		public DataGridSubfile(DataGridShared grid)
		{
			this.m_Grid = grid;
		}

		public DataGridHostCell CreateCell(HostField hostField)
		{
			int length = hostField.Length;
			string visibleText = hostField.VisibleText;
			bool isHeader = hostField.Class == FieldClass.DataGridHeader;
			// The cell length is never shorter than the visible text.
			length = Math.Max(length, visibleText.Length);
			var trimmedText = visibleText.TrimEnd(' ');

			if (isHeader) {
				if (hostField.HostAttribute.IsProtected) {
					// A protected header drops its trailing blanks from the length, e.g. "Name
					// " of length 10 becomes 4, so it does not widen the column.
					length = trimmedText.Length;
				}
			} else {
				// Blank protected data cells are not counted as non-blank.
				if (trimmedText.Length > 0 || !hostField.HostAttribute.IsProtected) {
					this.m_NonBlankDataCells++;
				}
			}

			var hostRow = hostField.Row - this.RowOffset;

			var unfoldedhostColumn = this.UnfoldHostColumn(hostField.Column, hostRow, isHeader);
			DataGridColumn column = null;
			if (hostField.Screen.IsOpenAccessScreen) {
				// On OpenAccess screens a column with the field's OA name wins over position
				// matching; position is used only when no name matches.
				column = this.m_Grid.DataGridField.Columns.FindByName(hostField.OA.Name);
			}
			if (column == null) {
				column = this.ResolveColumn(unfoldedhostColumn, length, isHeader, hostField.HostAttribute, trimmedText);
			}
			var row = this.ResolveRow(hostRow, isHeader);

			var cell = (DataGridHostCell)this.m_Grid.CreateCell<DataGridHostCell>(row, column, length, trimmedText,
				(shared, row2, column2) => new DataGridHostCell(shared, row2, column2, hostField));
			cell.FieldID = (int)hostField.ID;
			cell.HostAttrs = hostField.HostAttribute.ToUInt32();
			cell.FieldFormatWord = hostField.FieldFormatWord;
			if (!hostField.HostAttribute.IsProtected) {
				// Any unprotected cell marks its column used, which exempts it from shrinking in
				// PreventOverlappingColumns.
				column.IsUsed = true;
			}

			// Runs after every cell because a new column can start inside an unused column to its
			// left.
			this.PreventOverlappingColumns();
			return cell;
		}

		/// <summary>
		/// Compares each column with the next one in collection order. If an unused, unconfirmed
		/// column reaches into its neighbour, it is shortened to end one position before it.
		/// Example: a column at 10 of length 8 next to a column at 15 gives overlap 3, so the new
		/// length is 4. The length never drops below 1.
		/// </summary>
		private void PreventOverlappingColumns()
		{
			DataGridColumn last = null;
			foreach (var column in this.m_Grid.Columns) {
				if (last == null) {
					last = column;
				} else {
					if (!last.IsUsed && !last.IsConfirmed) {
						int overlap = last.UnfoldedHostColumn + last.Length - column.UnfoldedHostColumn;
						if (overlap >= 0) {
							int length = last.Length - overlap - 1;
							length = Math.Max(length, 1);
							last.Length = length;
							last.LengthDefault = length;
							last.Width = (length * this.m_Grid.DefaultCharWidth) + 6;
						}
					}
					last = column;
				}
			}
		}

		private DataGridRow ResolveRow(int hostRow, bool isHeader)
		{
			// With no cached row, the null-conditional gives null, which never equals hostRow, so
			// a lookup happens.
			if (this.m_CurrentRow?.Row != hostRow) {
				// A new row is created only when the map has none for this host row.
				this.m_CurrentRow = this.m_Grid.Rows.GetRowFromMap(hostRow) ?? this.m_Grid.Rows.Create(hostRow, isHeader);
			}
			return this.m_CurrentRow;
		}

		private DataGridColumn ResolveColumn(int unfoldedHostColumn, int length, bool isHeader, HostAttribute hostAttribute, string trimmedText)
		{
			DataGridColumn column = this.m_Grid.Columns.GetColumnByColumnID(unfoldedHostColumn);
			// A header on an exact but unused column may snap to the nearest column by its text
			// length while columns are still neatly aligned.
			if (isHeader && column != null && !column.IsUsed && this.m_Grid.Columns.IsNeatlyAligned) {
				DataGridColumn nearest = this.m_Grid.Columns.GetNearestColumnFromMap(unfoldedHostColumn, trimmedText.Length);
				if (nearest != null) {
					column = nearest;
				}
			}
			if (column == null) {
				if (unfoldedHostColumn < 3564) {
					if (this.m_Grid.Columns.IsNeatlyAligned) {
						DataGridColumn nearest = null;
						if (isHeader) {
							nearest = this.m_Grid.Columns.GetNearestColumnFromMap(unfoldedHostColumn, trimmedText.Length);
						} else {
							nearest = this.m_Grid.Columns.GetNearestColumnFromMap(unfoldedHostColumn, length);
						}
						if (nearest != null) {
							column = nearest;
						}
					}
					Screen screen = this.m_Grid.DataGridField.Screen;
					// if the column is in the column heading area
					if (column != null && column.UnfoldedHostColumn < screen.PsCols) {
						if (isHeader == false) {
							// not a column heading
							column = null;
							if ((trimmedText.Length > 0) || (hostAttribute.IsProtected == false)) {
								this.m_Grid.Columns.IsNeatlyAligned = false;
							}
						} else if (this.m_NonBlankDataCells == 1) {
							// A header that arrives after exactly one non-blank data cell gets a
							// new column and also turns alignment off.
							column = null;
							this.m_Grid.Columns.IsNeatlyAligned = false;
						}
					}
				}
				if (column == null) {
					int idx = 0;
					// Finds the first column starting right of this one, or stops at a null entry,
					// so the insert keeps the collection ordered by UnfoldedHostColumn; with no
					// match the column is appended.
					for (idx = 0; idx < this.m_Grid.Columns.Count; idx++) {
						DataGridColumn cl = this.m_Grid.Columns[idx];
						if (cl == null) {
							break;
						}
						if (cl.UnfoldedHostColumn > unfoldedHostColumn) {
							break;
						}
					}
					// Only header columns take the cell text as their title; width is length times
					// DefaultCharWidth plus 6.
					column = new DataGridColumn(this.m_Grid, unfoldedHostColumn, isHeader ? trimmedText : string.Empty) {
						WidthDefault = (length * this.m_Grid.DefaultCharWidth) + 6
					};
					this.m_Grid.Columns.Insert(idx, column);
				}
			}
			column.IsHostColumn = true;
			if (hostAttribute.IsProtected == false) {
				// A column becomes editable once any unprotected cell lands in it and is never
				// reset here.
				column.IsHostColumnEditable = true;
			}
			return column;
		}

		public void LoadCells(Subfile subfile, IReadOnlyCollection<RecordFormatData> rows)
		{
			int firstRow = -1;
			var jobData = subfile.Owner;
			Screen screen = this.m_Grid.DataGridField.Screen;
			foreach (var rowFormat in rows) {
				foreach (var fmtField in rowFormat.RecordFormat.Fields) {
					bool triggerPropertyChanged = false;
					if (fmtField.Usage == Usage.Hidden)
					{
						// A hidden field is loaded only if its name is listed in
						// HiddenColumnsToPopulate; such fields later raise a Text change on their
						// cell.
						triggerPropertyChanged = CreateHiddenCellFields(subfile, fmtField);
						if (triggerPropertyChanged == false)
							continue;
					}
					// ApplyFieldData may return null, and that field is then skipped.
					HostField hostField = jobData.ApplyFieldData(screen.HostScreen, rowFormat, fmtField, -1);
					if (hostField != null) {
						if (subfile.IsProtected) {
							// A protected subfile forces every loaded cell to be protected.
							hostField.HostAttribute.IsProtected = true;
						}
						hostField.Type = FieldType.DataGridCellField;
						DataGridCellField field = new DataGridCellField(screen, hostField);
						// Appended after all existing screen fields.
						screen.AddField(field, screen.FieldCount);
						LoadExtraCell(field, triggerPropertyChanged);
					}
				}
				if (firstRow < 0) {
					firstRow = this.m_Grid.Rows.HeaderCount + rowFormat.RecordNumber;
				}
			}
		}

		/// <summary>
		/// Links the cell to the subfile field, gives it a unique ID if it has none, trims it and
		/// runs the recognition filters. It then folds the field onto its record's first line
		/// before the cell is created.
		/// </summary>
		private void LoadExtraCell(DataGridCellField cellField, bool triggerPropertyChanged)
		{
			Field subfileField = this.m_Grid.DataGridField;
			HostField hostField = cellField.HostField;
			hostField.Link = subfileField.HostField;
			hostField.Type = FieldType.DataGridCellField;
			if (hostField.ID == 0) {
				hostField.ID = (uint)cellField.Screen.CreateUniqueFieldID();
			}
			this.TrimFieldSpaces(cellField);
			if (this.m_RecognitionEngine == null) {
				this.m_RecognitionEngine = new RecognitionEngine(cellField.Screen.Repository, null);
			}
			this.m_RecognitionEngine.ApplyFilters(cellField.HostField);
			int headerRow = subfileField.IsAdded ? 0 : subfileField.HostField.Row;
			// Example: subfile at host row 5 with one header row and a field on row 9 gives
			// dataRow 3. With FoldCount 2, rem is 1, so a hidden row 4 is ensured, the field moves
			// to row 8, and column 10 becomes 90 on an 80-column screen.
			int dataRow = hostField.Row - headerRow - this.m_Grid.Rows.HeaderCount;
			int folds = this.m_Grid.Subfile.FoldCount;
			if (folds > 1) {
				int rem = dataRow % folds;
				if (rem > 0) {
					IDataGridRow row = this.m_Grid.Rows.Find(hostField.Row - headerRow);
					if (row == null) {
						row = this.m_Grid.Rows.Create(hostField.Row - headerRow, false);
						row.Visible = false;
					}
					hostField.Row = hostField.Row - rem;
					hostField.Column = hostField.Column + (rem * cellField.Screen.PsCols);
				}
			}
			// Called after the coordinates are adjusted, so the cell is built at its unfolded
			// position.
			cellField.Create();
			if (triggerPropertyChanged) {
				cellField.Cell?.TriggerPropertyChanged(nameof(DataGridCell.Text));
			}
		}

		private void TrimFieldSpaces(Field field)
		{
			string text = field.HostField.VisibleText;
			HostAttribute hostAttr = field.HostField.HostAttribute;
			// Input fields always lose trailing blanks and lose leading blanks when right-aligned.
			// InitialText is set too, so the trimmed text is the starting value.
			if (field.HostField.IsProtected == false) {
				if (field.HostField.FieldFormatWord.IsRightAligned) {
					text = StringHelper.TrimLeading(text, ' ');
				}
				text = StringHelper.TrimTrailing(text, ' ');
				field.HostField.Text = text;
				field.HostField.InitialText = text;
			} else {
				// Protected fields other than Header trim leading blanks when right-aligned and
				// plain. Non-numeric reverse-image fields that are not underlined trim trailing
				// blanks.
				if (field.HostField.Class != FieldClass.Header) {
					if (field.HostField.FieldFormatWord.IsRightAligned && hostAttr.IsReverseImage == false && hostAttr.IsUnderlined == false) {
						text = StringHelper.TrimLeading(text, ' ');
						field.HostField.Text = text;
					}
					if (field.HostField.IsNumeric == false && hostAttr.IsReverseImage && hostAttr.IsUnderlined == false) {
						text = StringHelper.TrimTrailing(text, ' ');
						field.HostField.Text = text;
					}
				}
			}
		}

		private bool CreateHiddenCellFields(Subfile subfile, RecordFormatField fmtField)
		{
			// Returns true only when the field name is in the populate list; an empty list returns
			// false.
			if (subfile.HiddenColumnsToPopulate().Count != 0) {
				foreach (string name in subfile.HiddenColumnsToPopulate()) {
					if (fmtField.Name == name) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the trimmed text of the first marker field linked to this grid, or an empty
		/// string if none exists or its text is empty.
		/// </summary>
		public string FindMarker()
		{
			Screen screen = this.m_Grid.DataGridField.Screen;
			for (int idx = 0; idx < screen.FieldCount; idx++) {
				var field = screen[idx];
				if (field.HostField.Class == FieldClass.DataGridMarker && field.Link == this.m_Grid.DataGridField) {
					string markerText = field.HostField.VisibleText;
					if (string.IsNullOrEmpty(markerText)) {
						return string.Empty;
					} else {
						return markerText.Trim(' ');
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// For each column that starts strictly inside the header, walks the header text counting
		/// DBCS characters as two positions until reaching the position before the column. If a
		/// blank sits there, the header is split just after it. Example: header "Code Name" at 10
		/// and a column at 15 give a split at 5. The field at the split index is replaced with a
		/// DataGridHeader linked to the grid with a fresh ID.
		/// </summary>
		public void SplitHeader(Field header)
		{
			Screen screen = this.m_Grid.DataGridField.Screen;
			for (int idx = this.m_Grid.Columns.Count - 1; idx >= 0; idx--) {
				int hostCol = this.m_Grid.Columns[idx].UnfoldedHostColumn;
				if (hostCol > header.HostField.Column && hostCol < (header.HostField.Column + header.HostField.Length)) {
					string headerText = header.HostField.VisibleText;
					int i = 0;
					int j = 0;
					for (; (i < headerText.Length) && (header.HostField.Column + j < hostCol - 1); j++, i++) {
						if (DBCS.IsDBCSCharacter((int)screen.ScreenData.RegionInfo.HostCodePage, headerText[i])) {
							j++;
						}
					}
					if (((header.HostField.Column + j) == hostCol - 1) && i < headerText.Length && headerText[i] == ' ') {
						var split = screen.HostScreen.SplitField(header.HostField, i + 1);
						if (split != null) {
							Field oldField = screen[split.Index];
							HostField hf = new HostField(screen.HostScreen) {
								Class = FieldClass.DataGridHeader, Type = FieldType.HostField
							};
							Field newField = screen.FieldFactory.CreateFieldByType(screen, hf);
							newField.Copy(oldField);
							screen.ReplaceField(split.Index, newField);
							newField.HostField.Class = FieldClass.DataGridHeader;
							newField.HostField.Type = FieldType.HostField;
							newField.Link = this.m_Grid.DataGridField;
							newField.ID = screen.CreateUniqueFieldID();
						}
					}
				}
			}
		}

		public void UnfoldRows()
		{
			DataGridRow currentRow = null;

			// Only host subfiles with visible columns are unfolded.
			if (this.IsHostSubfile == false) {
				return;
			}
			if (this.m_Grid.DataGridField.ShowColumns == false) {
				return;
			}

			// mark all DataGridColumns as unused
			foreach (DataGridColumn column in this.m_Grid.Columns) {
				column.IsUsed = false;
			}

			// unfold DataGrid Data Rows
			int firstEmptyRow = -1;
			// firstEmptyRow holds the first existing data row; rows whose distance from it is a
			// multiple of FoldCount start a record. With FoldCount 2 and a first row of 1, rows 1,
			// 3 and 5 stay, and the cells of rows 2 and 4 move up.
			for (int i = Math.Max(0, this.m_Grid.Rows.HeaderCount); i < this.m_Grid.Rows.Count; i++) {
				DataGridRow row = this.m_Grid.Rows.Find(i);
				if (row != null) {
					if (firstEmptyRow == -1) {
						firstEmptyRow = i;
					}
					if ((i - firstEmptyRow) % this.FoldCount == 0) {
						currentRow = row;
						// mark DataGridColumns of the first DataGridRow as used
						foreach (DataGridCell hostCell in row) {
							hostCell.ColumnPtr.IsUsed = true;
						}
					} else {
						int j = 0;
						// j stays 0 because RemoveCell shrinks the row; the loop ends when every
						// cell has moved to currentRow.
						while (j < row.Count) {
							var tmpCell = row[j];
							var tmpHostColumn = this.UnfoldHostColumn(tmpCell.HostColumn, row.Index, false);
							DataGridColumn column = this.m_Grid.Columns.FindByColumnId(tmpHostColumn);
							if (column == null) {
								column = new DataGridColumn(this.m_Grid, tmpHostColumn, string.Empty) {
									Length = tmpCell.Length,
									LengthDefault = tmpCell.Length,
									Width = tmpCell.Length * this.m_Grid.DefaultCharWidth + 6
								};
								this.m_Grid.Columns.Add(column);
							}
							column.IsUsed = true;
							tmpCell.ColumnPtr = column;
							tmpCell.RowPtr = currentRow;
							currentRow?.AddCell(tmpCell);
							row.RemoveCell(j);
						}
						// The emptied continuation row is hidden, not removed.
						row.Visible = false;
					}
				}
			}

			// unfold DataGrid Header Rows
			for (int i = 0; i < this.m_Grid.Rows.HeaderCount; i++) {
				DataGridRow row = this.m_Grid.Rows.Find(i);
				if (row != null) {
					// Header rows fold by their absolute index, with no first-row offset.
					if ((i % this.FoldCount) == 0) {
						currentRow = row;
					} else {
						int j = 0;
						while (j < row.Count) {
							var tmpCell = row[j];
							var tmpHostColumn = this.UnfoldHostColumn(tmpCell.HostColumn, row.Index, true);
							string tmpCellText = tmpCell.Text.TrimEnd(' ');
							DataGridColumn column = this.m_Grid.Columns.FindByColumnId(tmpHostColumn);
							// While columns are neatly aligned, a header whose exact column is
							// unused snaps to the nearest column by its text length.
							if (column != null && column.IsUsed == false) {
								if (this.m_Grid.Columns.IsNeatlyAligned) {
									column = this.m_Grid.Columns.FindNearest(tmpHostColumn, tmpCellText.Length);
								}
							}
							if (column == null) {
								column = this.m_Grid.Columns.FindNearest(tmpHostColumn, tmpCellText.Length);
							}
							if (column == null) {
								column = new DataGridColumn(this.m_Grid, tmpHostColumn, tmpCellText) {
									Length = tmpCell.Length,
									LengthDefault = tmpCell.Length,
									Width = tmpCell.Length * this.m_Grid.DefaultCharWidth + 6
								};
								this.m_Grid.Columns.Add(column);
							}
							column.IsUsed = true;
							tmpCell.ColumnPtr = column;
							tmpCell.RowPtr = currentRow;
							currentRow?.AddCell(tmpCell);
							row.RemoveCell(j);
						}
						row.Visible = false;
					}
				}
			}

			// remove columns from the collection which are not used by any row and do not have any header option text
			for (int i = this.m_Grid.Columns.Count - 1; i >= 0; i--) {
				DataGridColumn coll = this.m_Grid.Columns[i];
				if (coll.IsUsed == false && coll.IsConfirmed == false) {
					if (string.IsNullOrEmpty(coll.Text)) {
						this.m_Grid.Columns.Remove(i);
					}
				}
			}
		}

		/// <summary>
		/// Translates a host screen column of a folded row to the unfolded DataGrid column id.
		/// </summary>
		/// <remarks>
		/// Each fold of a record moves the column id on by the width of the host screen.
		/// </remarks>
		/// <param name="hostColumn">The column of the cell on the host screen.</param>
		/// <param name="hostRow">The row of the green screen host data that contains the cell for which we need
		/// to calculate the unfolded column coordinate</param>
		private int UnfoldHostColumn(int hostColumn, int hostRow, bool hostFieldIsHeader)
		{
			// Data rows are offset by OutCount before the modulo, headers are not. Example:
			// FoldCount 2, OutCount 1, data row 4 gives fold 1, so column 12 on an 80-column
			// screen becomes 92.
			int foldCount = this.FoldCount;
			int xFolded = hostFieldIsHeader ? (hostRow % foldCount) : ((hostRow - this.m_Grid.DataGridField.HostField.OutCount) % foldCount);
			int psCols = this.m_Grid.DataGridField.Screen.PsCols;
			int unfoldedColumnId = hostColumn + xFolded * psCols;
			return unfoldedColumnId;
		}
	}
}
