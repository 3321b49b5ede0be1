/*
 * Formats and parses numeric and date text for host fields, using the grouping, decimal and
 * currency symbols and the decimal format of the owning job. FormatEditCode turns an edit code, a
 * field length and a count of decimal places into an edit-word mask, and FormatEditWord places the
 * digits into it. FormatEditCode then applies a leading minus or a last-digit sign. StripNumber
 * works the other way: it reduces displayed text to a plain signed number, with
 * InsertDecimalPlaces padding the fraction. RightAlign and FormatDate are standalone helpers.
 */
using System;
using System.Text;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess;

public class TextFormatter
{
  public OpenAccessJobBase OpenAccessJob { get; }

  /// <summary>
  /// How FormatEditCode shows a negative value: not at all, a trailing CR or minus, a minus before
  /// the first shown character, or a letter in place of the last digit.
  /// </summary>
  private enum Sign
  {
    None,
    TrailingCR,
    TrailingMinus,
    LeadingMinus,
    Encoded
  }

  public TextFormatter(OpenAccessJobBase openAccessJob)
  {
    OpenAccessJob = openAccessJob;
  }

  /// <summary>
  /// Strips leading blanks and then pads on the left with fillChar up to length. A leading minus
  /// does not count toward length, and with '0' fill the zeros go after it, so ("-5", 3, '0') gives
  /// "-005". Longer text is not truncated.
  /// </summary>
  public string RightAlign(string text, int length, char fillChar)
  {
    var sb = new StringBuilder(text);
    int startIndex = 0;

    while (sb.Length > 0 && sb[0] == ' ')
      sb.Remove(0, 1);

    if (sb.Length > 0 && sb[0] == '-')
    {
      length++;
      if (fillChar == '0')
        startIndex = 1;
    }

    while (sb.Length < length)
    {
      sb.Insert(startIndex, fillChar);
    }

    return sb.ToString();
  }

