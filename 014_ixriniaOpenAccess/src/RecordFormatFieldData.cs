using ixrinia.Utilities;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace ixrinia.OpenAccess;

[DebuggerDisplay("FieldData({Name})")]
public class RecordFormatFieldData
{
  private string m_Value;

  private ICcsidProvider CcsidProvider { get; }

  public string Name { get; set; }

  // The value of the field in the screen
  public string Value
  {
    get => m_Value;
    set
    {
      m_Value = value;
      IsDecoded = true;
    }
  }

  // The row/column/length ID of the field
  public uint ID { get; set; }

  // Error as returned from the host if field validation caused an error, else null or empty string if no error
  public string Error { get; set; }

  // Value changed in UI
  public bool IsChanged { get; set; }

  // Decoded value is the actual value, as opposed to a hex encoded value
  public bool IsDecoded { get; private set; }

  // Value validated
  public bool IsValidated { get; set; }

  // The definition this input came from
  public RecordFormatField Definition { get; set; }

  /// <summary>
  /// Values read from XML arrive hex encoded, so the setter's IsDecoded flag is cleared again after
  /// Value is assigned.
  /// </summary>
  public RecordFormatFieldData(ICcsidProvider ccsidProvider, XElement element)
  {
    CcsidProvider = ccsidProvider;
    Name = (string)element.Attribute("name");
    Value = (string)element.Attribute("value");

    IsDecoded = false;
  }

  /// <summary>
  /// Values passed in here count as decoded, because the Value setter sets IsDecoded.
  /// </summary>
  public RecordFormatFieldData(ICcsidProvider ccsidProvider, RecordFormatField definition, string value)
  {
    CcsidProvider = ccsidProvider;
    Definition = definition;
    Name = definition.Name;

    Value = value;
  }

  /// <summary>
  /// The clone is shallow, so it shares Definition and CcsidProvider with the source.
  /// </summary>
  public RecordFormatFieldData Clone()
  {
    return (RecordFormatFieldData)MemberwiseClone();
  }

  public bool IsInputWithDefaultValue(out string defaultValue)
  {
    defaultValue = null;

    if (Definition.Usage != Usage.Input)
      return false;

    // The count reaches 2 only when two keywords match, and a keyword whose value is PR matches
    // whatever its name.
    if (Definition.Keywords.Where(kw => kw.Name == "DSPATR" && kw.Value == "ND" || kw.Value == "PR").Count() == 2)
    {
      defaultValue = Definition.Keywords.Where(kw => kw.Name == "DFT").Select(kw => kw.Value).SingleOrDefault();
      if (!string.IsNullOrEmpty(defaultValue))
        return true;
    }
    return false;
  }

  /// <summary>
  /// This does nothing if the value is already encoded. The flag still flips for fields that are
  /// not hex encoded, so a later DecodeValue is also a no-op for them.
  /// </summary>
  internal void EncodeValue()
  {
    if (!IsDecoded)
      return;

    IsDecoded = false;

    if (!Definition.IsHexEncoded)
      return;

    // A field CCSID of 0 means the job CCSID from the provider is used instead.
    int ccsid = Definition.CCSID; // field specific
    if (ccsid == 0)
      ccsid = CcsidProvider.CCSID; // job's

    DbcsType sourceDbcsType = Definition.DataType == "G" ? DbcsType.HexData : DbcsType.HexSquote;
    // This assignment bypasses the Value setter, so the field stays flagged as encoded after this call.
    m_Value = HexDecoder.HexEncode(Value, sourceDbcsType, ccsid);
  }

  /// <summary>
  /// This mirrors EncodeValue and uses the same CCSID fallback and DBCS type choice, so the two
  /// calls stay symmetric.
  /// </summary>
  internal void DecodeValue()
  {
    if (IsDecoded)
      return;

    IsDecoded = true;

    if (!Definition.IsHexEncoded)
      return;

    int ccsid = Definition.CCSID; // field specific
    if (ccsid == 0)
      ccsid = CcsidProvider.CCSID; // job's

    DbcsType sourceDbcsType = Definition.DataType == "G" ? DbcsType.HexData : DbcsType.HexSquote;
    Value = HexDecoder.HexDecode(Value, sourceDbcsType, ccsid);
  }
}
