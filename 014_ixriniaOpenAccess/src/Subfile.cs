using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.OpenAccess;

/// <summary>
/// Describes one paged list of host records. Its geometry comes from the record format's start and
/// end rows and its fold size.
/// </summary>
[DebuggerDisplay("Name({Name})")]
public class Subfile
{
  private RecordFormat m_RecordFormat;
  private int m_LastRecord = -1;
  private readonly List<RecordFormatData> m_InitialRowData;
  private readonly List<string> m_HiddenColumnsToPopulate;

  public int InitialRecordToShow { get; set; } = -1;

  public JobData Owner { get; }

  public string Name { get; internal set; }

  public RecordFormat RecordFormat
  {
    get => m_RecordFormat;
    // FoldSize is the number of screen rows one record spans. ScrollSize is the number of whole
    // records that fit between StartRow and EndRow. For example, rows 5 to 16 with fields on rows
    // 5 and 6 give a fold of 2 and a scroll size of 6.
    internal set
    {
      m_RecordFormat = value;

      // Determine the number of rows in a fold (there may be multiple fields wide there
      int foldSize = 1;
      foreach (var fmtField in m_RecordFormat.Fields)
      {
        if (fmtField.Usage == Usage.Hidden)
          continue;

        // Program fields count toward the fold even when they lie outside the row range.
        if (fmtField.Usage == Usage.Program || fmtField.Row >= m_RecordFormat.StartRow && fmtField.Row <= m_RecordFormat.EndRow)
          foldSize = Math.Max(foldSize, fmtField.Row - m_RecordFormat.StartRow + 1);
      }

      FoldSize = foldSize;

      // Determine number of rows this subfile shows
      ScrollSize = (m_RecordFormat.EndRow - m_RecordFormat.StartRow + 1) / foldSize;
    }
  }

  // Value of the 'More/Bottom' marker (a '+' indicates more records to come)
  public string MoreMarker { get; internal set; }

  public string BottomMarker { get; internal set; }

  // Index 0 is the first row to show
  public int ScrollIndex { get; internal set; }

  // Indicates the number of rows this subfile shows (pagesize)
  public int ScrollSize { get; private set; }

  // Scrolled row 0 is FirstRecord
  public int FirstRecord { get; internal set; }

  /// <summary>
  /// The last record is known only when the host reports the end and no page-down is pending.
  /// Otherwise the result is -1.
  /// </summary>
  public int LastRecord
  {
    get
    {
      // Unless we're at the end and not paging down, there's no way to know
      // Prior to reaching the end, the scrollbar is rounded and may happen
      // to end exactly where the last record is.
      // This also means the grid control is 'virtual' - it returns shows as 
      // elements that don't exist.  We should return -1 here when not glued
      // to the end.
      if (IsPageDown || !IsAtEnd)
        return -1;
      return m_LastRecord;
    }
    internal set => m_LastRecord = value;
  }

  /// <summary>
  /// Returns -1 whenever LastRecord is unknown.
  /// </summary>
  public int RecordCount
  {
    get
    {
      if (LastRecord < 0)
        return -1;
      return LastRecord - FirstRecord + 1;
    }
  }

  public bool IsAtEnd { get; internal set; }
  public bool IsPageUp { get; internal set; }
  public bool IsPageDown { get; internal set; }
  public bool IsProtected { get; internal set; }

  /// <summary>
  /// This is false only when paging is possible in both directions.
  /// </summary>
  public bool IsScrollable => !IsPageUp || !IsPageDown;

  public int FoldSize { get; private set; }

  public IReadOnlyList<RecordFormatData> InitialRowData => m_InitialRowData.AsReadOnly();

  // This is only true if we're using table display mode and should position the initial record at the top
  public bool ShouldPositionInitialRecordAtTop { get; set; }

  // This is only true if we're using table display mode and should position the cursor on the initial record
  public bool ShouldSetCursorOnInitialRecord { get; set; }

  public Subfile(JobData owner)
  {
    Owner = owner;
    MoreMarker = "+";
    BottomMarker = " ";
    ScrollIndex = 0;
    FirstRecord = 0;
    LastRecord = -1;
    IsAtEnd = false;
    IsPageUp = false;
    IsPageDown = false;
    m_InitialRowData = [];
    m_HiddenColumnsToPopulate = [];
  }

  /// <summary>
  /// Duplicate record numbers and negative record numbers are ignored, so the first row added for a
  /// number wins.
  /// </summary>
  public void AddInitialRowData(RecordFormatData fmtData)
  {
    if (m_InitialRowData.Any(rfd => rfd.RecordNumber == fmtData.RecordNumber))
      return;

    if (fmtData.RecordNumber < 0)
      return;

    m_InitialRowData.Add(fmtData);
  }

  public void AddHiddenColumnToPopulate(string column)
  {
    m_HiddenColumnsToPopulate.Add(column);
  }

  /// <summary>
  /// This returns the live list, not a copy.
  /// </summary>
  public List<string> HiddenColumnsToPopulate()
  {
    return m_HiddenColumnsToPopulate;
  }

