using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ixrinia.Communications;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using DateTime = System.DateTime;

namespace ixrinia.OpenAccess;

/// <summary>
/// The data of one record format written by the host job: its field values and indicators, the
/// keys valid for it and the window state its keywords set. A subfile has one instance per record.
/// In job XML it is a fmtDta element (name, lib, dspf, url, timestamp, actv, first, last) with
/// flds/fld (name, value) and inds/ind children; a subfile record is a row element (rrn) of it.
/// </summary>
[DebuggerDisplay("FormatData({Name})")]
public class RecordFormatData : ICcsidProvider
{
  // Border characters in the order corners, top, sides and bottom that WDWBORDER *CHAR gives.
  private const string DefaultWindowBorder = "...:::.:";
  private const string TimeStampFormat = "yyyy-MM-dd HH:mm:ss";

  private List<RecordFormatFieldData> m_FieldData = new List<RecordFormatFieldData>();
  private List<Indicator> m_Indicators = new List<Indicator>();
  private List<ValidKey> m_ValidKeys = new List<ValidKey>();
  private int? m_CCSID;
  private Rectangle? m_WindowPosition;

  public JobData Owner { get; }

  public RecordFormat RecordFormat { get; set; }

  public Subfile Subfile { get; set; }

  public string Name { get; private set; }

  public string Library { get; private set; }

  public string DisplayFile { get; private set; }

  // The record format is asked for by library, file and format name.
  public string Field => Name;

  public string Url { get; private set; }

  public DateTime ServerTimeStamp { get; private set; } = DateTime.MinValue;

  // Relative record number of a subfile record, -1 when the data is not a subfile record
  public int RecordNumber { get; set; } = -1;

  public int? FirstRecord { get; private set; }

  public int? LastRecord { get; private set; }

  // The format the host job wrote last
  public bool IsActiveFormat { get; private set; }

  public bool IsFirstFormat { get; set; }

  public bool IsChanged { get; set; }

  public bool IsOverlay { get; set; }

  public bool HasKeywordOVRATR { get; set; }

  public bool HasKeywordOVRDTA { get; set; }

  public bool HasKeywordPUTOVR { get; set; }

  public bool IsWindowTopTitle { get; set; }

  public bool IsWindowBottomTitle { get; set; }

  public string Error { get; set; }

  public string WindowBorder { get; set; } = DefaultWindowBorder;

  public HostAttribute WindowBorderAttrs { get; set; } = new HostAttribute(HostColors.Blue);

  /// <summary>
  /// Set by the WINDOW keyword; until then the window of the record format, 1-based and with both
  /// borders in the width.
  /// </summary>
  public Rectangle WindowPosition
  {
    get => m_WindowPosition ?? (RecordFormat == null ? Rectangle.Empty :
      new Rectangle(RecordFormat.WindowColumn + 1, RecordFormat.WindowRow + 1, RecordFormat.WindowWidth + 2, RecordFormat.WindowHeight));
    set => m_WindowPosition = value;
  }

  public string WindowKeywordValue { get; set; }

  // Set by the CCSID keyword, otherwise the job's
  public int CCSID
  {
    get => m_CCSID ?? Owner.CCSID;
    set => m_CCSID = value;
  }

  public int StartRow => RecordFormat?.StartRow ?? 0;

  public int EndRow => RecordFormat?.EndRow ?? 0;

  public IReadOnlyList<RecordFormatFieldData> FieldData => m_FieldData.AsReadOnly();

  public IReadOnlyList<Indicator> Indicators => m_Indicators.AsReadOnly();

  public IReadOnlyList<ValidKey> ValidKeys => m_ValidKeys.AsReadOnly();

  public RecordFormatData(JobData owner)
  {
    Owner = owner;
  }

