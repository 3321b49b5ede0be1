using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Resources;
using ixrinia.Utilities;
using DateTime = System.DateTime;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
  public class OpenAccessJob : OpenAccessJobBase, IOpenAccessJob
  {
    const string HttpWwwIxriniaComOpenaccess = "http://www.ixrinia.com/openaccess";
    private Dictionary<string, CachedMessage> m_MessageCache;
    private PresentationSpace m_MarkerPS;

    public OpenAccessCache OpenAccessCache { get; }
    public Dictionary<string, CachedMessage> MessageCache
    {
      get
      {
		      return m_MessageCache ?? (m_MessageCache = new Dictionary<string, CachedMessage>());
      }
    }

    private IOpenAccessWebServices WebServices { get; }
    private IDispatcher Dispatcher { get; }
    private ILogger DataStreamLogger { get; }

    private CancellationTokenSource CancellationTokenSource { get; set; }

    public JobData CurrentJobData { get; set; }

    public override IEnumerable<Message> Messages => MessageCache.Values.Select(x => x.Message);

    public override IEnumerable<RecordFormat> RecordFormats => OpenAccessCache.RecordFormats;

    public Connection Connection
    {
      get { return WebServices.Connection; }
      set { WebServices.Connection = value; }
    }

    public string BaseUrl
    {
      get { return WebServices.BaseUrl; }
      set { WebServices.BaseUrl = value; }
    }


    /// <summary>
    /// Creates an instance of the OpenAccessJob class.
    /// </summary>
    public OpenAccessJob(IOpenAccessWebServices webServices, IDispatcher dispatcher, ILoggerFactory loggerFactory, OpenAccessCache openAccessCache)
      : base(loggerFactory)
    {
      WebServices = webServices ?? throw new ArgumentNullException(nameof(webServices));
      Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
      OpenAccessCache = openAccessCache ?? throw new ArgumentNullException(nameof(openAccessCache));
      CancellationTokenSource = new CancellationTokenSource();
      DataStreamLogger = loggerFactory.CreateLogger(LogCategory.DataStreamLogicalLayer);
      BaseUrl = "OBDERIO";
    }

    public override void AddMessage(Message message)
    {
      string urlSuffix = Message.BuildUrlSuffix(JobNumber, message.File, message.Id);
      var url = new Uri(MakeUrl(urlSuffix));
      MessageCache[url.AbsoluteUri] = new CachedMessage { Message = message, TimeStamp = DateTime.Now };
    }

    public override void AddRecordFormat(RecordFormat recordFormat)
    {
      if (recordFormat == null)
        throw new ArgumentNullException(nameof(recordFormat));
      OpenAccessCache.AddRecordFormat(recordFormat);
    }

    /// <summary>
    /// Check if a screen contains all the marker text
    /// </summary>
    /// <param name="isNewMarkerScreen">our marker screen might no longer be current - A new marker screen resets some values just to be safe</param>
    /// <returns>true; for success; otherwise, false.</returns>
		public bool CheckForMarkerScreen(HostScreenData screenData, out bool isNewMarkerScreen)
    {
			isNewMarkerScreen = false;

      // The namespace text at row 4, column 29 identifies the marker screen; the comparison
      // ignores case and the blanks around it, and any other screen returns false before job
      // settings are touched.
      string ns = screenData.ExtractText(4, 29, 38).Trim();
      if (string.Compare(ns, HttpWwwIxriniaComOpenaccess, StringComparison.OrdinalIgnoreCase) != 0)
        return false;

      //  We almost came here on a popup. We remember a screen read from OA on which a popup appeared
      //  and compare in a current screen in a region characteristic for the popup if it was there.
      if (CheckForPopup(screenData))
      {
        Logger.Info($"OA: Popup over marker screen identified.");
        return false;
      }

      Version = screenData.ExtractText(0, 60, 5).Trim();
      JobNumber = screenData.ExtractText(6, 13, 6);
      JobName = screenData.ExtractText(7, 13, 10).Trim();
      JobUser = screenData.ExtractText(8, 13, 10).Trim();
      string portNumber = screenData.ExtractText(9, 13, 5).Trim();
      BaseUrl = screenData.ExtractText(10, 13, 65).Trim();
      string timeStamp = screenData.ExtractText(11, 13, 26).Trim();
			// A changed timestamp is what marks a new marker screen; it must be compared before
			// TimeStamp is overwritten on the next line.
			isNewMarkerScreen = TimeStamp != timeStamp;
      TimeStamp = timeStamp;
      SystemName = screenData.ExtractText(12, 13, 8).Trim();
      DateFormat = screenData.ExtractText(13, 13, 3);
      // Indexing [0] needs ExtractText to return at least one character for these one-column
      // fields; the separators and symbols are not trimmed, so a blank is kept as a space.
      DateSeparator = screenData.ExtractText(14, 13, 1)[0];
      TimeSeparator = screenData.ExtractText(15, 13, 1)[0];
      // Setting DecimalFormat also sets DecimalSymbol and GroupingSymbol through the property
      // setter.
      DecimalFormat = screenData.ExtractText(16, 13, 1)[0];
      CurrencySymbol = screenData.ExtractText(17, 13, 1)[0];
      JobDate = screenData.ExtractText(18, 13, 6).Trim();
      TimeZone = screenData.ExtractText(19, 13, 10).Trim();
      UtcOffset = screenData.ExtractText(20, 13, 5).Trim();

      // A copy of the marker screen is kept so CheckForPopup can compare later screens against it.
      m_MarkerPS = new PresentationSpace(screenData.PS);

      if (Logger.IsEnabled(LogLevel.Trace))
      {
        Logger.Info($"OA: Version        = {Version}");
        Logger.Info($"OA: JobNumber      = {JobNumber}");
        Logger.Info($"OA: JobName        = {JobName}");
        Logger.Info($"OA: JobUser        = {JobUser}");
        Logger.Info($"OA: PortNumber     = {portNumber}");
        Logger.Info($"OA: BaseUrl        = {BaseUrl}");
        Logger.Info($"OA: SystemName     = {SystemName}");
        Logger.Info($"OA: DateFormat     = {DateFormat}");
        Logger.Info($"OA: DateSeparator  = {DateSeparator}");
        Logger.Info($"OA: TimeSeparator  = {TimeSeparator}");
        Logger.Info($"OA: DecimalFormat  = {DecimalFormat}");
        Logger.Info($"OA: DecimalSymbol  = {DecimalSymbol}");
        Logger.Info($"OA: GroupingSymbol = {GroupingSymbol}");
        Logger.Info($"OA: CurrencySymbol = {CurrencySymbol}");
        Logger.Info($"OA: JobDate        = {JobDate}");
        Logger.Info($"OA: TimeZone       = {TimeZone}");
        Logger.Info($"OA: UtcOffset      = {UtcOffset}");
        Logger.Info($"OA: TimeStamp      = {TimeStamp}");

      }

      return true;
    }

    /// <summary>
    /// This is a requirement for ignoring a marker screen which appears after Open Access is abandoned in console mode.
    /// Open Access throws away the job but does not restore the screen from before. Instead it draws the hardcoded
    /// default screen where it expects an abandoned call. To avoid this problem we compare the composition of the
    /// screen in two areas which is distinct for the default screen as long as Open Access is active. It deteriorates
    /// and becomes unusable as soon as the user navigates away from the first screen.
    /// </summary>
    /// <param name="screenData">current screen in console</param>
    /// <returns>true if we are on popup over a marker screen</returns>
    private bool CheckForPopup(HostScreenData screenData)
    {
      // With no marker screen remembered yet there is nothing to compare, so no popup is assumed.
      if (m_MarkerPS == null)
        return false;

      PresentationSpace currentPS = screenData.PS;

      // Both positions must still be input fields as on the marker screen; if either is not, the
      // screen is treated as covered by a popup.
      if (!(currentPS.HasAttribute(12, 6, HostAttributes.InputField) && currentPS.HasAttribute(19, 6, HostAttributes.InputField)))
        return true;

      // otherwise determine results in areas expected to be distinct but 
      // which would be unchanged until the user navigates away from the marker screen

      // exclude first line where the job number may change but job number present is expected in current screen
      string jobNumber = screenData.ExtractText(6, 13, 6);
      // A different numeric job number means the screen belongs to another job, so it is not
      // treated as a popup.
      if (JobNumber != jobNumber && int.TryParse(jobNumber, out var intJob))  // check for closed job and whether it is numeric
        return false;

      // for the default screen there are two regions where locations may be different but the data is unchanged
      int i = 0;
      // The first region runs from offset 0 to row 13, column 11; the second starts 27 cells later
      // and stops before the last row.
      var regionEnd = (int)currentPS.CalculateOffset(13, 11);

      for (var region = 0; region < 2; region++)
      {
        for (int j = i; j < regionEnd; j++)
        {
          // Only the low 29 bits of each cell are compared; the higher bits are masked off on both
          // sides.
          uint currentChar = (currentPS[j] & 0x1FFFFFFFu);
          uint markerChar = (m_MarkerPS[j] & 0x1FFFFFFFu);

          if (currentChar != markerChar)
            return true;     // some field changed
        }

        i = regionEnd + 27;   //  The second region begins 27 characters later
        regionEnd = currentPS.Length - currentPS.Columns;
      }
      return false;    // no changes found
    }

    public async Task<JobData> GetScreenAsync(CancellationToken cancellationToken)
    {
      Logger.Info("OA: Calling OAGET.php");
      try
      {
        // Read the cached marker screen and check if Java has written a response. If not try again until it did.
        string xml;
        // An empty or whitespace reply means no response has been written yet, so the request
        // repeats until text arrives or the token cancels.
        do
        {
          xml = await WebServices.GetScreenAsync(JobNumber, cancellationToken).ConfigureAwait(false);
        } while (string.IsNullOrWhiteSpace(xml));

        Logger.Info("OA: OAGET.php responded");
        // LastJobData takes the previous screen before parsing, even when parsing later yields
        // null and CurrentJobData is left unchanged.
        LastJobData = CurrentJobData;

        var result = await JobDataFromXmlAsync(xml, cancellationToken).ConfigureAwait(false);
        if (result == null)
          return null;

        CurrentJobData = result;
        return result;
      }
      catch (Exception e)
      {
        Logger.Error(e, $"OA: Error while processing received screen: {e.Message}");
        throw;
      }
    }

		public bool PostScreen(HostScreen screen, VirtualKey virtualKey)
		{
			var xml = WriteXml(screen, virtualKey);
			// An empty string from WriteXml means no update was made, so nothing is posted and
			// false is returned.
			if (!string.IsNullOrEmpty(xml))
			{
        DataStreamLogger.DebugHex(xml, true);
        Logger.Info("OA: Calling OAPOST.php");
        Logger.Debug(LogFormatHelper.FormatXml(xml));

        // The post runs on the dispatcher and true is returned before it completes; the result or
        // error arrives through the events.
        Dispatcher.RunAsync(async () =>
				{
					try
					{
            var result = await WebServices.PostScreenAsync(JobNumber, xml, CancellationTokenSource.Token).ConfigureAwait(false);
            OnPostScreenFinished(result);
					}
					catch (Exception exception)
					{
						OnOpenAccessError("PostScreen exception: ", exception.Message, exception);
					}
				});
				return true;
			}
			return false;
		}

    public override void PostCommand(string command)
    {
      Logger.Info($"OA: Calling OAPOSTCMD.php (\"{command}\")");

      Dispatcher.RunAsync(async () =>
      {
        try
        {
          var result = await WebServices.PostCommandAsync(JobNumber, command, CancellationTokenSource.Token).ConfigureAwait(false);
          OnPostCommandFinished(result);
        }
        catch (Exception exception)
        {
          OnOpenAccessError("PostCommand exception: ", exception.Message, exception);
        }
      });
    }

		public void ExitOpenAccessMode(bool mode)
		{
			Logger.Info($"OA: Calling OAMODE.php (mode {mode})");

      Dispatcher.RunAsync(async () =>
      {
        try
        {
          await WebServices.ExitOpenAccessModeAsync(JobNumber, CancellationTokenSource.Token).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
          OnOpenAccessError("PutMode exception: ", exception.Message, exception);
        }
      });
    }

    public void CancelOutstandingRequests()
    {
      // Cancels every request using the current token; a new source is created so later requests
      // are not cancelled at once.
      CancellationTokenSource.Cancel();
      CancellationTokenSource = new CancellationTokenSource();
    }

		private string WriteXml(HostScreen screen, VirtualKey virtualKey)
		{
			// Update the FormatData
			if (!CurrentJobData.UpdateJobData(screen, virtualKey))
			{
				LastJobData = CurrentJobData;
				return "";
			}
			foreach (var formatData in CurrentJobData.FormatData)
			{
				// Adjust the indicator array for the virtual key value
				formatData.SetAllIndicators(virtualKey);
			}

			// We must write the Xml after updating the job data
			var xml = CurrentJobData.JobXml(virtualKey);

			// Add the declaration for the web-service request and return the XML string
			var xmlWithHeader = new XDeclaration("1.0", "UTF-8", "yes") + "\n" + xml;
			return xmlWithHeader.ToString();
		}

    public void ClearJobData()
    {
      CurrentJobData = null;
      LastJobData = null;
    }

    public override string MakeUrl(string suffix)
    {
      return WebServices.MakeUrl(suffix);
    }

    public event PostScreenFinishedHandler PostScreenFinished;
    public event PostCommandFinishedHandler PostCommandFinished;
    public event OpenAccessErrorHandler OpenAccessError;

    private void OnPostScreenFinished(string message)
    {
      Logger.Info("OA: OAPOST.php responded");
      Logger.Debug("OA: Response: {0}", message);
      PostScreenFinished?.Invoke(message);
    }

    private void OnPostCommandFinished(string message)
    {
      Logger.Info("OA: OAPOSTCMD.php responded");
      Logger.Debug("OA: Response: {0}", message);
      PostCommandFinished?.Invoke(message);
    }

    private void OnOpenAccessError(string prefix, string message, Exception exception)
    {
      string fullMessage = prefix + message;
      // create standard debug message, then call event for any additional processing
      Logger.Error(exception, $"OA: Error - {fullMessage}");
      OpenAccessError?.Invoke(fullMessage, exception);
    }

    public override Message GetMessage(string msgFile, string msgId)
    {
      var urlSuffix = Message.BuildUrlSuffix(JobNumber, msgFile, msgId);
      var url = new Uri(MakeUrl(urlSuffix));
      // A missing entry is added empty with a null TimeStamp, so the branch below always fetches
      // it.
      if (!MessageCache.TryGetValue(url.AbsoluteUri, out var value))
      {
        value = new CachedMessage();
        MessageCache.Add(url.AbsoluteUri, value);
      }

      // Cached messages are reused for one day; for example, a message stored yesterday at 09:00
      // is fetched again after 09:00 today.
      if (value.TimeStamp != null && value.TimeStamp > DateTime.Now - TimeSpan.FromDays(1))
      {
        //  still good
        Logger.Info($"OA: Using cached message for {msgId.ToString()}. Timestamp: {value.TimeStamp.ToString()}");
      }
      else
      {
        Logger.Info($"OA: Calling OAGETDDSMSG.php");
        // must use Run here to avoid deadlock
        var message = Dispatcher.Run(() => WebServices.GetMessageAsync(JobNumber, msgFile, msgId, CancellationToken.None), CancellationToken.None);
        Logger.Info("OA: Retrieved message " + msgId);
        Logger.Debug(LogFormatHelper.FormatXml(message.Text));

        value.TimeStamp = DateTime.Now;
        value.Message = message;
      }
      return value.Message;
    }

    public override async Task<RecordFormat> GetRecordFormatAsync(RecordFormatKey key, DateTime serverTimeStamp, CancellationToken cancelToken)
    {
      // A cache hit for this key and server timestamp skips the web request.
      if (OpenAccessCache.TryGetValue(key, serverTimeStamp, out var result))
        return result;

      Logger.Info("OA: Getting format " + key.SourceUrl);

      var response = await WebServices.GetRecordFormatAsync(key.SourceUrl, cancelToken).ConfigureAwait(false);
      using (var stringReader = new StringReader(response))
      using (var xmlNonvalidReader = new XmlFilterInvalidCharsStreamReader(stringReader))
      using (var xmlReader = XmlReader.Create(xmlNonvalidReader))
      {
        var xdocument = XDocument.Load(xmlReader);

        Logger.Info("OA: Retrieved format " + key.SourceUrl);
        Logger.Debug(xdocument.Element("fmt") is XElement fmtElement ? LogFormatHelper.FormatXml(fmtElement.ToString()) : null);

        result = new RecordFormat(xdocument.Element("fmt"));
        // The value returned by the cache is used, which may differ from the instance just built.
        result = OpenAccessCache.AddOrUpdate(key, result);
        return result;
      }
    }

    public override async Task<RequestedRows> GetSubfileRowsAsync(string jobNumber, RecordFormat recordFormat, int fromRecord, int recordsToRead, List<string> hiddenColumnsToPopulate, CancellationToken cancelToken)
    {
      // The JobNumber property is passed, not the jobNumber parameter.
      var subfileXml = await WebServices.GetSubfileRowsAsync(JobNumber, recordFormat, fromRecord, recordsToRead,
        hiddenColumnsToPopulate, cancelToken).ConfigureAwait(false);

      return await CreateRowsRequestResultFromXmlAsync(subfileXml, cancelToken).ConfigureAwait(false);
    }

    public class CachedMessage
    {
      public DateTime? TimeStamp { get; set; }
      public Message Message { get; set; }
    }
  }
}