  /// <summary>
  /// Digits in text are read right-aligned, and any decimal point in text is dropped, so the
  /// fraction must already have decimalPlaces digits. For example, code J, length 6, 2 places and
  /// text "-1234.50", with ',' grouping, '.' decimal and a DecimalFormat other than 'J', build the
  /// mask " ,  0.  -" and give "1,234.50-". editCode must not be empty.
  /// </summary>
  public string FormatEditCode(string text, int length, int decimalPlaces, Usage usage, string editCode)
  {
    bool groupDigits = false;
    bool blankWhenZero = false;
    bool fillInOneThousands = true;
    bool showDecimalSymbol = true;
    var sign = Sign.None;

    // Remembers the caller's decimal places, because X, Z and blank reset decimalPlaces to 0
    // below.
    int maxDigits = decimalPlaces;
    var pattern = new StringBuilder();

    if (usage == Usage.Hidden)
      editCode = "P";

    switch (editCode[0])
    {
      case '1':
        groupDigits = true;
        blankWhenZero = false;
        sign = Sign.None;
        break;
      case '2':
        groupDigits = true;
        blankWhenZero = true;
        sign = Sign.None;
        break;
      case '3':
        groupDigits = false;
        blankWhenZero = false;
        sign = Sign.None;
        break;
      case '4':
        groupDigits = false;
        blankWhenZero = true;
        sign = Sign.None;
        break;
      // Codes 5 through 9 return the text unchanged.
      case '5':
      case '6':
      case '7':
      case '8':
      case '9':
        return text;
      case 'A':
        groupDigits = true;
        blankWhenZero = false;
        sign = Sign.TrailingCR;
        break;
      case 'B':
        groupDigits = true;
        blankWhenZero = true;
        sign = Sign.TrailingCR;
        break;
      case 'C':
        groupDigits = false;
        blankWhenZero = false;
        sign = Sign.TrailingCR;
        break;
      case 'D':
        groupDigits = false;
        blankWhenZero = true;
        sign = Sign.TrailingCR;
        break;
      case 'J':
        groupDigits = true;
        blankWhenZero = false;
        sign = Sign.TrailingMinus;
        break;
      case 'K':
        groupDigits = true;
        blankWhenZero = true;
        sign = Sign.TrailingMinus;
        break;
      case 'L':
        groupDigits = false;
        blankWhenZero = false;
        sign = Sign.TrailingMinus;
        break;
      case 'M':
        groupDigits = false;
        blankWhenZero = true;
        sign = Sign.TrailingMinus;
        break;
      case 'N':
        groupDigits = true;
        blankWhenZero = false;
        sign = Sign.LeadingMinus;
        break;
      case 'O':
        groupDigits = true;
        blankWhenZero = true;
        sign = Sign.LeadingMinus;
        break;
      case 'P':
        groupDigits = false;
        blankWhenZero = false;
        sign = Sign.LeadingMinus;
        break;
      case 'Q':
        groupDigits = false;
        blankWhenZero = true;
        sign = Sign.LeadingMinus;
        break;
      // W and Y use fixed masks chosen by length. Any other length is logged and the text is
      // returned unformatted. A non-empty pattern skips the generic mask building below.
      case 'W':
        switch (length)
        {
          case 5: pattern.Append("0 /   "); break;
          case 6: pattern.Append("  0 /  "); break;
          case 7: pattern.Append("  0 /   "); break;
          case 8: pattern.Append("  0 /  /  "); break;
          default: OpenAccessJob.Logger.Error($"OA: Invalid EDTCDE({editCode[0]}) field length: " + length); return text;
        }
        break;
      case 'X':
        groupDigits = false;
        blankWhenZero = false;
        fillInOneThousands = false;
        sign = Sign.Encoded;
        showDecimalSymbol = false;
        decimalPlaces = 0;
        break;
      case 'Y':
        switch (length)
        {
          case 3: pattern.Append("0 / "); break;
          case 4: pattern.Append("0 /  "); break;
          case 5: pattern.Append("0 /  / "); break;
          case 6: pattern.Append("0 /  /  "); break;
          case 7: pattern.Append(" 0 /  /  "); break;
          case 8: pattern.Append("0 /  /    "); break;
          default: OpenAccessJob.Logger.Error($"OA: Invalid EDTCDE({editCode[0]}) field length: " + length); return text;
        }
        break;
      case 'Z':
        groupDigits = false;
        blankWhenZero = true;
        sign = Sign.None;
        showDecimalSymbol = false;
        decimalPlaces = 0;
        break;
      // For output fields, leading zeros are kept and a negative value is marked on the last
      // digit. Other usages suppress zeros, blank an all-zero value and use a trailing minus.
      // Neither shows decimals.
      case ' ':
        groupDigits = false;
        blankWhenZero = usage != Usage.Output;
        fillInOneThousands = usage != Usage.Output;
        sign = usage == Usage.Output ? Sign.Encoded : Sign.TrailingMinus;
        showDecimalSymbol = false;
        decimalPlaces = 0;
        break;
      // These codes, like any unlisted character, keep the defaults: no grouping, a zero marker,
      // the decimal symbol shown, and no sign.
      case ':': break;
      case ';': break;
      case '<': break;
      case '=': break;
      case '>': break;
      case '?': break;
      case '@': break;
      case 'E': break;
      case 'F': break;
      case 'G': break;
      case 'H': break;
      case 'I': break;
      case 'R': break;
      case 'S': break;
      case 'T': break;
      case 'U': break;
      case 'V': break;
    }

    // process edit code
    if (pattern.Length == 0)
    {
      text = text.Trim();

      // Empty text, or text with only signs, also counts as all zeros.
      bool containsOnlyZeros = true;
      foreach (char value in text)
      {
        if (char.IsDigit(value) && value != '0')
        {
          containsOnlyZeros = false;
          break;
        }
      }

      // Builds the integer part right to left. A grouping symbol goes before every third digit,
      // and a '0' marker goes at the units position, or at tens when DecimalFormat is 'J' and
      // there are decimals. FormatEditWord ends zero suppression at that marker. Without a marker,
      // as for a blank-when-zero field holding zero, the whole field blanks, decimal symbol
      // included. Length 4 with grouping gives " ,  0".
      for (int i = 0; i < length - decimalPlaces; i++)
      {
        if (groupDigits == true && i != 0 && (i % 3 == 0))
          pattern.Insert(0, OpenAccessJob.GroupingSymbol);

        char fill = ' ';
        if (fillInOneThousands && !(blankWhenZero && containsOnlyZeros))
        {
          char decimalFormat = OpenAccessJob.DecimalFormat;
          if (decimalPlaces == 0)
            decimalFormat = ' ';
          if (i == 0 && decimalFormat != 'J')
            fill = '0';
          else if (i == 1 && decimalFormat == 'J')
            fill = '0';
        }
        pattern.Insert(0, fill);
      }

      if (decimalPlaces > 0)
      {
        if (showDecimalSymbol)
          pattern.Append(OpenAccessJob.DecimalSymbol);
        for (int i = 0; i < decimalPlaces; i++)
          pattern.Append(' ');
      }

      // A leading '0' combined with enough digit positions makes FormatEditWord suppress nothing,
      // so leading zeros stay.
      if (!fillInOneThousands)
        pattern.Insert(0, '0');

      if (sign == Sign.TrailingMinus)
        pattern.Append('-');
      else if (sign == Sign.TrailingCR)
        pattern.Append("CR");

      // A three-character code ending in '*' asks for asterisk fill. The zero marker becomes '*'.
      // Without a marker, the '*' goes on the position just before the first fixed character,
      // stepping past a grouping symbol.
      if (editCode.Length == 3 && editCode[2] == '*')
      {
        for (int index = 0; index < pattern.Length; index++)
        {
          if (pattern[index] != ' ' && pattern[index] != OpenAccessJob.GroupingSymbol)
          {
            if (pattern[index] == '0')
            {
              pattern[index] = '*';
              break;
            }

            index--;
            if (index >= 0 && pattern[index] != ' ')
              index--;
            if (index < 0)
              break;
            pattern[index] = '*';
            break;
          }
        }
      }
    }

    // Let a separate function do the grunt work
    var result = new StringBuilder(FormatEditWord(text, length, pattern.ToString()));
    bool isNegative = text.StartsWith("-", StringComparison.Ordinal);
    if (sign == Sign.LeadingMinus)
    {
      // One blank is added in front. For a negative value, the minus is written on the character
      // just before the first non-blank, so "   12" becomes "   -12".
      result.Insert(0, ' ');
      if (isNegative)
      {
        for (int i = 1; i < result.Length; i++)
        {
          if (result[i] != ' ')
          {
            result[i - 1] = '-';
            break;
          }
        }
      }
    }
    else if (sign == Sign.Encoded)
    {
      // For a negative value, the last character is read as a digit and replaced by encodedValues
      // at that index; a 3 becomes 'L'. The last character must be a digit here.
      char[] encodedValues = { '}', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R' };
      int lastDigit = result[result.Length - 1] - '0';
      if (isNegative)
        result[result.Length - 1] = encodedValues[lastDigit];
    }

    // X fields that originally had decimal places get one trailing blank.
    if (editCode[0] == 'X' && maxDigits > 0)
      result.Append(' ');

    return result.ToString();
  }

  /// <summary>
  /// Blanks in the mask are digit positions. The first '0' or '*' marks where zero suppression
  /// ends, and '*' also makes the fill an asterisk. An '&amp;' prints as a blank. A '-' or 'CR'
  /// after the digits shows only for a negative value. A '$' after index 0 floats next to the first
  /// shown digit.
  /// </summary>
  public string FormatEditWord(string text, int length, string mask)
  {
    // remove any number signs
    bool isNegative = false;
    text = text.Trim();
    if (text.StartsWith("+", StringComparison.Ordinal))
      text = text.Remove(0, 1);
    else if (text.StartsWith("-", StringComparison.Ordinal))
    {
      isNegative = true;
      text = text.Remove(0, 1);
    }

    // Keeps only digits, so the mask alone decides where the fraction starts.
    for (int i = text.Length - 1; i >= 0; i--)
    {
      if (!char.IsDigit(text[i]))
        text = text.Remove(i, 1);
    }

    // count valid display positions in the edit word
    int numPositions = 0;
    for (int i = 0; i < mask.Length; i++)
    {
      if (mask[i] == ' ')
        ++numPositions;
    }

    int fillStart = -1;
    int notFillable = -1;
    int signEnd = -1;
    bool hasFixedCurrency = false;
    char fill = ' ';

    // process any floating currency
    bool foundPlaceHolder = false;
    int index = 0;
    int actual = 0;
    // Walks the mask until length digit positions are counted, and notFillable ends just past the
    // last one. The zero marker sets fillStart, the exclusive end of suppression, and becomes a
    // digit position itself. The exception is a marker at index 0 when there are already enough
    // blanks: it is then removed and fillStart stays 0.
    for (; index < mask.Length && actual < length; index++)
    {
      char c = mask[index];
      switch (c)
      {
        case ' ':
          ++actual;
          break;
        case '$':
          // remove it
          if (index != 0 && !foundPlaceHolder)
          {
            foundPlaceHolder = true;
            hasFixedCurrency = true;
            mask = mask.Remove(index, 1);
            index--;
          }
          break;
        case '*':
        case '0':
          if (fillStart == -1)
          {
            if (index == 0 && numPositions >= length)
            {
              fillStart = 0;
              mask = mask.Remove(0, 1);
              index--;
            }
            else
            {
              fillStart = index + 1;
              ++actual;
              mask = mask.Remove(index, 1);
              mask = mask.Insert(index, " ");
            }
            fill = c == '*' ? '*' : ' ';
          }
          break;
      }
    }
    notFillable = index;
    // signEnd lands just past a trailing '-' or 'CR', or equals notFillable when there is none.
    for (; index < mask.Length; index++)
    {
      char c = mask[index];
      if (c == '-')
      {
        index++;
        signEnd = index;
        break;
      }
      if (c == 'C' && index + 1 < mask.Length && mask[index + 1] == 'R')
      {
        index = index + 2;
        signEnd = index;
        break;
      }
    }
    if (signEnd == -1)
      signEnd = notFillable;

    // fill in the digits from the right
    var buffer = new StringBuilder(mask);
    int textPos = text.Length - 1;
    // Digits fill from the right. Once the text runs out, the remaining positions get '0' so
    // suppression can blank them. Excess high-order digits are dropped.
    for (index = notFillable - 1; index >= 0; index--)
    {
      switch (mask[index])
      {
        case '&':
          buffer[index] = ' ';
          break;
        case ' ':
          if (textPos >= 0)
            buffer[index] = text[textPos--];
          else
            buffer[index] = '0';
          break;
      }
    }
    // Characters from the end of the digits through the sign show only for a negative value.
    for (index = notFillable; index < signEnd; index++)
    {
      if (mask[index] == '&' || !isNegative)
        buffer[index] = ' ';
    }
    for (; index < mask.Length; index++)
    {
      if (mask[index] == '&')
        buffer[index] = ' ';
    }

    if (fillStart == -1)
      fillStart = notFillable;

    // Leading zeros and fixed characters such as grouping or decimal symbols become the fill
    // character until a nonzero digit or fillStart is reached. A '$' at index 0 stays. Digit text
    // "12" in mask " ,   " with fillStart 5 gives "   12".
    for (index = 0; index < fillStart; index++)
    {
      char c = mask[index];
      if (c == '&')
        buffer[index] = fill;
      else if (c != '$' || index != 0)
      {
        if (c == ' ' || c == '0' || c == '*')
        {
          if (buffer[index] != '0')
            break;
        }
        buffer[index] = fill;
      }
    }

    // Reapply Floating Currency
    if (hasFixedCurrency)
    {
      buffer.Insert(0, fill);
      for (index = 0; index < buffer.Length; index++)
      {
        if (buffer[index] != fill)
        {
          if (index > 0)
            buffer[index - 1] = OpenAccessJob.CurrencySymbol;
          break;
        }
      }
    }

    // return result
    return buffer.ToString();
  }

  /// <summary>
  /// Scans right to left, keeping digits and only the rightmost decimal symbol. A '-' in the first
  /// or last position sets the sign, and everything else is dropped. With '.' as the decimal
  /// symbol, "  1,234.5-" with length 9 and 2 places gives "-1234.50". Empty text, "0" and "-0" all
  /// give "0".
  /// </summary>
  public string StripNumber(string text, int length, int decimalPlaces)
  {
    bool isNegative = false;
    bool foundDecimal = false;

    text = text.Trim();
    var result = new StringBuilder(text.Length);
    for (int i = text.Length - 1; i >= 0; i--)
    {
      char c = text[i];
      if (!isNegative && c == '-')
      {
        if (i == 0 || i == text.Length - 1)
        {
          isNegative = true;
          continue;
        }
      }

      if (!foundDecimal && c == OpenAccessJob.DecimalSymbol)
      {
        result.Insert(0, c);
        foundDecimal = true;
      }
      else if (char.IsDigit(c))
        result.Insert(0, c);
    }

    // Normalizes the digits: ".5" becomes "0.5", "007" becomes "7", "00.5" becomes "0.5", and
    // "12." becomes "12".
    if (result.Length > 0 && result[0] == OpenAccessJob.DecimalSymbol)
      result.Insert(0, '0');
    while (result.Length > 0)
    {
      if (result[0] == '0' && result.Length > 1 && result[1] != OpenAccessJob.DecimalSymbol)
      {
        result.Remove(0, 1);
      }
      else
        break;
    }
    if (result.Length > 0 && result[result.Length - 1] == OpenAccessJob.DecimalSymbol)
      result.Remove(result.Length - 1, 1);
    if (!string.IsNullOrEmpty(result.ToString()) && decimalPlaces > 0)
      result = InsertDecimalPlaces(foundDecimal, length, result, decimalPlaces);

    string value = result.ToString();
    if (value == "" || value == "0")
      return "0";

    if (isNegative)
    {
      result.Insert(0, '-');
      value = result.ToString();
    }

    return value;
  }

  /// <summary>
  /// Builds a pattern from the format code and separator, replaces each '/' in text with the
  /// separator, and reparses and reformats the text with Utilities.DateTime using that pattern. An
  /// empty code or ISO forces yyyy-mm-dd, and an unlisted code is used as the pattern itself. Any
  /// exception returns the separator-replaced text.
  /// </summary>
  public string FormatDate(string text, string dateFormat, char dateSeparator)
  {
    string userDateFormat = dateFormat;
    string userDateSeparator = new string(dateSeparator, 1);

    if (string.IsNullOrEmpty(userDateSeparator))
      userDateSeparator = "/";

    if (string.IsNullOrEmpty(dateFormat) || dateFormat == "ISO")
    {
      userDateFormat = "yyyy-mm-dd"; // ISO is forced, no option to change
      userDateSeparator = "-";
    }
    else if (dateFormat == "MDY")
    {
      userDateFormat = "mm" + userDateSeparator + "dd" + userDateSeparator + "yy";
    }
    else if (dateFormat == "DMY")
    {
      userDateFormat = "dd" + userDateSeparator + "mm" + userDateSeparator + "yy";
    }
    else if (dateFormat == "YMD")
    {
      userDateFormat = "yy" + userDateSeparator + "mm" + userDateSeparator + "dd";
    }
    else if (dateFormat == "JUL")
    {
      userDateFormat = "yy" + userDateSeparator + "jjj";
    }
    else if (dateFormat == "USA")
    {
      userDateFormat = "mm/dd/yyyy";
      userDateSeparator = "/";  // also ensured IBM requirement
    }
    else if (dateFormat == "EUR")
    {
      userDateFormat = "dd.mm.yyyy";
      userDateSeparator = ".";  // also ensured IBM requirement
    }
    else if (dateFormat == "JIS")
    {
      userDateFormat = "yyyy-mm-dd";
      userDateSeparator = "-";  // also ensured IBM requirement
    }

    string normalizedDateText = text;
    if (userDateSeparator != "/")
      normalizedDateText = normalizedDateText.Replace("/", userDateSeparator);

    try
    {
      return Utilities.DateTime.Parse(normalizedDateText, userDateFormat).ToString(userDateFormat);
    }
    catch (Exception)
    {
      return normalizedDateText;
    }
  }

  /// <summary>
  /// Text such as "12." reaches this method without a symbol, because StripNumber removed it. With
  /// no symbol, the symbol and decimalPlaces zeros are appended only when length - digits -
  /// decimalPlaces - 1 is positive. So "12" with length 7 and 2 places gives "12.00", while length
  /// 5 leaves "12". With a symbol, only the missing fraction zeros are added, under a similar room
  /// check.
  /// </summary>
  private StringBuilder InsertDecimalPlaces(bool foundDecimal, int length, StringBuilder number, int decimalPlaces)
  {
    int decimal_index = number.ToString().IndexOf(OpenAccessJob.DecimalSymbol);

    // Does the number end without a decimal sign?
    if (!foundDecimal || decimal_index == -1)
    {
      if ((length - number.Length) - decimalPlaces - 1 > 0)
      {
        number.Insert(number.Length, OpenAccessJob.DecimalSymbol);
        // Insert the placeholder zeros at the length position as there are none
        // counted in the number passed to us.
        number.Insert(number.Length, "0", decimalPlaces);
      }
    }
    else
    {
      int actual_chr = number.ToString().Substring(decimal_index + 1).Length;
      int places = length - number.Length - (decimalPlaces - actual_chr) - 1;
      if ((actual_chr < decimalPlaces) && (places > 0))
      {
        // Insert the missing placeholder zeros.
        number.Insert(number.Length, "0", decimalPlaces - actual_chr);
      }
    }

    return number;
  }
}