  /// <summary>
  /// Reads the attributes the element has, and replaces the field data and indicators when it holds
  /// flds or inds. A row element only brings its own record number, values and indicators.
  /// </summary>
  public void LoadXml(XElement element)
  {
    if (element.Attribute("name") != null) Name = (string)element.Attribute("name");
    if (element.Attribute("lib") != null) Library = (string)element.Attribute("lib");
    if (element.Attribute("dspf") != null) DisplayFile = (string)element.Attribute("dspf");
    if (element.Attribute("url") != null) Url = (string)element.Attribute("url");
    var timestamp = (string)element.Attribute("timestamp");
    if (!string.IsNullOrEmpty(timestamp)) ServerTimeStamp = DateTime.ParseExact(timestamp, TimeStampFormat, CultureInfo.InvariantCulture);
    if (element.Attribute("actv") != null) IsActiveFormat = (string)element.Attribute("actv") == "Y";
    if (element.Attribute("first") != null) FirstRecord = (int)element.Attribute("first");
    if (element.Attribute("last") != null) LastRecord = (int)element.Attribute("last");
    if (element.Attribute("rrn") != null) RecordNumber = (int)element.Attribute("rrn");

    var elemFields = element.Element("flds");
    if (elemFields != null)
    {
      m_FieldData = elemFields.Elements("fld").Select(elemField => new RecordFormatFieldData(this, elemField)).ToList();
    }
    var elemIndicators = element.Element("inds");
    if (elemIndicators != null)
    {
      m_Indicators = elemIndicators.Elements("ind").Select(elemIndicator => new Indicator(elemIndicator)).ToList();
    }
  }

  /// <summary>
  /// Writes a row element for a subfile record, otherwise a fmtDta element; a subfile's fmtDta holds
  /// no values, its rows do. Values go out in the host's form (hex encoded where the field is).
  /// persistAll adds what reloading a saved job needs.
  /// </summary>
  public XElement ToXml(bool isRow, bool persistAll)
  {
    XElement element;
    if (isRow)
    {
      element = new XElement("row", new XAttribute("rrn", RecordNumber));
    }
    else
    {
      element = new XElement("fmtDta",
        new XAttribute("name", Name ?? RecordFormat?.Name ?? string.Empty),
        new XAttribute("lib", Library ?? RecordFormat?.Library ?? string.Empty),
        new XAttribute("dspf", DisplayFile ?? RecordFormat?.File ?? string.Empty));
      if (Url != null) element.SetAttributeValue("url", Url);
      if (persistAll)
      {
        if (ServerTimeStamp != DateTime.MinValue) element.SetAttributeValue("timestamp", ServerTimeStamp.ToString(TimeStampFormat, CultureInfo.InvariantCulture));
        if (IsActiveFormat) element.SetAttributeValue("actv", "Y");
        if (FirstRecord != null) element.SetAttributeValue("first", FirstRecord.Value);
        if (LastRecord != null) element.SetAttributeValue("last", LastRecord.Value);
      }
      if (RecordFormat?.Type == "SFL")
      {
        return element;
      }
    }

    element.Add(new XElement("flds", m_FieldData.Select(fieldData =>
    {
      var copy = fieldData.Clone();
      if (copy.Definition != null)
      {
        copy.EncodeValue();
      }
      return new XElement("fld", new XAttribute("name", copy.Name ?? string.Empty), new XAttribute("value", copy.Value ?? string.Empty));
    })));
    element.Add(new XElement("inds", m_Indicators.Select(indicator => indicator.ToXml())));
    return element;
  }

  /// <summary>
  /// A copy with its own field data, indicators and valid keys, sharing the record format, the
  /// subfile and the owner.
  /// </summary>
  public RecordFormatData Clone()
  {
    var clone = (RecordFormatData)MemberwiseClone();
    clone.m_FieldData = m_FieldData.Select(fieldData => fieldData.Clone()).ToList();
    clone.m_Indicators = m_Indicators.Select(indicator => indicator.Clone()).ToList();
    clone.m_ValidKeys = m_ValidKeys.Select(validKey => validKey.Clone()).ToList();
    return clone;
  }

  public RecordFormatFieldData GetFieldData(string name)
  {
    return m_FieldData.FirstOrDefault(fieldData => fieldData.Name == name);
  }

  internal void AddFieldData(RecordFormatFieldData fieldData)
  {
    m_FieldData.Add(fieldData);
  }

