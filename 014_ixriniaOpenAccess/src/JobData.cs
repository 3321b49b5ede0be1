/*
 * Holds the state of one Open Access job screen: it loads job XML into record format data, subfile
 * rows and messages, and resolves each format's definition through the owning job. ApplyJobData
 * then turns that data into fields, windows and presentation space cells on a HostScreen. After a
 * key press, UpdateJobData reads field values back, runs keyword and indicator checks, and handles
 * paging and fold toggles locally, and JobXml serialises the result. The usual order is a load,
 * ApplyJobData, UpdateJobData, then JobXml; these steps share the format list, subfile list, error
 * message list, ErrorField and the scroll and cursor state. Screens persist either as .nljob XML
 * or as the base text format followed by a base64 OADATA block, and the nested Builder assembles
 * instances from record formats built in code.
 */
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Image = System.Drawing.Image;

#pragma warning disable 1591

namespace ixrinia.OpenAccess
{
  public sealed partial class JobData : HostScreenData, ICcsidProvider
  {
    /// <summary>
    /// The job this data belongs to; it supplies record formats, messages, the logger and the
    /// previous screen's data (LastJobData), and clones share the same instance.
    /// </summary>
    public OpenAccessJobBase OpenAccessJob { get; }
    public string JobNumber { get; private set; }
    public string JobName { get; private set; }
    public string JobUser { get; private set; }

    /// <summary>
    /// Not readonly because LoadCombinedXml replaces it with a copy of the job's messages;
    /// validation and paging then insert, append and remove entries.
    /// </summary>
    private List<Message> m_ErrorMessages = new List<Message>();

    /// <summary>
    /// Each read wraps whichever list is current, so a wrapper taken before LoadCombinedXml keeps
    /// showing the replaced list.
    /// </summary>
    public ReadOnlyCollection<Message> ErrorMessages => m_ErrorMessages.AsReadOnly();

    /// <summary>
    /// Field of the earliest-positioned validation error; AddErrorMessage sets it and moves the
    /// cursor there, and ClearValidationErrorMessages resets it to null.
    /// </summary>
    public HostField ErrorField { get; private set; }

    /// <summary>
    /// Filled by LoadJobXmlAsync for each format that has a rows element, and by
    /// ResolveSubfileReference when a control format names a subfile not loaded yet; lookups by
    /// name return the first match.
    /// </summary>
    private readonly List<Subfile> m_Subfiles = new List<Subfile>();
    public ReadOnlyCollection<Subfile> Subfiles => m_Subfiles.AsReadOnly();

    /// <summary>
    /// Kept in load order with one entry per subfile row; JobXml regroups consecutive subfile
    /// entries that share a name under one rows element.
    /// </summary>
    private readonly List<RecordFormatData> m_FormatData = new List<RecordFormatData>();
    public ReadOnlyCollection<RecordFormatData> FormatData => m_FormatData.AsReadOnly();

    private readonly List<FieldMapping> m_FieldMappings = new List<FieldMapping>();
    public ReadOnlyCollection<FieldMapping> FieldMappings => m_FieldMappings.AsReadOnly();
    /// <summary>
    /// Mutable view for code in the same assembly; LoadJobXmlAsync clears the list on every load.
    /// </summary>
    internal IList<FieldMapping> InternalFieldMappings => m_FieldMappings;

    public int CCSID => RegionInfo.HostCodePage;
    public int ScreenRows => PS.Rows;
    public int ScreenColumns => PS.Columns;
    public bool IsFolded { get; set; }
    public bool IsFoldModeToggled { get; private set; }
    /// <summary>
    /// Also true when no format data is loaded, since All over an empty list is true.
    /// </summary>
    public override bool IsBlank => FormatData.All(x => x.RecordFormat == null);
    /// <summary>
    /// Index into m_ErrorMessages of the message in view; HandlePageUpDown moves it between 0 and
    /// Count, and ClearValidationErrorMessages shifts it down as earlier entries are removed.
    /// </summary>
    private int MessageScrollIndex { get; set; }
    /// <summary>
    /// -1 means none; message paging stores the cursor here so ApplyJobData restores it instead of
    /// choosing an initial position.
    /// </summary>
    private int PreservedCursorPosition { get; set; }
    /// <summary>
    /// Raw XML last passed to LoadJobXmlAsync(string); a fold toggle in UpdateJobData reparses it
    /// to rebuild the screen.
    /// </summary>
    private string SourceXml { get; set; }
    /// <summary>
    /// Starts at 1; FindHostField treats a field data ID of 0 as having no host field.
    /// </summary>
    private uint NextFieldDataID { get; set; }

    /// <summary>
    /// The base presentation space starts at the default row and column counts, and ApplyJobData
    /// resizes it for 132-column formats. IsFromHost is true only when the job is an OpenAccessJob
    /// or a type derived from it, and subfiles start folded.
    /// </summary>
    public JobData(OpenAccessJobBase openAccessJob)
      : base(OpenAccessJobBase.ScreenRows, OpenAccessJobBase.ScreenColumns, openAccessJob.RegionInfo)
    {
      OpenAccessJob = openAccessJob;
      IsFromHost = openAccessJob is OpenAccessJob;
      MessageScrollIndex = 0;
      PreservedCursorPosition = -1;
      NextFieldDataID = 1;
      IsFolded = true;
      IsFoldModeToggled = false;
    }

    /// <summary>
    /// Copies scalar state directly, then rebuilds the format data, subfile and mapping lists by
    /// saving the source as combined XML and loading it back. The load passes the document to the
    /// shared job's LoadCombinedXml and refills the error list from the job's messages, so the
    /// clone's messages come from the job, not from the source's list.
    /// </summary>
    private JobData(JobData jobData)
      : base(jobData)
    {
      OpenAccessJob = jobData.OpenAccessJob;

      JobNumber = jobData.JobNumber;
      JobName = jobData.JobName;
      JobUser = jobData.JobUser;

      IsFromHost = jobData.IsFromHost;
      MessageScrollIndex = jobData.MessageScrollIndex;
      PreservedCursorPosition = jobData.PreservedCursorPosition;
      NextFieldDataID = jobData.NextFieldDataID;
      IsFolded = jobData.IsFolded;
      IsFoldModeToggled = jobData.IsFoldModeToggled;

      // deep copy
      using (MemoryStream ms = new MemoryStream())
      using (var sw = new StreamWriter(ms))
      {
        jobData.Save(sw, true);

        // Flushing first pushes the buffered XML into the stream, and rewinding lets the reader
        // start at its beginning.
        sw.Flush();
        ms.Position = 0;

        using (var sr = new StreamReader(ms))
        {
          // A StreamReader is a TextReader, so this picks the private XML overload rather than the
          // filename one.
          this.Load(sr);
        }
      }
    }

    /// <summary>
    /// Backs the new data with a fresh LocalOpenAccessJob, which receives the file's combined XML
    /// during the load.
    /// </summary>
    public static JobData LoadFromFile(string filename)
    {
      var jobData = new JobData(new LocalOpenAccessJob());
      jobData.Load(filename);
      return jobData;
    }

    public override HostScreenData Clone()
    {
      return new JobData(this);
    }

    /// <summary>
    /// Files ending in .nljob are parsed as one XML document with invalid characters filtered out;
    /// any other file goes to the base text loader, whose header and line hooks are overridden
    /// further down.
    /// </summary>
    protected override void Load(string filename)
    {
      if (IsOpenAccessNLXML(filename))
      {
        using (StreamReader streamReader = new StreamReader(filename))
        using (var xmlFilter = new XmlFilterInvalidCharsStreamReader(streamReader))
        {
          Load(xmlFilter);
        }
      }
      else
      {
        base.Load(filename);
      }
    }

    private void Load(TextReader textReader)
    {
      using (XmlReader xmlReader = XmlReader.Create(textReader))
      {
        XDocument xdoc = XDocument.Load(xmlReader);
        LoadCombinedXml(xdoc.Root);
      }
    }

    /// <summary>
    /// True for the .nljob extension, or else when the file's header passes ValidateOaHeader.
    /// </summary>
    public static bool IsOpenAccessNL(string filename)
    {
      if (IsOpenAccessNLXML(filename))
      {
        return true;
      }
      return ValidateOaHeader(ParseHeader(filename));
    }

    public static bool IsOpenAccessNLXML(string filename)
    {
      // Exact, case-sensitive match, so ".NLJOB" is not treated as XML here.
      return Path.GetExtension(filename) == ".nljob";
    }

    /// <summary>
    /// .nljob files get UTF-8 XML and every other name gets ASCII text with a header and an OADATA
    /// block; any exception is rethrown wrapped in NewlookRuntimeEnumException with the filename.
    /// </summary>
    public override void Save(string filename)
    {
      try
      {
        Encoding encoding = IsOpenAccessNLXML(filename) ? Encoding.UTF8 : Encoding.ASCII;
        using (StreamWriter writer = new StreamWriter(filename, false, encoding))
        {
          Save(writer, IsOpenAccessNLXML(filename));
        }
      }
      catch (Exception ex)
      {
        throw new NewlookRuntimeEnumException<Strings>(Strings.HostOam_OA_ScreenSaveError, ex, filename);
      }
    }

    /// <summary>
    /// With saveAsXml only the combined XML is written. Otherwise the base screen text comes first,
    /// then a line holding &lt;OADATA&gt;, then the combined XML as UTF-16 bytes in base64;
    /// ParseLine reads this layout back.
    /// </summary>
    public override void Save(StreamWriter writer, bool saveAsXml = false)
    {
      if (saveAsXml)
      {
        SaveAsJobXml(writer);
        return;
      }
      base.Save(writer, false);

      writer.WriteLine("<OADATA>");

      using (var ms = new MemoryStream())
      using (var sw = new StreamWriter(ms))
      {
        SaveAsJobXml(sw);

        sw.Flush();

        // must convert to Unicode
        string s = System.Convert.ToBase64String(Encoding.Convert(Encoding.UTF8, Encoding.Unicode, ms.ToArray()), Base64FormattingOptions.InsertLineBreaks);
        // Base64 output is pure ASCII, so this round trip leaves the text as it is; the inserted
        // line breaks, every 76 characters, are whitespace that FromBase64String skips on read.
        writer.Write(Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(s)));
      }
    }

