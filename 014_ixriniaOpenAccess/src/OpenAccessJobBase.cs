/*
 * Holds the state and helpers shared by Open Access jobs. This covers job identity, regional
 * number and date settings with defaults set in the constructor, and abstract operations for
 * record formats, messages, commands and subfile rows that a derived class supplies. Subfile reads
 * parse the returned XML into a JobData through JobDataFromXmlAsync and turn it into a
 * RequestedRows. An empty reply, or one with no usable rows, comes back as an end-of-file result.
 * LoadCombinedXml routes formats and messages from one combined document into the abstract add
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Utilities;
using DateTime = System.DateTime;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
	/// <summary>
	/// Result of one subfile read: the first record number returned, whether the end was reached,
	/// and the rows themselves.
	/// </summary>
	public struct RequestedRows
	{
		public RequestedRows(int startRow, bool endOfFile, IReadOnlyCollection<RecordFormatData> rows)
		{
			StartRow = startRow;
			EndOfFile = endOfFile;
			m_Rows = rows;
		}

		private readonly IReadOnlyCollection<RecordFormatData> m_Rows;
		private static readonly IReadOnlyCollection<RecordFormatData> s_ReadOnlyRows = new List<RecordFormatData>();

		public int StartRow { get; }
		public bool EndOfFile { get; }
		/// <summary>
		/// A default-constructed struct has no row list, so this falls back to one shared empty
		/// list and Rows is never null.
		/// </summary>
		public IReadOnlyCollection<RecordFormatData> Rows => m_Rows ?? s_ReadOnlyRows;
	}

	public abstract class OpenAccessJobBase
	{
		// 5250 screen sizes: 24 x 80, and 27 x 132 in wide mode.
		public const int ScreenRows = 24;
		public const int ScreenColumns = 80;
		public const int ScreenRows132 = 27;
		public const int ScreenColumns132 = 132;

		private char m_DecimalFormat;

		/// <summary>
		/// Identifies a record format by library, file and field, and carries the URL the format is
		/// fetched from.
		/// </summary>
		public struct RecordFormatKey
		{
			public string Library => m_Library;
			public string File => m_File;
			public string Field => m_Field;
			public string SourceUrl => m_SourceUrl;

			public RecordFormatKey(string libary, string file, string field, string sourceUrl)
			{
				m_Library = libary;
				m_File = file;
				m_Field = field;
				m_SourceUrl = sourceUrl;
			}

			public string m_Library;
			public string m_File;
			public string m_Field;
			public string m_SourceUrl;
		}

		public abstract Task<RequestedRows> GetSubfileRowsAsync(string jobNumber, RecordFormat recordFormat, int fromRecord, int recordsToRead, List<string> hiddenColumnsToPopulate, CancellationToken cancelToken);
		public abstract IEnumerable<Message> Messages { get; }
		public abstract IEnumerable<RecordFormat> RecordFormats { get; }

		public abstract void AddRecordFormat(RecordFormat recordFormat);
		public abstract void AddMessage(Message message);
		public abstract Task<RecordFormat> GetRecordFormatAsync(RecordFormatKey key, DateTime timeStamp, CancellationToken cancelToken);
		public abstract Message GetMessage(string file, string id);
		public abstract void PostCommand(string command);

    private bool IsSubfileEmpty(JobData jobData)
		{
      if (jobData.FormatData.Count == 0)
        return true;

      // The range is taken from the first and last entries only, so their order decides the
      // outcome; for example first 5 and last 3 gives a negative span and counts as empty.
      int first = jobData.FormatData.First().RecordNumber;
      int last = jobData.FormatData.Last().RecordNumber;
      return (first == -1 && last == -1) || last - first < 0;
		}

    protected async Task<RequestedRows> CreateRowsRequestResultFromXmlAsync(string subfileXml, CancellationToken cancellationToken)
    {
      if (string.IsNullOrWhiteSpace(subfileXml))
        return CreateEmptyRequestedRows();

      // A null job means the XML held no format data, and it is treated the same as an empty
      // subfile.
      var jobData = await JobDataFromXmlAsync(subfileXml, cancellationToken).ConfigureAwait(false);
      if (jobData != null && !IsSubfileEmpty(jobData))
        return new RequestedRows(jobData.FormatData.First().RecordNumber, false, jobData.FormatData);
      return CreateEmptyRequestedRows();
    }

		protected RequestedRows CreateEmptyRequestedRows()
		{
			// StartRow -1 with EndOfFile true marks a read that produced nothing.
			return new RequestedRows(-1, true, new List<RecordFormatData>());
		}

    public RegionInfo RegionInfo { get; set; }
		public string Version { get; internal set; }
		public string JobNumber { get; internal set; }
		public string JobName { get; internal set; }
		public string JobUser { get; internal set; }
		public string SystemName { get; internal set; }
		public string DateFormat { get; internal set; }
		public char DateSeparator { get; internal set;}
		public char TimeSeparator { get; internal set; }
		public char DecimalSymbol { get; internal set; }
		public char GroupingSymbol { get; internal set; }
		public char CurrencySymbol { get; internal set; }
		public string JobDate { get; internal set; }
		public string TimeZone { get; internal set; }
		public string UtcOffset { get; internal set; }
		public string TimeStamp { get; internal set; }
    public JobData LastJobData { get; protected set; }

    public char DecimalFormat
    {
      get { return m_DecimalFormat; }
      set
      {
        m_DecimalFormat = value;
        // Each known code sets the decimal and grouping symbols to match it; for example 'I' gives
        // 1.234,567. An unknown code is still stored, but the symbols keep their previous values
        // and an error is logged.
        switch (value)
        {
          case ' ':
            // 1,234.567
            DecimalSymbol = '.';
            GroupingSymbol = ',';
            break;

          case 'I':
            // 1.234,567
            DecimalSymbol = ',';
            GroupingSymbol = '.';
            break;

          case 'J':
            // 1 234,567
            DecimalSymbol = ',';
            GroupingSymbol = '.';
            break;

          default:
            {
              Logger.Error("OA: Unexpected decimal format: '" + value + "'");
            }
            break;
        }
      }
    }

    internal ILogger Logger { get; }

    protected OpenAccessJobBase(ILoggerFactory loggerFactory)
    {
      // The logger is created before the defaults below because the DecimalFormat setter can log
      // an error.
      Logger = loggerFactory.CreateLogger(LogCategory.OpenAccessService);

      // Initialize the toggled attribute values to the defaults
      DateFormat = "ISO";
      DateSeparator = '-';
      TimeSeparator = ':';
      // Going through the setter with a blank code selects a period for decimals and a comma for
      // grouping.
      DecimalFormat = ' ';
      DecimalSymbol = '.';
      GroupingSymbol = ',';
      CurrencySymbol = '$';
      SystemName = string.Empty;
      JobName = string.Empty;
      JobNumber = string.Empty;
      JobUser = string.Empty;
      Version = string.Empty;
      // Today's date in yyyy-MM-dd form serves as the job date until real job values are assigned.
      JobDate = DateTime.Now.ToString("yyyy-MM-dd");
      TimeZone = "QN0500EST3";
      UtcOffset = "-0400";
    }

    /// <summary>
    /// Retrieves the JobData object from a given Xml string.
    /// </summary>
    public async Task<JobData> JobDataFromXmlAsync(string xml, CancellationToken cancellationToken)
    {
      Logger.Info("OA: Received response - reading Xml");
      Logger.Debug(LogFormatHelper.FormatXml(xml));

      var jobData = new JobData(this);
      await jobData.LoadJobXmlAsync(xml, cancellationToken).ConfigureAwait(false);

      // A job without any format data comes back as null, so callers check for null rather than
      // for an empty job.
      return jobData.FormatData.Count == 0 ? null : jobData;
    }

    /// <summary>
    /// Load message and record format Xml.
    /// </summary>
    public virtual void LoadCombinedXml(XElement rootNewlookElement)
		{
			// Create RDMLX field formats
      rootNewlookElement.XPathSelectElements("/NL/Fmts/fmt").ForEach(fmt => AddRecordFormat(new RecordFormat(fmt)));
			// Create RDMLX messages
      rootNewlookElement.XPathSelectElements("/NL/Msgs/msg").ForEach(msg => AddMessage(new Message(msg)));
		}

    public virtual string MakeUrl(string suffix)
    {
      var sb = new System.Text.StringBuilder("http://");
      if (!sb.ToString().EndsWith("/", StringComparison.Ordinal))
        sb.Append('/');
      sb.Append(suffix.TrimStart('/'));

      return sb.ToString();
    }
  }
}