  /// <summary>
  /// The rows returned are reassigned to this subfile before the caller sees them.
  /// </summary>
  public async Task<RequestedRows> RequestRowsAsync(int startRecord, int numberOfRecords, CancellationToken cancellationToken)
  {
    var requestedRows = await Owner.OpenAccessJob.GetSubfileRowsAsync(Owner.JobNumber, RecordFormat, startRecord, numberOfRecords, HiddenColumnsToPopulate(), cancellationToken).ConfigureAwait(false);

    // Remap any new RecordFormatData objects to this subfile (old mapping is discarded)
    RemapFormatDataForSubfile(requestedRows);

    return requestedRows;
  }

  void RemapFormatDataForSubfile(RequestedRows requestedRows)
  {
    foreach (var fmtData in requestedRows.Rows)
      fmtData.Subfile = this;
  }

  public class Builder
  {
    public JobData.Builder JobDataBuilder { get; }

    public RecordFormat.Builder ControlRecordFormatBuilder { get; }
    public RecordFormat.Builder SubfileRecordFormatBuilder { get; }

    public Subfile Subfile { get; }

    public bool IsPageDown
    {
      get => Subfile.IsPageDown;
      set => Subfile.IsPageDown = value;
    }

    public bool IsPageUp
    {
      get => Subfile.IsPageUp;
      set => Subfile.IsPageUp = value;
    }

    public bool IsAtEnd
    {
      get => Subfile.IsAtEnd;
      set => Subfile.IsAtEnd = value;
    }

    public int FirstRecord
    {
      get => Subfile.FirstRecord;
      set => Subfile.FirstRecord = value;
    }

    public int LastRecord
    {
      get => Subfile.LastRecord;
      set => Subfile.LastRecord = value;
    }

    private int LastRecordNumber { get; set; } = -1;

    /// <summary>
    /// Builds a synthetic control format and subfile format pair. The control format sits on the
    /// row just above startRow, and the subfile format covers height rows.
    /// </summary>
    internal Builder(JobData.Builder jobDataBuilder, string subfileName, int startRow, int height)
    {
      string subfileControlName = subfileName + "CTL";

      JobDataBuilder = jobDataBuilder;

      ControlRecordFormatBuilder = new RecordFormat.Builder
      {
        Type = "SFLCTL",
        Name = subfileControlName,
        Library = subfileName,
        File = subfileControlName,
        StartRow = startRow - 1,
        EndRow = startRow - 1,
        AssociatedFormat = subfileName
      };

      ControlRecordFormatBuilder.AddKeyword(new Keyword("SFLCTL", subfileName));
      // The page size is the height, and the subfile size starts at 100.
      ControlRecordFormatBuilder.AddKeyword(new Keyword("SFLSIZ", "100")); // 100 records, if 'more...', SFLSIZ set to 100 + new additions (total number of records in subfile)
      ControlRecordFormatBuilder.AddKeyword(new Keyword("SFLPAG", height.ToString()));

      SubfileRecordFormatBuilder = new RecordFormat.Builder
      {
        Type = "SFL",
        Name = subfileName,
        Library = subfileName,
        File = subfileName,
        StartRow = startRow,
        EndRow = startRow + height - 1,
        AssociatedFormat = subfileControlName
      };
      SubfileRecordFormatBuilder.AddKeyword(new Keyword("SFL", string.Empty));

      JobDataBuilder.OpenAccessJob.AddRecordFormat(ControlRecordFormatBuilder.RecordFormat);
      JobDataBuilder.OpenAccessJob.AddRecordFormat(SubfileRecordFormatBuilder.RecordFormat);

      // Both formats are registered with the job before the subfile is created, so the
      // RecordFormat setter can compute the fold size.
      Subfile = new Subfile(jobDataBuilder.InternalJobData)
      {
        Name = subfileName,
        RecordFormat = SubfileRecordFormatBuilder.RecordFormat
      };

      JobDataBuilder.InternalJobData.AddSubfile(Subfile);
    }

    public RecordFormatField.Builder CreateColumn(string name, string dataType, Usage usage, int column, int row, int width)
    {
      var columnBuilder = SubfileRecordFormatBuilder.BuildRecordFormatField(name);
      columnBuilder.DataType = dataType;
      columnBuilder.Usage = usage;
      columnBuilder.OriginalColumn = column;
      columnBuilder.OriginalRow = row;
      columnBuilder.OriginalLength = width;
      return columnBuilder;
    }

    /// <summary>
    /// Record numbers continue from the highest one created so far, and start at 0.
    /// </summary>
    public void CreateRow(params string[] cells)
    {
      CreateRow(LastRecordNumber + 1, cells);
    }

    /// <summary>
    /// Cells are matched to fields by position, so there cannot be more cells than fields.
    /// </summary>
    public void CreateRow(int recordNumber, params string[] cells)
    {
      var fmt = SubfileRecordFormatBuilder.RecordFormat;
      var builder = JobDataBuilder.BuildFormatData(SubfileRecordFormatBuilder.RecordFormat);
      builder.Subfile = Subfile;
      builder.RecordNumber = recordNumber;
      LastRecordNumber = Math.Max(recordNumber, LastRecordNumber);
      int index = 0;
      foreach (var cell in cells)
      {
        builder.Add(fmt.Fields[index], cell);
        ++index;
      }
    }
  }
}
