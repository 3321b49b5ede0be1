using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace ixrinia.OpenAccess;

// corrects error: '.', hexadecimal value 0x00, is an invalid character.
// (this could be done with a derived XmlTextReader, but the class is marked as final)
public class XmlFilterInvalidCharsStreamReader : TextReader
{
  private readonly TextReader m_XmlTextReader;

  public XmlFilterInvalidCharsStreamReader(TextReader xmlReader)
  {
    m_XmlTextReader = xmlReader;
  }

  public override int Read(char[] buffer, int index, int count)
  {
    int length = m_XmlTextReader.Read(buffer, index, count);
    if (length > 0)
      return FilterInvalidXmlChars(buffer, index, count, length);
    return length;
  }

  public override async Task<int> ReadAsync(char[] buffer, int index, int count)
  {
    int length = await m_XmlTextReader.ReadAsync(buffer, index, count).ConfigureAwait(false);
    if (length > 0)
      return FilterInvalidXmlChars(buffer, index, count, length);
    return length;
  }

  public override int ReadBlock(char[] buffer, int index, int count)
  {
    int length = m_XmlTextReader.ReadBlock(buffer, index, count);
    if (length > 0)
      return FilterInvalidXmlChars(buffer, index, count, length);
    return length;
  }

  public override async Task<int> ReadBlockAsync(char[] buffer, int index, int count)
  {
    int length = await m_XmlTextReader.ReadBlockAsync(buffer, index, count).ConfigureAwait(false);
    if (length > 0)
      return FilterInvalidXmlChars(buffer, index, count, length);
    return length;
  }

  /// <summary>
  /// Invalid XML characters are removed in place by shifting the rest of the read left. NUL
  /// characters are removed as well. The return value is the shortened count, so callers must use that and not
  /// count.
  /// </summary>
  private int FilterInvalidXmlChars(char[] buffer, int index, int count, int length)
  {
    if (length <= 0)
      return length;

    for (int i = index; i < index + length; i++)
    {
      if (!XmlConvert.IsXmlChar(buffer[i]))
      {
        // The loop index steps back after each shift so that the character moved into this slot is
        // checked too.
        Array.Copy(buffer, i + 1, buffer, i, index + length - i - 1);
        length--;
        i--;
      }
    }

    return length;
  }
}