  /// <summary>
  /// A keyword parameter "&amp;NAME" gives the (decoded) value of field NAME, empty when the format
  /// has no such value; any other parameter is its own value.
  /// </summary>
  public string GetFieldValue(string value)
  {
    if (string.IsNullOrEmpty(value) || value[0] != '&')
    {
      return value ?? string.Empty;
    }

    var fieldData = GetFieldData(value.Substring(1));
    if (fieldData == null)
    {
      return string.Empty;
    }
    if (fieldData.Definition != null)
    {
      fieldData.DecodeValue();
    }
    return fieldData.Value ?? string.Empty;
  }

  /// <summary>
  /// Sets the value of a field, named with or without the leading '&amp;'. A field of the record
  /// format that has no value yet gets one; a name the format does not define is ignored.
  /// </summary>
  public void SetFieldValue(string name, string value)
  {
    if (string.IsNullOrEmpty(name))
    {
      return;
    }
    if (name[0] == '&')
    {
      name = name.Substring(1);
    }

    var fieldData = GetFieldData(name);
    if (fieldData == null)
    {
      var definition = RecordFormat?.GetField(name);
      if (definition == null)
      {
        Owner.OpenAccessJob.Logger.Error("OA: No field " + name + " in record format " + Name);
        return;
      }
      AddFieldData(new RecordFormatFieldData(this, definition, value));
      return;
    }
    fieldData.Value = value;
  }

  /// <summary>
  /// Indicator 0 stands for none and gives null. An indicator the format data does not hold is
  /// added (off) when create is set.
  /// </summary>
  public Indicator GetIndicator(int number, bool create)
  {
    if (number <= 0)
    {
      return null;
    }

    var indicator = m_Indicators.FirstOrDefault(ind => ind.Definition.Number == number);
    if (indicator == null && create)
    {
      indicator = new Indicator(number, Usage.Input, IndicatorActions.None, false);
      m_Indicators.Add(indicator);
    }
    return indicator;
  }

  public void AddValidKey(VirtualKey key, int indicator, KeyPurpose purpose = KeyPurpose.Unknown)
  {
    m_ValidKeys.Add(new ValidKey(key, indicator, purpose));
  }

  /// <summary>
  /// Sets off the response indicators, those of the valid keys and those with an action, before the
  /// input is gathered again.
  /// </summary>
  public void ClearAllIndicators()
  {
    foreach (var indicator in m_Indicators)
    {
      if (indicator.Action != IndicatorActions.None || m_ValidKeys.Any(validKey => validKey.Indicator == indicator.Definition.Number))
      {
        indicator.Value = false;
      }
    }
  }

  /// <summary>
  /// Sets the response indicators for the AID key sent: a valid key's indicator is on only for that
  /// key, SETOFF indicators go off, and record CHANGE indicators go on when the record changed.
  /// </summary>
  public void SetAllIndicators(VirtualKey virtualKey)
  {
    foreach (var validKey in m_ValidKeys)
    {
      var indicator = GetIndicator(validKey.Indicator, true);
      if (indicator != null)
      {
        indicator.Value = validKey.Key == virtualKey;
      }
    }

    foreach (var indicator in m_Indicators)
    {
      switch (indicator.Action)
      {
        case IndicatorActions.SetOff:
          indicator.Value = false;
          break;
        case IndicatorActions.SetOnRecordChange:
          if (IsChanged)
          {
            indicator.Value = true;
          }
          break;
      }
    }
  }

  /// <summary>
  /// Builds format data in code (JobData.Builder, Subfile.Builder).
  /// </summary>
  public class Builder
  {
    public RecordFormatData RecordFormatData { get; }

    public Subfile Subfile
    {
      get => RecordFormatData.Subfile;
      set => RecordFormatData.Subfile = value;
    }

    public int RecordNumber
    {
      get => RecordFormatData.RecordNumber;
      set => RecordFormatData.RecordNumber = value;
    }

    public Builder(JobData owner, RecordFormat recordFormat)
    {
      RecordFormatData = new RecordFormatData(owner)
      {
        RecordFormat = recordFormat,
        Name = recordFormat.Name,
        Library = recordFormat.Library,
        DisplayFile = recordFormat.File
      };
    }

    public RecordFormatFieldData Add(RecordFormatField recordFormatField, string value)
    {
      var fieldData = new RecordFormatFieldData(RecordFormatData, recordFormatField, value);
      RecordFormatData.AddFieldData(fieldData);
      return fieldData;
    }
  }
}
