/*
 * Defines the full data grid field: a screen field (IField) that is also an IDataGrid, with font
 * and variable facets. Its members fall into four groups. Data-source settings are the connection
 * string, command, cursor, lock and server types, and Source. Paging and loading state covers
 * ActivePage, MaxPages, BlockSize, LoadAllRecords, LoadedPercent and RequestMoreData. Presentation
 * covers the caption, color pairs, scroll bars and headers, and event hooks are held as strings.
 * Rows, columns and cells are addressed by plain Int32 indexes in the operations at the end.
 */
using System;

using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface IDataGridField : IField, IDataGrid, IFontFacet, IVariableFacet
    {
        /// <summary>
        /// ActiveCell can be set with a cell object and SetActiveCell with row and column indexes,
        /// and RowIndex and ColIndex are settable on their own.
        /// </summary>
        IDataGridCell ActiveCell { get; set; }
        int ActivePage { get; }
        bool AllowDrop { get; set;  }
        bool AutoFitColumns { get; set; }
        Int32 BackColorRepeat { get; set; }
        Int32 BlockSize { get; set; }
        LookColor CaptionBackColor { get; set; }
        LookColor CaptionForeColor { get; set; }
        String CaptionText { get; set; }
        Int32 ColCount { get; }
        Int32 ColIndex { get; set; }
        DBCommandType CommandType { get; set; }
        String ConnectionString { get; set; }
        DBCursorLocation CursorLocation { get; set; }
        DBCursorType CursorType { get; set; }
        /// <summary>
        /// The Data, DataAlt, Entry and Heading color pairs repeat those on IDataGridColumn; they
        /// are settable here but get-only on a column.
        /// </summary>
        LookColor DataAltBackColor { get; set;  }
        LookColor DataAltForeColor { get; set;  }
        LookColor DataBackColor { get; set; }
        LookColor DataForeColor { get; set; }
        String DateFormat { get; }
        String DefaultOption { get; set; }
        String DefaultOptionDescription { get; }
        IDataGridCell DroppedFilesCell { get; set;  }
        Collection DroppedFiles { get; set;  }
		LookColor EntryBackColor { get; set;  }
		LookColor EntryForeColor { get; set;  }
        String ErrorMessage { get; }
        IDataGridCell FirstVisibleCell { get; set;  }
        Int32 FoldCount { get; set;  }
        Boolean GroupStart { get; set;  }
        Boolean HasScrollUp { get; }
        Boolean HasScrollDown { get; }
        LookColor HeadingBackColor { get; set; }
        LookColor HeadingForeColor { get; set; }
        Int32 HeadRows { get; }
        Boolean HideDataGridThumb { get; }
        String ImageList { get; set; }
        DataGridInitialRow InitialRow { get; }
        Boolean IsScrollable { get; }
        Boolean IsPaged { get; }
        String LastOption { get; }
        Int32 LastScroll { get; set; }
        Boolean LoadAllRecords { get; set;  }
        Int32 LoadedPercent { get; }
        DBLockType LockType { get; set;  }
        String Marker { get; }
        Int32 MaxPages { get; }
        /// <summary>
        /// Each On... property holds a String rather than a delegate. OnOptionSubmit among them is
        /// a method. OnChange here is a String, whereas IDataGridCell.OnChange is a method.
        /// </summary>
        String OnBeginEdit { get; set;  }
        String OnBOF { get; set;  }
        String OnChange { get; set;  }
        String OnClick { get; set;  }
        String OnColumnResize { get; set;  }
        String OnDblClick { get; set;  }
        String OnDrop { get; set;  }       
        String OnEndEdit { get; set;  }
		String OnEOF { get; set;  }
        String OnGotFocus { get; set;  }
        String OnLoadRecord { get; set;  }
        String OnLostFocus { get; set;  }
        String OnOption { get; set;  }
        void OnOptionSubmit();
        String OnScroll { get; set;  }
        String OnShowOptions { get; set;  }
        String OnSort { get; set;  }
        String OnAllRecordsLoaded { get; set;  }
        String OptionColumn { get; set;  }
        IDataGridColumn OptionColumnObject { get; }
        String Options { get; set; }
        Boolean ReadOnly { get; set; }
        Int32 RowCount { get; }
        Int32 RowIndex { get; set;  }
        DBServerType Server { get; set;  }
        Boolean ShowCaption { get; set; }
		Boolean ShowColumnHeaders { get; set;  }
        Boolean ShowColumns { get; set; }
        ShowScroll ShowHorzScrollBar { get; set; }
        Boolean ShowProgressBar { get; set;  }
        ShowScroll ShowVertScrollBar { get; set; }
        String Source { get; set; }
        Int32 SubfileHeight { get; }
        Int32 SubfileWidth { get; }
		Boolean UseHostColors { get; set;  } 
        Int32 HeaderRowCount { get; }
        Int32 DataRowCount { get; }

        /// <summary>
        /// Click's argument defaults to null, so it can be called without naming what was clicked.
        /// Click and SelectOption both return a TriggerResult.
        /// </summary>
        TriggerResult Click(Object clickedOn = null);
        TriggerResult SelectOption(String option);
        Boolean AddRecord();
		Boolean Clear();
		Boolean Clear(Boolean removeColumns);
        Boolean DataBind();       
		Boolean DataBindNoThrow();       
        Boolean DataUnbind();
		Boolean DeleteColumn(Int32 iColIndex);
		Boolean DeleteRecord(Int32 iRecord);
        /// <summary>
        /// EnsureVisible and SetActiveCell take the row index before the column index, whereas
        /// SearchColumn takes the column index before its start row. Because all of these are
        /// Int32, swapping the order still compiles.
        /// </summary>
        Boolean EnsureVisible(Int32 rowIndex, Int32 columnIndex);
        Int32 GetFirstVisibleColumn();
        Int32 GetFirstVisibleRow();
        Boolean InsertColumn(Int32 iColIndex, String title, DataGridCellType type);
        /// <summary>
        /// The array arrives as Object together with the index of the column to take from it, so
        /// its type is not checked at compile time.
        /// </summary>
        Boolean InsertColumnArray(Int32 columnIndex, Object array, int arrayColumnIndex);
        Boolean InsertRow(Int32 iRowIndex);
        Boolean Refresh();
        /// <summary>
        /// RequestMoreData gives no result, so callers read members such as RowCount or
        /// LoadedPercent afterwards to see what changed.
        /// </summary>
        void RequestMoreData(Int32 iFromRowIndex);
        Int32 SearchColumn(Int32 iColIndex, Int32 iStartRow, String findText, Boolean caseSensitive);
        void SetActiveCell(Int32 iRowIndex, Int32 iColumnIndex);
        /// <summary>
        /// The sort order is a plain Int32, not an enum, so no type restricts which values are
        /// passed.
        /// </summary>
        Boolean SortColumn(Int32 iColIndex, Int32 iSortOrder);
    }
}