    /// <summary>
    /// Flushes but does not dispose the XmlTextWriter, leaving the caller's writer open; the flush
    /// is needed before a caller reads a memory stream it backs.
    /// </summary>
    private void SaveAsJobXml(TextWriter writer)
    {
      XmlTextWriter xmlWriter = new XmlTextWriter(writer);

      XDocument xdoc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));
      xdoc.Add(CombinedXml());
      xdoc.WriteTo(xmlWriter);

      xmlWriter.Flush();
    }

    /// <summary>
    /// Builds the screen from the loaded format data in two passes: the first fixes record format
    /// identity and screen size, the second applies each format's fields. Subfile markers, the
    /// error field and the cursor follow, and the final window and cursor are copied into the base
    /// state at the end.
    /// </summary>
    public void ApplyJobData(HostScreen screen)
    {
      // Starts from a default-size presentation space and a full-screen window with no OA window;
      // later formats may resize it or reuse another space.
      PS = new PresentationSpace(ScreenColumns, ScreenRows);

      screen.WindowRow = 0;
      screen.WindowColumn = 0;
      screen.WindowWidth = ScreenColumns;
      screen.WindowHeight = ScreenRows;
      screen.OA.Window = null;

      // Screen-wide input defaults: green, underlined and unprotected, with a monocase format word
      // of code ID 1.
      HostAttribute hostAttribute = new HostAttribute(HostColors.Green)
      {
        IsProtected = false,
        IsUnderlined = true
      };
      screen.OA.DefaultInputAttribute = hostAttribute;
      FieldFormatWord fieldFormatWord = new FieldFormatWord(0)
      {
        IsMonocase = true,
        CodeId = 1
      };
      screen.OA.DefaultInputFFW = fieldFormatWord;

      bool firstFormat = true;
      // Every format data entry must have a RecordFormat here. The first format and each active
      // one overwrite the screen's library, file and format name, so the last active format wins.
      foreach (RecordFormatData fmtData in FormatData)
      {
        if (firstFormat || fmtData.IsActiveFormat)
        {
          screen.OA.ObjectLibrary = fmtData.RecordFormat.Library;
          screen.OA.ObjectFile = fmtData.RecordFormat.File;
          screen.OA.RecordFormat = fmtData.RecordFormat.Name;
        }

        if (firstFormat)
        {
          // A window as the first format reuses the previous job's presentation space as
          // background, so the popup is drawn over the prior screen.
          if (fmtData.RecordFormat.IsWindow)
          {
            UseLastPresentationSpace();
          }
          fmtData.IsFirstFormat = true;
          firstFormat = false;
        }
        // ScreenMode holds the column count as text, and int.Parse throws if it is not numeric. A
        // width equal to ScreenColumns132 selects ScreenRows132 and any other width the default
        // row count; the space and screen geometry are rebuilt only when the width differs from
        // the current one.
        int width = int.Parse(fmtData.RecordFormat.ScreenMode);
        int height = width == OpenAccessJobBase.ScreenColumns132 ? OpenAccessJobBase.ScreenRows132 : OpenAccessJobBase.ScreenRows;
        if (ScreenColumns != width)
        {
          PS = new PresentationSpace(width, height);

          screen.PSRows = height;
          screen.PSColumns = width;
          screen.LogicalRows = height;
          screen.LogicalColumns = width;
          screen.WindowHeight = height;
          screen.WindowWidth = width;
        }

        // The identify map is rebuilt whenever its column count differs, independently of the
        // presentation space check above.
        if (screen.Map.Columns != width)
        {
          screen.Map = new IdentifyMap(height, width);
        }
      }

      // Fields are applied only after sizing, so they land in the final presentation space and
      // map.
      foreach (RecordFormatData fmtData in FormatData)
      {
        ApplyFormatData(screen, fmtData);
      }

      foreach (Subfile subfile in Subfiles)
      {
        CreateSubfileMarkerField(screen, subfile);
      }

      if (ErrorMessages != null && m_ErrorMessages.Count > 0)
      {
        CreateErrorField(screen);
      }

      screen.IsOpenAccessScreen = true;
      // A cursor kept from message paging wins over the computed initial position.
      if (PreservedCursorPosition >= 0)
      {
        screen.CursorPosition = PreservedCursorPosition;
      }
      else
      {
        SetInitialCursorPosition(screen);
      }

      // Copies the final window, cursor and popup state into the base screen data.
      WinRow = screen.WindowRow;
      WinCol = screen.WindowColumn;
      WinWidth = screen.WindowWidth;
      WinHeight = screen.WindowHeight;

      Cursor = screen.CursorPosition;
      HomeCursor = screen.CursorPosition;
      IsPopup = screen.IsPopup;
    }

    /// <summary>
    /// True when a scrollable subfile row would fall past the subfile area once folding is counted,
    /// or on any generated screen. For example, StartRow 8 and EndRow 17 give a span of 9, and
    /// record 5 with a fold size of 2 gives 10, which exceeds 9.
    /// </summary>
    private static bool IsExtraSubfileRow(HostScreen screen, RecordFormatData fmtData)
    {
      if (fmtData.RecordFormat.Type != "SFL")
        return false;

      if (fmtData.Subfile == null || !fmtData.Subfile.IsScrollable)
        return false;

      int foldRows = fmtData.Subfile.FoldSize;
      if (fmtData.RecordNumber * foldRows > fmtData.RecordFormat.EndRow - fmtData.RecordFormat.StartRow)
        return true;

      if (screen.OA.IsGenerated)
        return true;

      return false;
    }

    /// <summary>
    /// Applies one format's keywords, window, fields and messages to the screen, then converts each
    /// not-yet-converted screen field into the format table and presentation space, and finally
    /// widens the window for titles.
    /// </summary>
    public void ApplyFormatData(HostScreen screen, RecordFormatData fmtData)
    {
      foreach (Keyword keyword in fmtData.RecordFormat.Keywords)
      {
        // Each keyword is active only if its condition holds for this format's indicators and
        // screen mode.
        RecordFormat.ApplyKeyword(new KeywordContext(this, keyword, screen, fmtData)
        {
          IsActive = EvaluateCondition(
            keyword.Condition,
            fmtData.Indicators,
            fmtData.RecordFormat.ScreenMode,
            OpenAccessJob.Logger)
        });
      }

      if (fmtData.RecordFormat.IsWindow)
      {
        ApplyFormatDataWindow(screen, fmtData);
      }

      // Such a row is handed to its subfile as initial row data instead of creating fields.
      if (IsExtraSubfileRow(screen, fmtData))
      {
        // Jump this row when generating a new format for a subfile control of subfile in a popup for more that 1 subfile page
        fmtData.Subfile.AddInitialRowData(fmtData);
      }
      else
      {
        // Job file used to have a row and column discrepancy of -1, so just use the first record format row to fix it and apply to all.
        int discrepancy = fmtData.RecordFormat.Fields.FirstOrDefault()?.Row ?? -1;
        // The discrepancy is the first field's Row, or -1 for a format without fields, and is
        // passed unchanged for every field.
        foreach (RecordFormatField fmtField in fmtData.RecordFormat.Fields)
        {
          // && binds tighter than ||, so program and hidden fields are always taken and other
          // fields only when their row lies within this entry's StartRow..EndRow.
          if (fmtField.Usage == Usage.Program || fmtField.Usage == Usage.Hidden ||
              fmtField.Row >= fmtData.StartRow && fmtField.Row <= fmtData.EndRow)
          {
            HostField field = ApplyFieldData(screen, fmtData, fmtField, discrepancy);
            if (field == null)
              continue;

            // Generated screens append the field as added; otherwise it is placed at its own row
            // and column.
            if (screen.OA.IsGenerated)
            {
              field.IsAdded = true;
              screen.AddField(field, -1);
            }
            else
            {
              if (screen.IsEmulatorMode && fmtData.RecordFormat.Type == "SFL" &&
                  (field.Row < fmtData.StartRow + screen.WindowRow || field.Row > fmtData.EndRow + screen.WindowRow))
              {
                // If the field is not in view, then dont try to add it to the field map.
                // We are in emulator mode and we dont want the subfile extra rows to appear fixed in case we have a non scrollable control
              }
              else
              {
                screen.AddFieldAt(field, field.Row, field.Column);
              }
            }
          }
        }
      }
      // Message handling (named *SFLMSG but could exist in formats without subfiles)
      if (!string.IsNullOrEmpty(fmtData.Error))
      {
        // The format's own error and each non-empty *SFLMSG value become messages; AddErrorMessage
        // drops repeated message-subfile text.
        AddErrorMessage(screen, null, fmtData.Error);
      }
      foreach (RecordFormatFieldData fieldData in fmtData.FieldData)
      {
        if (fieldData.Name == "*SFLMSG" && !string.IsNullOrEmpty(fieldData.Value))
        {
          AddErrorMessage(screen, null, new Message(fieldData.Value) { IsFromMessageSubfile = true });
        }
      }

      if (fmtData.RecordFormat.Type == "SFL")
      {
        // Subfile formats also get a hidden properties field describing their columns.
        CreateSubfileProperties(screen, fmtData);
      }

      // Walks every screen field, including those of earlier formats, and sets flag bit 0x4 on
      // each live one, so a field is converted once even though this runs per format.
      for (int i = 0; i < screen.FieldCount; ++i)
      {
        HostField scrField = screen.Fields[i];
        if (!scrField.IsZapped && (scrField.Flags & 0x4u) == 0)
        {
          // Fields must not be converted more than once
          scrField.Flags |= 0x4u;

          // Only unprotected fields get a field format table entry, and only original fields are
          // drawn into the presentation space.
          if (!scrField.IsProtected)
            AddFieldToFieldFormatTable(scrField);

          if (scrField.IsOriginal)
            ApplyFieldToPresentationSpace(scrField);

          // Text is cleaned after drawing, so the presentation space receives the text as the
          // field held it.
          OpenAccessExtractText(scrField);
        }
      }

      // Titles widen the window: a top title moves it up a row and adds one, and a bottom title
      // adds one. Row 5 height 10 with both becomes row 4 height 12.
      if (fmtData.RecordFormat.IsWindow)
      {
        if (fmtData.IsWindowTopTitle)
        {
          screen.WindowRow--;
          screen.WindowHeight++;
        }
        if (fmtData.IsWindowBottomTitle)
        {
          screen.WindowHeight++;
        }
      }
    }

    /// <summary>
    /// Acts only when the format's window rectangle differs from the screen's current window (X is
    /// column, Y is row), so a second format in the same window keeps the fields already placed. A
    /// new window gets its border drawn, becomes the screen window, and clears fields of other
    /// formats beneath it.
    /// </summary>
    private void ApplyFormatDataWindow(HostScreen screen, RecordFormatData fmtData)
    {
      Rectangle oldRect = new Rectangle(screen.WindowColumn, screen.WindowRow,
        screen.WindowWidth, screen.WindowHeight);
      Rectangle newRect = fmtData.WindowPosition;
      if (!Equals(newRect, oldRect))
      {
        ApplyBorderToPresentationSpace(PS, newRect, fmtData.WindowBorder, fmtData.WindowBorderAttrs);

        screen.WindowRow = newRect.Y;
        screen.WindowColumn = newRect.X;
        screen.WindowWidth = newRect.Width;
        screen.WindowHeight = newRect.Height;
        screen.OA.Window = fmtData.WindowKeywordValue;

        ClearFieldsWithinWindow(screen, fmtData.RecordFormat);
      }
    }

    /// <summary>
    /// Reads the screen back into format data after a key press. Returns false when any keyword or
    /// field check fails, when the key is not valid for any format, or when a page key or fold key
    /// was handled locally.
    /// </summary>
    public bool UpdateJobData(HostScreen screen, VirtualKey virtualKey)
    {
      bool valid = true;
      bool aidKeyValidForAnyFormat = false;
      List<ValidKey> matchedKeys = new List<ValidKey>();
      // Stored so JobXml reports the position the key was pressed at.
      Cursor = screen.CursorPosition;
      // Validation messages are cleared once before the format passes, so each format keeps the
      // messages of its failed fields. Message-subfile messages are kept.
      ClearValidationErrorMessages();
      foreach (RecordFormatData fmtData in FormatData)
      {
        // Indicators are cleared so only this submit's valid keys and CHANGE keywords set them.
        fmtData.ClearAllIndicators();
        foreach (Keyword keyword in fmtData.RecordFormat.Keywords)
        {
          // A failing format keyword marks the result invalid, but the remaining keywords and
          // formats are still checked.
          if (!RecordFormat.QueryKeyword(new KeywordContext(this, keyword, screen, fmtData)
          {
            IsActive = JobData.EvaluateCondition(
              keyword.Condition,
              fmtData.Indicators,
              fmtData.RecordFormat.ScreenMode,
              OpenAccessJob.Logger)
          }))
          {
            valid = false;
          }
        }

        // State runs first: it resets change flags and field errors, which the validation pass
        // then sets again.
        UpdateFieldDataState(screen, fmtData);
        valid &= UpdateFieldData(screen, fmtData);
        // Indicators marked to set on a valid key turn on, and the format is marked changed.
        if (AidKeyValidForThisFormat(fmtData, virtualKey, matchedKeys))
        {
          aidKeyValidForAnyFormat = true;
          foreach (Indicator indicator in fmtData.Indicators)
          {
            if (indicator.Action == IndicatorActions.SetOnValidKey)
            {
              indicator.Value = true;
              fmtData.IsChanged = true;
            }
          }
        }
      }

      // When the page key is handled locally nothing else runs; otherwise it falls through to the
      // fold and key checks.
      if (virtualKey == VirtualKey.PageUp || virtualKey == VirtualKey.PageDown)
      {
        if (HandlePageUpDown(screen, virtualKey))
          return false;
      }

      // The first matched fold or unfold key flips the fold mode, frees the screen's fields,
      // starts a blank space of the same size and reloads the saved XML, which needs an earlier
      // LoadJobXmlAsync(string) call.
      foreach (ValidKey validKey in matchedKeys)
      {
        if (validKey.Purpose == KeyPurpose.SubfileFold ||
            validKey.Purpose == KeyPurpose.SubfileUnfold)
        {
          bool curValue = IsFolded;
          IsFolded = !curValue;
          IsFoldModeToggled = true;
          screen.FreeFields();
          PS = new PresentationSpace(PS.Columns, PS.Rows);
          LoadJobXml(SourceXml);
          return false;
        }
      }

      // A key that no format accepts, other than Enter, Attention or System Request, adds message
      // CPD6A60 and fails.
      if (!aidKeyValidForAnyFormat
        // virtual key codes defined in ixrinia.Utilities.VirtualKey enum
        && virtualKey != VirtualKey.Enter                      //enter (0x0D)
        && virtualKey != VirtualKey.AttentionShiftInsert       //attention/shift insert (0xF6)
        && virtualKey != VirtualKey.SysRequest)                //system request (0xC1)
      {
        Message message = OpenAccessJob.GetMessage(null, "CPD6A60");
        AddErrorMessage(screen, null, message);
        valid = false;
      }

      return valid;
    }

    /// <summary>
    /// Stops at the first ValidKey matching the key, so each format adds at most one entry to the
    /// shared matchedKeys list.
    /// </summary>
    private static bool AidKeyValidForThisFormat(RecordFormatData fmtData, VirtualKey virtualKey, List<ValidKey> matchedKeys)
    {
      bool aidKeyValid = false;
      foreach (ValidKey validKey in fmtData.ValidKeys)
      {
        if (validKey.Key == virtualKey)
        {
          aidKeyValid = true;
          matchedKeys.Add(validKey);
          break;
        }
      }

      return aidKeyValid;
    }

    /// <summary>
    /// Validates each input, both or hidden field whose condition holds and that has a host field
    /// on the screen; the result is false if any field keyword fails.
    /// </summary>
    private bool UpdateFieldData(HostScreen screen, RecordFormatData fmtData)
    {
      bool valid = true;
      foreach (RecordFormatFieldData fldData in fmtData.FieldData)
      {
        if (fldData.Definition != null &&
          (fldData.Definition.Usage == Usage.Input ||
          fldData.Definition.Usage == Usage.Both ||
          fldData.Definition.Usage == Usage.Hidden) &&
          EvaluateCondition(fldData.Definition.Condition, fmtData.Indicators, fmtData.RecordFormat.ScreenMode, OpenAccessJob.Logger))
        {
          HostField field = FindHostField(screen, fldData.ID);
          if (field != null)
          {
            // The text is read from the field for keyword checks even when unmodified, but stored
            // in the format data only when the modified data tag is set.
            string value = fldData.Definition.RetrieveTextValue(OpenAccessJob, field);
            if (field.FieldFormatWord.IsModifiedDataTag)
            {
              fmtData.SetFieldValue(fldData.Name, value);
            }

            bool fieldValid = true;
            // All keywords run even after one fails, so fieldValid and valid reflect every check.
            foreach (Keyword keyword in fldData.Definition.Keywords)
            {
              RecordFormatFieldKeywordcontext context = new RecordFormatFieldKeywordcontext(this, keyword, screen, field, fmtData, fldData)
              {
                IsActive = EvaluateCondition(keyword.Condition, fmtData.Indicators, fmtData.RecordFormat.ScreenMode, OpenAccessJob.Logger)
              };
              if (!fldData.Definition.QueryKeyword(context))
              {
                fieldValid = false;
                valid = false;
              }
            }

            if (fieldValid)
            {
              fldData.IsValidated = true;
            }
            else
            {
              // The message goes at the field's position; AddErrorMessage makes the field
              // ErrorField when it comes first.
              AddErrorMessage(screen, field, fldData.Error);
            }

            if (field.FieldFormatWord.IsModifiedDataTag)
            {
              Keyword keyword = fldData.Definition.FindKeyword("CHANGE");
              if (keyword != null)
              {
                // CHANGE names an indicator in its value, which is turned on for a modified field.
                int indicatorNumber = DdsUtilities.ParseIndicator(keyword.Value, out string err, OpenAccessJob.Logger);
                var indicator = fmtData.GetIndicator(indicatorNumber, true);
                if (indicator != null)
                {
                  indicator.Value = true;
                }
              }
            }
          }
        }
      }

      return valid;
    }

    /// <summary>
    /// Sets each named field's and the format's change flags from the host fields and clears field
    /// errors before validation. IsChanged on field data is only set here, never cleared, so a
    /// field marked changed earlier keeps its format marked changed.
    /// </summary>
    private void UpdateFieldDataState(HostScreen screen, RecordFormatData fmtData)
    {
      fmtData.IsChanged = false;
      foreach (RecordFormatField fmtField in fmtData.RecordFormat.Fields)
      {
        // Fields with an empty name have no field data to look up.
        if (fmtField.Name == String.Empty)
        {
          continue;
        }

        RecordFormatFieldData fldData = fmtData.GetFieldData(fmtField.Name);
        if (fldData != null)
        {
          HostField field = FindHostField(screen, fldData.ID);
          if (field != null)
          {
            if (field.FieldFormatWord.IsModifiedDataTag)
            {
              fldData.IsChanged = true;
            }

            if (fldData.IsChanged)
            {
              fmtData.IsChanged = true;
            }

            fldData.Error = "";
          }
        }
      }
    }

    /// <summary>
    /// Synchronous wrapper over LoadJobXmlAsync with no cancellation; the fold toggle in
    /// UpdateJobData uses it.
    /// </summary>
    public void LoadJobXml(string xml)
    {
      NullDispatcher.Instance.Run(() => LoadJobXmlAsync(xml, CancellationToken.None), CancellationToken.None);
    }

    public async Task LoadJobXmlAsync(string xml, CancellationToken cancellationToken)
    {
      try
      {
        // Stored before parsing, so it holds the text even when parsing then fails.
        SourceXml = xml;
        using (StringReader stringReader = new StringReader(xml))
        using (var xmlFilter = new XmlFilterInvalidCharsStreamReader(stringReader))
        using (XmlReader xmlReader = XmlReader.Create(xmlFilter))
        {
          XDocument xdoc = XDocument.Load(xmlReader);
          await LoadJobXmlAsync(xdoc.Root, cancellationToken).ConfigureAwait(false);
        }
      }
      catch (Exception e)
      {
        // Parse and load errors are logged with the job's logger and rethrown unchanged.
        this.OpenAccessJob.Logger.Error(e, "OA: Error parsing Xml: " + e.Message);
        throw;
      }
    }

    public void LoadJobXml(XElement element)
    {
      NullDispatcher.Instance.Run(() => LoadJobXmlAsync(element, CancellationToken.None), CancellationToken.None);
    }

    /// <summary>
    /// Replaces the format data, subfile and mapping lists from a Job element and fetches each
    /// format's record format through the job. It then links subfile controls and window-associated
    /// formats once all entries exist, and leaves the error message list as it is.
    /// </summary>
    public async Task LoadJobXmlAsync(XElement element, CancellationToken cancellationToken)
    {
      try
      {
        m_Subfiles.Clear();
        m_FormatData.Clear();
        m_FieldMappings.Clear();

        JobNumber = (string)element.Attribute("nbr");
        // Name and user keep their earlier values when the attributes are absent.
        if (element.Attribute("name") != null)
        {
          JobName = (string)element.Attribute("name");
        }
        if (element.Attribute("user") != null)
        {
          JobUser = (string)element.Attribute("user");
        }

        IEnumerable<XElement> fmtDataElems = element.Descendants("fmtDta");
        foreach (XElement elemFmtData in fmtDataElems)
        {
          RecordFormatData fmtData = new RecordFormatData(this);
          fmtData.LoadXml(elemFmtData);

          var key = new OpenAccessJobBase.RecordFormatKey
          (
            fmtData.Library,
            fmtData.DisplayFile,
            fmtData.Field,
            fmtData.Url
          );
          // Formats are fetched one at a time, keyed by library, display file, field and URL plus
          // the server timestamp.
          fmtData.RecordFormat = await OpenAccessJob.GetRecordFormatAsync(key, fmtData.ServerTimeStamp, cancellationToken).ConfigureAwait(false);

          foreach (RecordFormatFieldData fieldData in fmtData.FieldData)
          {
            // SingleOrDefault gives null when no field has that name and throws when two do, which
            // fails the whole load.
            fieldData.Definition = fmtData.RecordFormat.Fields.SingleOrDefault(fmtField => fmtField.Name == fieldData.Name);
          }

          // A rows element marks the subfile record: the parsed entry serves as a template, and a
          // Subfile is registered under its name.
          XElement elemRows = elemFmtData.Element("rows");
          if (elemRows != null)
          {
            Subfile subfile = new Subfile(this);
            m_Subfiles.Add(subfile);

            subfile.Name = fmtData.Name;
            subfile.RecordFormat = fmtData.RecordFormat;

            if (fmtData.FirstRecord != null)
            {
              subfile.FirstRecord = fmtData.FirstRecord.Value;
            }
            if (fmtData.LastRecord != null)
            {
              subfile.LastRecord = fmtData.LastRecord.Value;
            }

            if (elemRows.HasElements)
            {
              foreach (XElement elemRow in elemRows.Descendants("row"))
              {
                // Each row is a clone of the template with the row's XML loaded over it; the
                // template itself is not added when rows exist.
                RecordFormatData rowFmtData = fmtData.Clone();
                rowFmtData.Subfile = subfile;
                rowFmtData.LoadXml(elemRow);

                foreach (RecordFormatFieldData fieldData in rowFmtData.FieldData)
                {
                  fieldData.Definition = rowFmtData.RecordFormat.Fields.SingleOrDefault(fmtField => fmtField.Name == fieldData.Name);
                }

                m_FormatData.Add(rowFmtData);
              }
            }
            else
            {
              // Subfile with no rows
              // Be sure to associate the record format with the subfile.
              fmtData.Subfile = subfile;
              m_FormatData.Add(fmtData);
            }
          }
          else
          {
            m_FormatData.Add(fmtData);
          }
        }

        // attach subfiles
        foreach (var formatDataPair in GetAssociatedFormatData())
        {
          // Runs after every entry is loaded, so a control format can find a subfile that appears
          // later; formats whose associated format is a window get their field columns adjusted.
          ResolveSubfileReference(formatDataPair.RecordFormatData);
          if (formatDataPair.AssociatedRecordFormatData != null)
          {
            formatDataPair.RecordFormatData.RecordFormat.AdjustFieldColumnsInWindow();
          }
        }
      }
      catch (Exception e)
      {
        this.OpenAccessJob.Logger.Error(e, "OA: Error parsing Xml: " + e.Message);
        throw;
      }
    }

    /// <summary>
    /// Pairs a format with the format it names as associated, or with null.
    /// </summary>
    private class FormatDataPair : Tuple<RecordFormatData, RecordFormatData>
    {
      public RecordFormatData RecordFormatData => Item1;
      public RecordFormatData AssociatedRecordFormatData => Item2;
      public FormatDataPair(RecordFormatData recordFormatData, RecordFormatData associatedRecordFormatData)
        : base(recordFormatData, associatedRecordFormatData)
      {
        // do nothing
      }
    }

    /// <summary>
    /// Left outer join on AssociatedFormat = Name: a format with no match appears once with null,
    /// one whose associated name matches several entries appears once per match, and a match that
    /// is not a window is replaced by null. The query is deferred, so it runs when enumerated.
    /// </summary>
    private IEnumerable<FormatDataPair> GetAssociatedFormatData()
    {
      return
        from fmtData in m_FormatData
        join associatedFmtData in m_FormatData on fmtData.RecordFormat.AssociatedFormat equals associatedFmtData.Name into g
        from associateFormatData in g.DefaultIfEmpty()
        select new FormatDataPair(fmtData,
          associateFormatData != null && associateFormatData.RecordFormat.IsWindow ? associateFormatData : null);
    }

    /// <summary>
    /// The job gets the whole document first; the Job element is then loaded, fetching record
    /// formats through the same job. The error list is replaced by the job's messages even when the
    /// root is null.
    /// </summary>
    private void LoadCombinedXml(XElement rootElement)
    {
      if (rootElement != null)
      {
        OpenAccessJob.LoadCombinedXml(rootElement);

        XElement elemJob = rootElement.Descendants("Job").FirstOrDefault();
        LoadJobXml(elemJob);
      }

      m_ErrorMessages = new List<Message>(OpenAccessJob.Messages);
    }

    public XElement JobXml(VirtualKey virtualKey)
    {
      return JobXml(virtualKey, false);
    }

    /// <summary>
    /// The cursor converts to a 1-based row and column: Cursor 85 on 80 columns gives csrRow 2 and
    /// csrCol 6. The Fkey attribute comes from GetAidKeyName.
    /// </summary>
    public XElement JobXml(VirtualKey virtualKey, bool persistAll)
    {
      int curRow = Cursor / PS.Columns + 1;
      int curColumn = Cursor % PS.Columns + 1;
      XElement elemJob = new XElement("Job",
        new XAttribute("nbr", JobNumber),
        new XAttribute("Fkey", GetAidKeyName(virtualKey)),
        new XAttribute("csrRow", curRow),
        new XAttribute("csrCol", curColumn));

      // Attention sends the job header only, with no format data.
      if (virtualKey != VirtualKey.AttentionShiftInsert)
      {
        XElement elemRows = null;
        string fmtDataName = string.Empty;
        foreach (RecordFormatData fmtData in FormatData)
        {
          // Subfile rows are regrouped: a new fmtDta element with its own rows child starts at the
          // first row or whenever the name changes, and each row, including the first, is appended
          // as a row element. Rows of one subfile must therefore be consecutive in FormatData.
          if (fmtData.RecordFormat.Type == "SFL")
          {
            if (elemRows == null ||
              fmtDataName != fmtData.Name)
            {
              var elemFmtData = fmtData.ToXml(false, persistAll);
              elemJob.Add(elemFmtData);

              elemRows = new XElement("rows");
              elemFmtData.Add(elemRows);
              fmtDataName = fmtData.Name;
            }

            var elemRow = fmtData.ToXml(true, persistAll);
            elemRows.Add(elemRow);
          }
          else
          {
            var elemFmtData = fmtData.ToXml(false, persistAll);
            elemJob.Add(elemFmtData);
          }
        }
      }
      return elemJob;
    }

    /// <summary>
    /// Builds the NL document that Save and the copy constructor write and LoadCombinedXml reads:
    /// the Job element with every value, all of the job's record formats and its messages.
    /// </summary>
    public XElement CombinedXml()
    {
      XElement elemDoc = new XElement("NL");

      XElement elemJob = JobXml(VirtualKey.Enter, true);
      elemDoc.Add(elemJob);

      XElement elemFmts = new XElement("Fmts",
        from recordFormat in OpenAccessJob.RecordFormats
        select recordFormat.ToXml());
      elemDoc.Add(elemFmts);

      // Message URLs are the http scheme name followed by the message's suffix for this job
      // number; a null file becomes an empty attribute.
      XElement elemMsgs = new XElement("Msgs",
        from message in OpenAccessJob.Messages
        select new XElement("msg",
          new XAttribute("url", Uri.UriSchemeHttp + message.BuildUrlSuffix(JobNumber)),
          new XAttribute("file", message.File ?? string.Empty),
          new XAttribute("id", message.Id),
          new XAttribute("text", message.Text)));
      elemDoc.Add(elemMsgs);

      return elemDoc;
    }

    internal void AddFormatData(RecordFormatData recordFormatData)
    {
      m_FormatData.Add(recordFormatData);
    }

    /// <summary>
    /// Returns the first entry with that name, or null.
    /// </summary>
    public RecordFormatData FindFormatData(string formatName)
    {
      return m_FormatData.Find(fmtData => fmtData.Name == formatName);
    }

    public Subfile FindSubfile(string subfileName)
    {
      return m_Subfiles.Find(subfile => subfile.Name == subfileName);
    }

    /// <summary>
    /// ID 0 means the field data has no host field; otherwise a linear scan returns the first field
    /// with a matching OA field data ID, or null.
    /// </summary>
    private HostField FindHostField(HostScreen screen, uint fieldDataID)
    {
      if (fieldDataID == 0)
        return null;

      foreach (HostField field in screen.Fields)
      {
        if (fieldDataID == field.OA.FieldDataID)
          return field;
      }

      return null;
    }

    private void ResolveSubfileReference(RecordFormatData fmtData)
    {
      // Subfile control record format must have a reference to the subfile.
      if (fmtData.RecordFormat.Type == "SFLCTL" && fmtData.Subfile == null)
      {
        fmtData.Subfile = FindSubfile(fmtData.RecordFormat.AssociatedFormat);
        if (fmtData.Subfile == null)
        {
          // Subfile control is defined before the subfile so add a subfile reference
          Subfile subfile = new Subfile(this)
          {
            Name = fmtData.RecordFormat.AssociatedFormat
          };
          // The placeholder subfile keeps no record format when the job has none with that name.
          RecordFormat subfileRecordFormat = OpenAccessJob.RecordFormats
            .FirstOrDefault(x => x.Name == fmtData.RecordFormat.AssociatedFormat);
          if (subfileRecordFormat != null)
          {
            subfile.RecordFormat = subfileRecordFormat;
          }
          m_Subfiles.Add(subfile);
          fmtData.Subfile = subfile;
        }
      }
      // Subfile record format must have a reference to the subfile. 
      // The subfile record may be processed first if defined earlier: so find it if this is the case.
      if (fmtData.RecordFormat.Type == "SFL" && fmtData.Subfile == null)
      {
        fmtData.Subfile = FindSubfile(fmtData.RecordFormat.Name);
      }
    }

    internal void AddSubfile(Subfile subfile)
    {
      m_Subfiles.Add(subfile);
    }

    /// <summary>
    /// Normalises input text. Null characters become spaces, or ideographic spaces for SBCS fields
    /// on non-Unicode code pages, and U+FFFF and U+FFFE are dropped from input fields and blanked
    /// in protected ones. Output-only fields keep their text.
    /// </summary>
    private void OpenAccessExtractText(HostField field)
    {
      if (field.Type == FieldType.OutputOnly)
        return;

      StringBuilder sb = new StringBuilder("", field.Length);
      int ccsid = field.CCSID;
      string text = field.Text;
      for (int i = 0; i < text.Length; ++i)
      {
        char ch = text[i];
        if (ch == 0)
        {
          ch = ' ';
          if ((field.DBCSType == DbcsType.SBCS || field.DBCSType == DbcsType.EBCDIC_SBCS) &&
            !CodePage.IsUnicodeCodePage(ccsid))
          {
            ch = '\u3000';
          }
        }
        else if (ch == '\xffff' || ch == '\xfffe')
        {
          if (!field.IsProtected)
            continue;

          ch = ' ';
        }
        sb.Append(ch);
      }

      // The initial and current text both get the cleaned value, so they match at the start.
      field.InitialText = sb.ToString();
      field.Text = sb.ToString();
    }

    /// <summary>
    /// Decodes the field data, may replace it with the previous screen's value, writes it into the
    /// host field, and sets the modified data tag when the data is marked changed.
    /// </summary>
    private void ApplyFieldText(HostField field, RecordFormatData fmtData, RecordFormatFieldData fldData)
    {
      RecordFormatField fmtField = fldData.Definition;

      if (fldData.Definition != null)
      {
        fldData.DecodeValue();
      }

      // With PUTOVR the previous screen's value is kept unless the format has OVRDTA or the
      // field's first OVRDTA keyword has a true condition; only that first keyword is checked.
      if (fmtData.HasKeywordPUTOVR)
      {
        bool useLastValue = true;
        if (fmtData.HasKeywordOVRDTA)
        {
          useLastValue = false;
        }
        else
        {
          foreach (Keyword keyword in fmtField.Keywords)
          {
            if (keyword.Name == "OVRDTA")
            {
              if (EvaluateCondition(keyword.Condition, fmtData.Indicators, fmtData.RecordFormat.ScreenMode, OpenAccessJob.Logger))
              {
                useLastValue = false;
              }
              break;
            }
          }
        }

        if (useLastValue)
        {
          // Update to the value used on the last FM set
          RecordFormatData lastFmtData = OpenAccessJob.LastJobData?.FindFormatData(fmtData.Name);
          RecordFormatFieldData lastFldData = lastFmtData?.GetFieldData(fldData.Name);
          // Nothing changes when there is no previous job data, no format of the same name there,
          // or no field of the same name in it.
          if (lastFldData != null)
          {
            fldData.Value = lastFldData.Value;
          }
        }
      }

      fmtField.ApplyTextValue(OpenAccessJob, field, fldData.Value);

      if (fldData.IsChanged)
      {
        field.FieldFormatWord.IsModifiedDataTag = true;
      }
    }

    /// <summary>
    /// Registers an input field's format word at its buffer address, row * columns + column, so row
    /// 3 column 10 on 80 columns gives 250. Fields with data type O, E, J or G also get a control
    /// word whose sequence depends on the type; other types stop after the format word.
    /// </summary>
    private void AddFieldToFieldFormatTable(HostField field)
    {
      FieldControlWord fcwValue = new FieldControlWord();

      int ffwId = base.FieldFormatTable.AddField(field.FieldFormatWord, (uint)(field.Row * PS.Columns + field.Column), (uint)field.Length, (byte)0);
      string dataType = field.OA.DataType;
      if (dataType == "O")
        fcwValue.Sequence = 0x80;
      else if (dataType == "E")
        fcwValue.Sequence = 0x40;
      else if (dataType == "J")
        fcwValue.Sequence = 0x00;
      else if (dataType == "G")
        fcwValue.Sequence = 0x20;
      else
        return;

      // 0x80 >> 6 is 2, used for both the code ID and the control word type.
      fcwValue.CodeId = (0x80 >> 6);
      fcwValue.FcwType = (0x80 >> 6);
      FieldFormatTable.AddFCW(ffwId, fcwValue);
    }

    /// <summary>
    /// Evaluates an indicator condition left to right with no precedence. An empty condition is
    /// true, and *DS3 and *DS4 test for 80- and 132-column screen mode, with any other * word
    /// false. Otherwise tokens are indicator numbers 1 to 99, N to negate the next one, A or AND
    /// (which may be omitted) and O or OR. For example "N25 30" with 25 off and 30 on gives true
    /// AND true, which is true.
    /// </summary>
    public static bool EvaluateCondition(
      string condition, IReadOnlyList<Indicator> indicators, string screenMode = "80", ILogger logger = null)
    {
      // Falls back to the recognition debug logger when none is given.
      logger = logger ?? DebugSingleton.For(LogCategory.Recognition);

      if (string.IsNullOrEmpty(condition))
      {
        return true;
      }

      if (condition.StartsWith("*", StringComparison.Ordinal))
      {
        var checkCondition = condition.Substring(1);
        switch (checkCondition)
        {
          case "DS3":
            return screenMode == "80";

          case "DS4":
            return screenMode == "132";

          default:
            return false;
        }
      }

      bool finalResult = true;
      int index = 0;
      bool typeOR = false;
      bool not = false;

      while (index < condition.Length)
      {
        if (condition[index] == ' ')
        {
          index++;
        }
        else if (char.ToUpper(condition[index]) == 'A')
        {
          index++;
          // The AND is allowed to be omitted
          if (index < condition.Length && char.ToUpper(condition[index]) == 'N')
          {
            index++;
            if (index < condition.Length && char.ToUpper(condition[index]) == 'D')
            {
              index++;
            }
          }
          // AND, written out or implied, is the default mode for the next indicator.
          typeOR = false;
        }
        else if (char.ToUpper(condition[index]) == 'O')
        {
          index++;
          if (index < condition.Length && char.ToUpper(condition[index]) == 'R')
          {
            index++;
          }
          // OR short-circuits: if everything to its left is already true, the whole condition is
          // true. With 25 on, "25 O 30" returns at the O without reading 30; with 25 off, the next
          // indicator replaces the result instead of being ANDed.
          if (finalResult)
          {
            return true;
          }
          typeOR = true;
        }
        else if (char.ToUpper(condition[index]) == 'N')
        {
          // Each N toggles, so NN25 tests 25 as written.
          not = !not;
          index++;
        }
        else
        {
          int indNumber = 0;
          if (char.IsDigit(condition[index]))
          {
            while (index < condition.Length && char.IsDigit(condition[index]))
            {
              int value = condition[index] - '0';
              indNumber = indNumber * 10 + value;
              index++;
            }
            // Consecutive digits form one number; numbers outside 1..99 are logged and skipped,
            // leaving any pending N or OR for the next indicator.
            if (indNumber < 1 || indNumber > 99)
            {
              logger.Error($"OA: Invalid condition indicator: {indNumber}");
            }
            else
            {
              bool indFound = false;
              bool indValue = true;
              // An indicator missing from the list is logged and counts as true, whatever N says.
              foreach (Indicator indicator in indicators)
              {
                if (indicator.Definition.Number == indNumber)
                {
                  indValue = (indicator.Value != not);
                  indFound = true;
                  break;
                }
              }

              if (!indFound)
              {
                logger.Error($"OA: Condition indicator not defined: {indNumber}");
              }
              // OR mode replaces the result and AND mode combines with it; N and OR are consumed
              // here.
              if (typeOR)
                finalResult = indValue;
              else
                finalResult &= indValue;

              // These should have been used so clear them
              not = false;
              typeOR = false;
            }
          }
          else
          {
            // Any other character is logged and skipped.
            logger.Error($"OA: Invalid condition: {condition[index]}");
            index++;
          }
        }
      }
      return finalResult;
    }

    /// <summary>
    /// Accepts only type OA headers of version 9.0 or later whose rows and columns lie between the
    /// default and 132-column sizes; SaveHeader writes version 10.0, which passes.
    /// </summary>
    private static bool ValidateOaHeader(HostScreenHeader header)
    {
      if (header.Type != "OA")
        return false;

      if (header.Version < 9.0)
        return false;

      if (header.Rows < OpenAccessJobBase.ScreenRows || header.Rows > OpenAccessJobBase.ScreenRows132 ||
        header.Columns < OpenAccessJobBase.ScreenColumns || header.Columns > OpenAccessJobBase.ScreenColumns132)
        return false;

      return true;
    }

    /// <summary>
    /// Headers that fail ValidateOaHeader raise a screen parsing error.
    /// </summary>
    protected override void ValidateHeader(string filename, HostScreenHeader header)
    {
      if (!ValidateOaHeader(header))
        throw new NewlookRuntimeEnumException<Strings>(Strings.HostOam_OA_ScreenParsingError, filename);
    }

    /// <summary>
    /// Takes over when the next character is '&lt;' and consumes the rest of the reader. Either an
    /// &lt;OADATA&gt; line followed by base64 UTF-16 XML, or, for versions up to 9.0, a plain XML
    /// document, is loaded through its NL element. Other content throws, and non-XML lines go to
    /// the base parser.
    /// </summary>
    protected override bool ParseLine(string filename, TextReader reader, double dVersion, ref RegionInfo regionInfo)
    {
      // An empty reader is a parsing error.
      if (reader.Peek() < 0)
      {
        throw new NewlookRuntimeEnumException<Strings>(Strings.HostOam_OA_ScreenParsingError, filename);
      }

      if ((char)reader.Peek() == '<')
      {
        string content = reader.ReadToEnd();
        using (StringReader stringReader = new StringReader(content))
        {
          string firstString = stringReader.ReadLine();
          if (String.IsNullOrEmpty(firstString))
          {
            throw new NewlookRuntimeEnumException<Strings>(Strings.HostOam_OA_ScreenParsingError, filename);
          }

          if (firstString == "<OADATA>")
          {
            string encoded = stringReader.ReadToEnd();
            if (String.IsNullOrEmpty(encoded))
            {
              throw new NewlookRuntimeEnumException<Strings>(Strings.HostOam_OA_ScreenParsingError, filename);
            }

            // Reverses Save: base64 to bytes, the bytes read as UTF-16, then XML with invalid
            // characters filtered.
            byte[] decryptedBytes = System.Convert.FromBase64String(encoded);
            content = Encoding.Unicode.GetString(decryptedBytes);

            using (StringReader contentReader = new StringReader(content))
            using (var xmlFilter = new XmlFilterInvalidCharsStreamReader(contentReader))
            using (XmlReader xmlReader = XmlReader.Create(xmlFilter))
            {
              XDocument xdoc = XDocument.Load(xmlReader);
              LoadCombinedXml(xdoc.Descendants("NL").FirstOrDefault());
            }
          }
          else if (dVersion <= 9.0 && firstString.StartsWith("<?xml", StringComparison.Ordinal))
          {
            using (StringReader contentReader = new StringReader(content))
            using (var xmlFilter = new XmlFilterInvalidCharsStreamReader(contentReader))
            using (XmlReader xmlReader = XmlReader.Create(xmlFilter))
            {
              XDocument xdoc = XDocument.Load(xmlReader);
              LoadCombinedXml(xdoc.Descendants("NL").FirstOrDefault());
            }
          }
          else
          {
            throw new NewlookRuntimeException("Invalid format.");
          }
        }

        return true;
      }
      return base.ParseLine(filename, reader, dVersion, ref regionInfo);
    }

    /// <summary>
    /// Header line NL,10.0,OA,rows,columns, for example NL,10.0,OA,24,80 for a 24 by 80 space.
    /// </summary>
    protected override void SaveHeader(StreamWriter writer)
    {
      writer.Write("NL,{0},OA,{1},{2}\r\n", "10.0", PS.Rows, PS.Columns);
    }

    /// <summary>
    /// Creates a host field for one format field, offset by the window origin and rowOffset. It
    /// also decides whether the field counts as original, which ApplyFieldToPresentationSpace
    /// requires before drawing, and whether it sets subfile scroll flags.
    /// </summary>
    private HostField CreateHostField(HostScreen screen, RecordFormatData fmtData, RecordFormatField fmtField,
      int rowOffset)
    {
      RecordFormat fmt = fmtData.RecordFormat;
      HostField field = new HostField(screen);

      int windowRow = screen.WindowRow;
      int windowColumn = screen.WindowColumn;

      // A window at row 5 column 10 and a field at row 2 column 3 with rowOffset 0 give row 7
      // column 13.
      int row = fmtField.Row + windowRow + rowOffset;
      int col = fmtField.Column + windowColumn;
      int len = fmtField.Length;

      if (fmt.Type == "SFL" && screen.OA.IsGenerated)
      {
        // Do this first: in iSeries Navigator a subfile control can come after the subfile
        row = rowOffset;
      }

      field.Row = field.OutRow = field.AlignRow = row;
      field.Column = field.OutColumn = field.AlignColumn = col;
      field.Length = field.OutLength = field.AlignLength = len;

      field.AlignWidth = len;
      field.AlignHeight = 1;

      // Program and hidden fields of non-subfile formats are zapped and marked added; every other
      // field starts as original.
      if (fmtField.Usage == Usage.Program || fmtField.Usage == Usage.Hidden)
      {
        if (fmt.Type != "SFL")
        {
          field.IsAdded = true;
          field.zap();
        }
      }
      else
      {
        field.IsOriginal = true;
      }

      field.OA.RecordFormat = fmt.Name;
      if (!string.IsNullOrEmpty(fmtField.Name))
      {
        field.OA.Name = fmtField.Name;
      }

      if (screen.OA.IsGenerated)
      {
        //when generated, its projected, because its how we display it at runtime.
        // Its not part of the job stream, so its not getting converted and its not part of the host presentation
        field.IsOriginal = false;
      }
      else if (fmt.Type == "SFL")
      {
        // Folded subfiles count one row per record and unfolded ones use FoldSize. Rows above the
        // window-offset StartRow set scroll up and are not original, rows past EndRow scaled by
        // foldRows set scroll down, and rows past EndRow are not original. With window row 0,
        // EndRow 17 and fold size 2, row 20 is not original but does not set scroll down.
        int foldRows = 1;
        if (fmtData.Subfile != null && !IsFolded)
        {
          foldRows = fmtData.Subfile.FoldSize;
        }

        if (field.Row < windowRow + fmt.StartRow)
        {
          screen.HasScrollUp = true;
          field.IsOriginal = false;
        }

        if (field.Row > windowRow + fmt.EndRow * foldRows)
        {
          screen.HasScrollDown = true;
        }

        if (field.Row > windowRow + fmt.EndRow)
        {
          field.IsOriginal = false;
        }

        if (field.Column > screen.PSRows * screen.PSColumns)
        {
          field.IsOriginal = false;
        }
      }

      return field;
    }

    /// <summary>
    /// Adopts the previous job's presentation space after setting bit 22 in every cell; nothing
    /// happens without previous job data.
    /// </summary>
    private void UseLastPresentationSpace()
    {
      if (OpenAccessJob.LastJobData == null)
      {
        return;
      }
      PresentationSpace lastPS = OpenAccessJob.LastJobData.PS;
      int size = lastPS.Rows * lastPS.Columns;
      for (int i = 0; i < size; i++)
      {
        lastPS[i] |= 1 << 22; // isoriginal
      }
      PS = lastPS;
    }

    /// <summary>
    /// Draws an original field into the presentation space: its leading attribute cell, its cells,
    /// its text through the DBCS edit buffer and its trailing attribute cell. Erased fields are
    /// drawn as blanks and then zapped.
    /// </summary>
    private void ApplyFieldToPresentationSpace(HostField field)
    {
      if (!field.IsOriginal)
      {
        return;
      }

      PresentationSpace presSpace = PS;

      var hostAttribute = new HostAttribute()
      {
        Character = ' ',
        IsAttribute = false
      };

      bool isErased = field.OA.IsErased;
      // Linear cell positions: row 2 column 5 on 80 columns is 165. endPos is the cell just after
      // the field, where the trailing attribute goes, and a field whose start or end falls outside
      // the space is not drawn.
      int curPos = field.Row * presSpace.Columns + field.Column;
      int endPos = curPos + field.Length;
      if (curPos >= presSpace.Length || endPos >= presSpace.Length)
      {
        return;
      }
      // If an attribute field, set the previous field attribute to the buttom color and reverse attribute state
      if (field.HostAttribute.IsAttribute && curPos > 0)
      {
        // Unless the field is erased, its own attribute is copied for the leading cell, and that
        // same object is reused for the field's cells with the attribute flag cleared. Cells
        // therefore carry the field's attributes only for attribute fields that are not erased;
        // otherwise they get the blank default.
        if (!isErased)
        {
          hostAttribute = new HostAttribute(field.HostAttribute.ToUInt32())
          {
            Character = ' ',
            IsAttribute = true
          };
        }
        presSpace[curPos - 1] = hostAttribute.ToUInt32();
      }

      // Set any included attributes for the field
      for (int i = 0, offset = curPos; i < field.Length && (offset >= 0 && offset < presSpace.Length); i++, offset++)
      {
        if (!isErased)
        {
          hostAttribute.IsAttribute = false;
        }

        // Hack to identify blank fields
        if (!field.IsProtected)
        {
          hostAttribute.IsNullByte = true;
        }
        presSpace[offset] = hostAttribute.ToUInt32();

        // Each cell's identify map entry takes the field's class.
        field.Screen.Map[offset].Class = field.Class;
      }

      // Copy field text to the presentation space (apply any DBCS rules)
      if (!isErased && field.Text.Length > 0)
      {
        string text = field.Text;
        uint[] attributes = presSpace.Attributes;
        // The edit buffer writes into the attribute array over this field's span, and those cells
        // are then copied back into the space.
        var buffer = new DBCSEditBuffer((short)field.CCSID, field.DBCSType, attributes, curPos, field.Length);
        int input = 0;
        foreach (char ch in text)
        {
          int inputOld = input;
          // overwrite returns -1 for a character it will not place, and the position then stays
          // put; full-width characters advance two cells, others one.
          input = buffer.overwrite(input, ch);
          if (input == -1)
          {
            input = inputOld;
            continue;
          }
          input += DBCS.IsFullWidthCharacter(field.CCSID, ch) ? 2 : 1;
        }

        buffer.save(attributes, curPos, field.Length);

        for (int i = 0; i < field.Length && curPos < presSpace.Length; i++, curPos++)
        {
          presSpace[curPos] = attributes[curPos];
        }
      }

      // If an attribute field, set the next field attribute to the protected state of the field and reverse attribute state
      if (field.HostAttribute.IsAttribute && endPos < presSpace.Length)
      {
        // Unless erased, the trailing cell keeps its own attribute bits but becomes a blank
        // attribute cell.
        if (!isErased)
        {
          hostAttribute = presSpace.Cell(endPos).ToHostAttribute();
          hostAttribute.Character = ' ';
          hostAttribute.IsAttribute = true;
        }
        presSpace[endPos] = hostAttribute.ToUInt32();
      }

      // Zapped only after drawing, so an erased field still blanks its cells.
      if (isErased)
      {
        field.zap();
        return;
      }
    }

    /// <summary>
    /// Create an error field and message to be displayed on the next screen.
    /// </summary>
    private void AddErrorMessage(HostScreen screen, HostField field, string error)
    {
      Message message = new Message(error);
      AddErrorMessage(screen, field, message);
    }

    /// <summary>
    /// Adds a message and orders field errors by screen position, ignoring message-subfile text
    /// already present. A field before ErrorField in row-then-column order is inserted first and
    /// becomes ErrorField, with the cursor moved to it; the first field error of a pass also
    /// becomes ErrorField but is appended. With ErrorField at row 5 column 10, an error at row 5
    /// column 2 goes first and the cursor moves to 5 * 80 + 2 = 402 on 80 columns.
    /// </summary>
    private void AddErrorMessage(HostScreen screen, HostField field, Message message, bool insertAtStart = false)
    {
      // Both ERRSFL and *SFLMSG add the same message which we dont want.
      if (message.IsFromMessageSubfile)
      {
        foreach (Message existingMessage in ErrorMessages)
        {
          if (existingMessage.Text == message.Text && existingMessage.IsFromMessageSubfile)
          {
            return;
          }
        }
      }

      if (field != null && ErrorField != null)
      {
        if (field.Row < ErrorField.Row)
        {
          insertAtStart = true;
        }
        else if (field.Row == ErrorField.Row && field.Column < ErrorField.Column)
        {
          insertAtStart = true;
        }
      }
      if (insertAtStart)
      {
        m_ErrorMessages.Insert(0, message);
      }
      else
      {
        m_ErrorMessages.Add(message);
      }

      if (field != null)
      {
        if (insertAtStart || ErrorField == null)
        {
          ErrorField = field;
          screen.CursorPosition = (field.Row * screen.PSColumns) + field.Column;
        }
      }
    }

    // Used before validation to clear all validation error messages identified below.
    private void ClearValidationErrorMessages()
    {
      if (ErrorMessages == null)
      {
        return;
      }
      // Walks backwards so removals don't shift indices still to be visited, and lowers
      // MessageScrollIndex for each removed entry below it. With [B, A], where only A came from
      // the message subfile and the index is 1 on A, removing B leaves [A] with index 0, still on
      // A.
      for (int i = m_ErrorMessages.Count - 1; i >= 0; --i)
      {
        if (!ErrorMessages[i].IsFromMessageSubfile)
        {
          if (MessageScrollIndex > i)
          {
            MessageScrollIndex--;
          }
          m_ErrorMessages.RemoveAt(i);
        }
      }
      ErrorField = null;
    }

    /// <summary>
    /// Only when the cursor is at 0: picks the first live, unprotected, not-added field, or else a
    /// spot just inside a window that is not at row or column 0. A window at row 5 column 10 on 80
    /// columns gives (6 * 80) + 10 + 2 = 492.
    /// </summary>
    private void SetInitialCursorPosition(HostScreen screen)
    {
      if (screen.CursorPosition != 0)
      {
        return;
      }
      for (int i = 0; i < screen.FieldCount; ++i)
      {
        HostField field = screen.Fields[i];
        if (!field.IsZapped && !field.IsProtected && !field.IsAdded)
        {
          screen.CursorPosition = (field.Row * screen.PSColumns) + field.Column;
          return;
        }
      }

      // Default to an active window
      if (screen.WindowRow > 0 && screen.WindowColumn > 0)
      {
        screen.CursorPosition = ((screen.WindowRow + 1) * screen.PSColumns) + screen.WindowColumn + 2;
      }
    }

    /// <summary>
    /// PageUp/Down behavior:
    /// When the cursor is on the error message row, the error messages are scrolled.
    /// Otherwise the subfile at the cursor (or the only subfile) is scrolled.
    /// Returns true when the key was handled here and must not be sent to the host.
    /// </summary>
    private bool HandlePageUpDown(HostScreen screen, VirtualKey key)
    {
      bool messageSubfileEnabled = false;
      if (m_ErrorMessages.Count != 0)
      {
        //if the error row is -1, then its not supplied by host so we will do our own error row behaviour.
        int errorRow = screen.ErrorMessageRow;
        // With no host error row, the window's last row is used: window row 2 height 10 gives row
        // 11.
        if (errorRow == -1)
        {
          errorRow = screen.WindowRow + screen.WindowHeight - 1;
        }
        if (screen.CursorPosition >= (errorRow * screen.PSColumns) && screen.CursorPosition < ((errorRow + 1) * screen.PSColumns))
        {
          messageSubfileEnabled = true;
        }
      }
      // Outside WebStream clients, paging is handled here only on the message row or in emulator
      // mode.
      if (screen.Configuration.ClientType != ClientType.WebStream &&
        !messageSubfileEnabled && !screen.IsEmulatorMode)
      {
        return false;
      }

      Subfile subfile = null;
      // A single subfile is used wherever the cursor is. With several, the first whose
      // StartRow..EndRow rows contain the cursor is chosen, with rows counted without the window
      // offset.
      if (Subfiles.Count == 1)
      {
        subfile = Subfiles[0];
      }
      else
      {
        foreach (var s in Subfiles)
        {
          //looking to see if the subfile at the cursor position is found, if it's not found, and the message enabled is false,
          //then we'll return false earlier up.
          //If it is not found, and message is true, then we will navigate paging for messages.
          int subfileStart = s.RecordFormat.StartRow;
          int subfileEnd = s.RecordFormat.EndRow;
          if ((screen.CursorPosition >= (subfileStart * screen.PSColumns) &&
            screen.CursorPosition < ((subfileEnd + 1) * screen.PSColumns)))
          {
            subfile = s;
            break;
          }
        }
      }

      if (subfile == null && !messageSubfileEnabled)
      {
        return false;
      }

      // Message paging moves the scroll index and keeps the cursor; at index 0 it prepends CPF5203
      // instead.
      if (key == VirtualKey.PageUp)
      {
        if (messageSubfileEnabled)
        {
          if (MessageScrollIndex > 0)
          {
            MessageScrollIndex--;
          }
          else
          {
            // Add an error message "Top of file"
            Message message = OpenAccessJob.GetMessage(null, "CPF5203");
            AddErrorMessage(screen, null, message, true);
          }
          PreservedCursorPosition = screen.CursorPosition;
        }
        else
        {
          // When subfile.IsPageUp is set, the key is left for the host by returning false.
          if (subfile.IsPageUp)
            return false;

          int scrollIndex = subfile.ScrollIndex;
          if (scrollIndex > 0)
          {
            // Steps back one scroll size, clamped at 0: index 12 with size 10 gives 2, then 0, and
            // at 0 the CPF5203 message is prepended.
            scrollIndex -= subfile.ScrollSize;
            scrollIndex = Math.Max(scrollIndex, 0);
            subfile.ScrollIndex = scrollIndex;
          }
          else
          {
            // Add an error message "Top of file"
            Message message = OpenAccessJob.GetMessage(null, "CPF5203");
            AddErrorMessage(screen, null, message, true);
          }
        }
      }
      else
      {
        if (messageSubfileEnabled)
        {
          // Stepping to or past Count clamps the index to Count and appends CPF5203.
          MessageScrollIndex++;
          if (MessageScrollIndex >= m_ErrorMessages.Count)
          {
            MessageScrollIndex = m_ErrorMessages.Count;
            // Add an error message "Bottom of file"
            Message message = OpenAccessJob.GetMessage(null, "CPF5203");
            AddErrorMessage(screen, null, message);
          }
          PreservedCursorPosition = screen.CursorPosition;
        }
        else
        {
          if (subfile.IsPageDown)
            return false;

          int scrollIndex = subfile.ScrollIndex;
          // Moves only while a full step stays below LastRecord: size 10 and LastRecord 25 go 0,
          // 10, 20, and the next press appends the message.
          if (scrollIndex + subfile.ScrollSize < subfile.LastRecord)
          {
            scrollIndex += subfile.ScrollSize;
            subfile.ScrollIndex = scrollIndex;
          }
          else
          {
            // Add an error message "Bottom of file"
            Message message = OpenAccessJob.GetMessage(null, "CPF5203");
            AddErrorMessage(screen, null, message);
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Maps the key to the AID name used in Fkey. F1 to F24 are taken as consecutive enum values,
    /// so F5 gives F5 - F1 + 1 = 5, which becomes "F5"; keys without a name give "?".
    /// </summary>
    private static string GetAidKeyName(VirtualKey virtualKey)
    {
      if ((int)virtualKey >= (int)VirtualKey.F1 && (int)virtualKey <= (int)VirtualKey.F24)
      {
        return "F" + System.Convert.ToString((int)virtualKey - (int)VirtualKey.F1 + 1);
      }

      switch (virtualKey)
      {
        case VirtualKey.Enter: return "ENTER";
        case VirtualKey.Print: return "PRINT";
        case VirtualKey.Clear: return "CLEAR";
        case VirtualKey.Help: return "HELP";
        case VirtualKey.PageDown: return "ROLLDOWN";
        case VirtualKey.PageUp: return "ROLLUP";
        case VirtualKey.Home: return "HOME";
        case VirtualKey.AttentionShiftInsert: return "ATTN";
        case VirtualKey.SysRequest: return "SYSREQ";
        default: return "?";
      }
    }

    /// <summary>
    /// Adds one zapped SubfileProperties field holding a DataGrid XML description of the subfile's
    /// columns, once per format name; generated screens get none.
    /// </summary>
    private void CreateSubfileProperties(HostScreen screen, RecordFormatData subfileRecordFormatData)
    {
      RecordFormat fmt = subfileRecordFormatData.RecordFormat;
      if (screen.OA.IsGenerated)
      {
        return;
      }

      // Since subfile spans multiple record formats,
      // the subfile properties should only be generated once.
      for (int i = screen.FieldCount - 1; i >= 0; --i)
      {
        HostField field = screen.Fields[i];
        if (field.Class != FieldClass.SubfileProperties)
        {
          break;
        }
        if (field.OA.RecordFormat == fmt.Name)
        {
          // subfile data grid already defined
          return;
        }
      }

      XElement elemDataGrid = new XElement("DataGrid");
      XElement elemColumns = new XElement("Columns");
      elemDataGrid.Add(elemColumns);

      int firstSubfileRow = -1;
      // Pass 0 emits visible columns and pass 1 hidden and program columns, so hidden columns
      // follow the visible ones. Unnamed fields and those without field data or a host field are
      // skipped.
      for (int j = 0; j < 2; ++j)
      {
        foreach (RecordFormatField fmtField in fmt.Fields)
        {
          // Order is significant.
          // On the first pass build the structure of XML Columns using the output-only first
          // On the second pass build the rest of the XML Columns
          if (j == 0)
          {
            if (fmtField.Usage == Usage.Hidden)
            {
              continue;
            }
            if (fmtField.Usage == Usage.Program)
            {
              // Column visibility must be defined on second pass.
              continue;
            }
          }
          else
          {
            if (fmtField.Usage != Usage.Hidden && fmtField.Usage != Usage.Program)
            {
              continue;
            }
          }

          if (string.IsNullOrEmpty(fmtField.Name))
          {
            continue;
          }

          RecordFormatFieldData fldData = subfileRecordFormatData.GetFieldData(fmtField.Name);
          if (fldData == null)
          {
            continue;
          }

          HostField field = FindHostField(screen, fldData.ID);
          if (field == null)
          {
            continue;
          }

          XElement elemColumn = new XElement("Column");
          elemColumn.SetAttributeValue("name", fmtField.Name);

          // Fields on later rows of a multi-row record get a column as if rows were laid end to
          // end at window width. With a first row of 8, a field on row 9 at column 5, window
          // column 2 and width 50, the column is 5 + 2 + 50 = 57.
          int column = fmtField.Column + screen.WindowColumn;
          if (firstSubfileRow == -1)
          {
            firstSubfileRow = fmtField.Row;
          }
          if (fmtField.Row != firstSubfileRow)
          {
            column = column + ((fmtField.Row - firstSubfileRow) * screen.WindowWidth);
          }
          elemColumn.SetAttributeValue("column", column);
          elemColumn.SetAttributeValue("length", field.Length);
          elemColumn.SetAttributeValue("widthchars", field.Length);
          elemColumn.SetAttributeValue("confirm", 0);

          if (fmtField.Usage == Usage.Hidden || fmtField.Usage == Usage.Program)
          {
            // Without this, the visibility of the column will be wrong.
            elemColumn.SetAttributeValue("text", fmtField.Name);
          }
          if (fmtField.Usage == Usage.Hidden || fmtField.Usage == Usage.Program)
          {
            elemColumn.SetAttributeValue("visible", 0);
          }
          elemColumns.Add(elemColumn);
        }
      }

      // Placed at align position 99,99, it names the format, carries the XML and, when a subfile
      // of that name exists, its fold size.
      HostField subfileInfoField = screen.NewField(-1);
      subfileInfoField.Class = FieldClass.SubfileProperties;
      subfileInfoField.AlignRow = 99;
      subfileInfoField.AlignColumn = 99;
      subfileInfoField.OA.RecordFormat = fmt.Name;
      subfileInfoField.OA.SubfileXml = elemDataGrid.ToString();
      subfileInfoField.zap();

      Subfile subfile = FindSubfile(fmt.Name);
      if (subfile != null)
      {
        subfileInfoField.OA.FoldCount = subfile.FoldSize;
      }
    }

    /// <summary>
    /// Draws a window border around the rectangle whose X and Y are the content's first column and
    /// row, with the top border at row Y - 1 and the left border at column X - 1. The border string
    /// needs eight characters: top-left, top, top-right, left, right, bottom-left, bottom,
    /// bottom-right. Each border row starts with an attribute cell just left of the border and
    /// spans Width + 2 cells; interior rows get fixed fill values.
    /// </summary>
    public static void ApplyBorderToPresentationSpace(PresentationSpace ps, Rectangle windowPosition, string border, HostAttribute borderAttr)
    {
      int top = windowPosition.Y - 1, left = windowPosition.X - 1, width = windowPosition.Width - 2, height = windowPosition.Height;
      // Attribute cells have bit 0x100000 set and border characters have it cleared, each combined
      // with the border attribute.
      uint attribute = borderAttr.ToUInt32() | 0x100000;
      uint characterAttribute = borderAttr.ToUInt32() & 0xffefffff;
      int offset = top * ps.Columns + left;
      ps[offset - 1] = attribute;
      ps[offset++] = characterAttribute | border[0];
      for (int i = 0; i < width + 2; ++i)
      {
        ps[offset++] = characterAttribute | border[1];
      }
      ps[offset++] = characterAttribute | border[2];
      ps[offset] |= 0x100000;
      for (int i = 1; i <= height; ++i)
      {
        offset = (top + i) * ps.Columns + left;
        ps[offset - 1] = attribute;
        ps[offset++] = characterAttribute | border[3];
        ps[offset++] = 0x720000;
        for (int j = 0; j < width; ++j)
        {
          ps[offset++] = 0x620000;
        }
        ps[offset++] = attribute;
        ps[offset++] = characterAttribute | border[4];
        ps[offset] |= 0x100000;
      }
      offset = (top + height + 1) * ps.Columns + left;
      ps[offset - 1] = attribute;
      ps[offset++] = characterAttribute | border[5];
      for (int i = 0; i < width + 2; ++i)
      {
        ps[offset++] = characterAttribute | border[6];
      }
      ps[offset++] = characterAttribute | border[7];
      // Only this last cell is bounds-checked, for a border reaching the end of the space.
      if (offset < ps.Rows * ps.Columns)
      {
        ps[offset] |= 0x100000;
      }
    }

    /// <summary>
    /// Removes fields of other record formats that overlap the window plus its border margin, then
    /// resets the identify map class in that area to Output. The margin is two columns each side
    /// and one row above and below, clamped to the screen: window row 5, column 10, width 20 and
    /// height 8 give rows 4 to 13 and columns 8 to 31.
    /// </summary>
    public static void ClearFieldsWithinWindow(HostScreen screen, RecordFormat recordFormat)
    {
      int windowLeft = Math.Max(0, screen.WindowColumn - 2);
      int windowTop = Math.Max(0, screen.WindowRow - 1);
      int windowRight = Math.Min(screen.PSColumns, screen.WindowColumn + screen.WindowWidth + 2);
      int windowBottom = Math.Min(screen.PSRows, screen.WindowRow + screen.WindowHeight + 1);

      // delete fields within the popup
      for (int fieldIndex = 0; fieldIndex < screen.FieldCount; ++fieldIndex)
      {
        HostField field = screen.Fields[fieldIndex];
        bool fieldOutsideWindow = recordFormat.Name != field.OA.RecordFormat;
        if (!field.IsZapped && fieldOutsideWindow && (field.Row >= windowTop && field.Row < windowBottom) && (field.Column + field.Length > windowLeft && field.Column < windowRight))
        {
          int inset;
          // A field crossing the left edge is split at that edge and not deleted here; one
          // crossing the right edge is split there before deletion.
          if (field.Column < windowLeft && (field.Column + field.Length) > windowLeft)
          {
            inset = windowLeft - field.Column;
            screen.SplitField(field, inset);
          }
          else
          {
            if (field.Column < windowRight && (field.Column + field.Length) >= windowRight)
            {
              inset = windowRight - field.Column;
              screen.SplitField(field, inset);
            }
            screen.DeleteField(field);
            // The index steps back so the same position is examined again after the deletion.
            --fieldIndex;
          }
        }
      }

      // update identify map to remove fields inside window
      for (int row = windowTop; row < windowBottom; ++row)
      {
        int offset = row * screen.PSColumns + windowLeft;
        for (int col = windowLeft; col < windowRight; ++col)
        {
          screen.Map[offset++].Class = FieldClass.Output;
        }
      }
    }

    /// <summary>
    /// Assembles JobData from record formats built in code and registers each format with the job;
    /// the default constructor uses a LocalOpenAccessJob, and every instance starts with job number
    /// TEST123.
    /// </summary>
    public class Builder
    {
      public OpenAccessJobBase OpenAccessJob { get; }

      /// <summary>
      /// Each read first resolves subfile references and window column adjustments; the join is
      /// materialised with ToList before any resolving.
      /// </summary>
      public JobData JobData
      {
        get
        {
          // attach subfiles
          foreach (var formatDataPair in InternalJobData.GetAssociatedFormatData().ToList())
          {
            InternalJobData.ResolveSubfileReference(formatDataPair.RecordFormatData);
            if (formatDataPair.AssociatedRecordFormatData != null)
            {
              formatDataPair.RecordFormatData.RecordFormat.AdjustFieldColumnsInWindow();
            }
          }
          return InternalJobData;
        }
      }

      internal JobData InternalJobData { get; }

      public string JobNumber { set => InternalJobData.JobNumber = value; }

      public Builder()
        : this(new LocalOpenAccessJob())
      {
        // do nothing
      }

      public Builder(OpenAccessJobBase openAccessJob)
      {
        OpenAccessJob = openAccessJob;
        InternalJobData = new JobData(openAccessJob)
        {
          JobNumber = "TEST123"
        };
      }

      /// <summary>
      /// Adds a plain SCREEN format covering rows 1 to 27, together with its format data.
      /// </summary>
      public void AddScreenDefinition()
      {
        var recordFormat = AddRecordFormat("SCREEN", 1, 27);
        AddFormatData(recordFormat);
      }

      public RecordFormatData AddFormatData(RecordFormat recordFormat)
      {
        RecordFormatData.Builder builder = new RecordFormatData.Builder(InternalJobData, recordFormat);
        InternalJobData.AddFormatData(builder.RecordFormatData);

        return builder.RecordFormatData;
      }

      /// <summary>
      /// Creates the subfile builder and adds format data for its control record format;
      /// CreateSubfileWithRows adds no format data.
      /// </summary>
      public Subfile.Builder CreateSubfile(string uniqueName, int startRow = 1, int height = 10)
      {
        Subfile.Builder builder = new Subfile.Builder(this, uniqueName, startRow, height);
        RecordFormatData.Builder fmtDataBuilder = new RecordFormatData.Builder(InternalJobData, builder.ControlRecordFormatBuilder.RecordFormat);
        InternalJobData.AddFormatData(fmtDataBuilder.RecordFormatData);

        return builder;
      }

      public Subfile.Builder CreateSubfileWithRows(string subfileName, int startRow = 1, int height = 10)
      {
        return new Subfile.Builder(this, subfileName, startRow, height);
      }

      public RecordFormatFieldData AddFieldValue(RecordFormatData recordFormatData, RecordFormatField recordFormatField, string value)
      {
        RecordFormatFieldData fieldData = new RecordFormatFieldData(recordFormatData, recordFormatField, value);
        recordFormatData.AddFieldData(fieldData);
        return fieldData;
      }

      public RecordFormat AddRecordFormat(string name, int startRow, int endRow)
      {
        return BuildRecordFormat(name, startRow, endRow).RecordFormat;
      }

      public RecordFormat AddAssociatedRecordFormat(string name, int startRow, int endRow, string associatedFormat)
      {
        return BuildAssociatedRecordFormat(name, startRow, endRow, associatedFormat).RecordFormat;
      }

      public RecordFormat AddPopup(string name, int left, int top, int width, int height)
      {
        return BuildPopup(name, left, top, width, height).RecordFormat;
      }

      public RecordFormatData.Builder BuildFormatData(RecordFormat recordFormat)
      {
        RecordFormatData.Builder builder = new RecordFormatData.Builder(InternalJobData, recordFormat);
        InternalJobData.AddFormatData(builder.RecordFormatData);

        return builder;
      }

      /// <summary>
      /// The WINDOW keyword takes 1-based top, left, height and width, while WindowRow and
      /// WindowColumn are stored 0-based: left 10 and top 5 give WindowColumn 9, WindowRow 4 and
      /// the keyword "5 10 height width".
      /// </summary>
      public RecordFormat.Builder BuildPopup(string name, int left, int top, int width, int height)
      {
        RecordFormat.Builder builder = new RecordFormat.Builder
        {
          Name = name,
          IsWindow = true,
          ScreenMode = "80",
          StartRow = 0,
          EndRow = 23,
          WindowColumn = left - 1,
          WindowRow = top - 1,
          WindowWidth = width,
          WindowHeight = height,
        };
        builder.AddKeyword(new Keyword("WINDOW", $"{top} {left} {height} {width}"));
        OpenAccessJob.AddRecordFormat(builder.RecordFormat);

        return builder;
      }

      public RecordFormat.Builder BuildAssociatedRecordFormat(string name, int startRow, int endRow, string associatedFormat)
      {
        RecordFormat.Builder builder = new RecordFormat.Builder
        {
          Name = name,
          ScreenMode = "80",
          StartRow = startRow,
          EndRow = endRow,
          AssociatedFormat = associatedFormat
        };
        OpenAccessJob.AddRecordFormat(builder.RecordFormat);

        return builder;
      }

      /// <summary>
      /// Registers an 80-column format with the given row range with the job and returns its
      /// builder.
      /// </summary>
      public RecordFormat.Builder BuildRecordFormat(string name, int startRow, int endRow)
      {
        RecordFormat.Builder builder = new RecordFormat.Builder
        {
          Name = name,
          ScreenMode = "80",
          StartRow = startRow,
          EndRow = endRow,
        };
        OpenAccessJob.AddRecordFormat(builder.RecordFormat);

        return builder;
      }
    }
  }
}
