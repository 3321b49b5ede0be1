using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ixrinia.Communications
{
  /// <summary>
  /// Provides methods for easily converting various connection parameters to/from integers.
  /// </summary>
  public static class ConnectionParameterConverter
  {
    /// <summary>
    /// These are the spellings that callers compare against and that are returned when converting
    /// back to text.
    /// </summary>
    const string PARAM_TRUE = "True";
    const string PARAM_FALSE = "False";

    /// <summary>
    /// Certificate validation parameters
    /// </summary>
    const string PARAM_VALIDATE = "Validate";
    const string PARAM_IGNORE = "Ignore";
    const string PARAM_VALIDATEANDASK = "ValidateAndAsk";

    /// <summary>
    /// RecordStream mode parameters
    /// </summary>
    const string PARAM_READ = "Read";
    const string PARAM_WRITE = "Write";
    const string PARAM_READWRITE = "ReadWrite";
    const string PARAM_SHAREDENYREAD = "ShareDenyRead";
    const string PARAM_SHAREDENYWRITE = "ShareDenyWrite";
    const string PARAM_SHAREDENYNONE = "ShareDenyNone";
    const string PARAM_SHAREEXCLUSIVE = "ShareExclusive";

    /// <summary>
    /// Isolation Level parameters
    /// </summary>
    const string PARAM_NONE = "None";
    const string PARAM_READUNCOMMITTED = "ReadUncommitted";
    const string PARAM_READCOMMITTED = "ReadCommitted";
    const string PARAM_REPEATABLEREAD = "RepeatableRead";

    /// <summary>
    /// A Common set of boolean conversions.  Use CompareValue() to compare connection parameter values.
    /// </summary>
    public static Conversion[] BoolConversion = new Conversion[]
    {
      new Conversion { iValue = 0, iMask = -1, pszValue = PARAM_FALSE },
      new Conversion { iValue = 1, iMask = -1, pszValue = PARAM_TRUE }
    };

    /// <summary>
    /// RecordStream certificate validation conversions
    /// </summary>
    public static Conversion[] CertValidationConversion = new Conversion[]
    {
      new Conversion { iValue = 0, iMask = -1, pszValue = PARAM_VALIDATE },
      new Conversion { iValue = 1, iMask = -1, pszValue = PARAM_IGNORE },
      new Conversion { iValue = 2, iMask = -1, pszValue = PARAM_VALIDATEANDASK }
    };

    /// <summary>
    /// RecordStream mode conversions
    /// </summary>
    public static Conversion[] ModeConversion = new Conversion[]
    {
      new Conversion { iValue = 1, iMask = 3, pszValue = PARAM_READ },
      new Conversion { iValue = 2, iMask = 3, pszValue = PARAM_WRITE },
      new Conversion { iValue = 3, iMask = 3, pszValue = PARAM_READWRITE },
      new Conversion { iValue = 16, iMask = 16, pszValue = PARAM_SHAREDENYNONE },
      new Conversion { iValue = 4, iMask = 12, pszValue = PARAM_SHAREDENYREAD },      
      new Conversion { iValue = 8, iMask = 12, pszValue = PARAM_SHAREDENYWRITE },
      new Conversion { iValue = 12, iMask = 12, pszValue = PARAM_SHAREEXCLUSIVE },
    };

    /// <summary>
    /// RecordStream Isolation Level conversions
    /// </summary>
    public static Conversion[] IsolationLevelConversion = new Conversion[]
    {
      new Conversion { iValue = 0, iMask = -1, pszValue = PARAM_NONE },
      new Conversion { iValue = 256, iMask = -1, pszValue = PARAM_READUNCOMMITTED },
      new Conversion { iValue = 4096, iMask = -1, pszValue = PARAM_READCOMMITTED },
      new Conversion { iValue = 65536, iMask = -1, pszValue = PARAM_REPEATABLEREAD },
    };

    /// <summary>
    /// Compare two connection parameter names
    /// </summary>
    /// <param name="v1">the name to compare against</param>
    /// <param name="v2">the name to compare against v1</param>
    /// <returns>the results </returns>
    public static int CompareName(string v1, string v2)
    {
      // Only leading whitespace is trimmed from names, so "Mode " with a trailing space does not
      // match "Mode". Values, in CompareValue, are trimmed on both ends. ToUpper uses the current
      // culture.
      v1 = !String.IsNullOrEmpty(v1) ? v1.TrimStart().ToUpper() : String.Empty;
      v2 = !String.IsNullOrEmpty(v2) ? v2.TrimStart().ToUpper() : String.Empty;
      return String.Compare(v1, v2);
    }

    /// <summary>
    /// Compare two connection parameter values
    /// </summary>
    /// <param name="v1">the value to compare against</param>
    /// <param name="v2">the  value to compare against v1</param>
    /// <returns>the results 
    /// </returns>
    public static int CompareValue(string v1, string v2)
    {
      v1 = !String.IsNullOrEmpty(v1) ? v1.Trim().ToUpper() : String.Empty;
      v2 = !String.IsNullOrEmpty(v2) ? v2.Trim().ToUpper() : String.Empty;
      return String.Compare(v1, v2);
    }

    /// <summary>
    /// Converts a string containing the name of a connection parameter value to its integer equivalent.
    /// </summary>
    /// <param name="value">The string containing the name of a connection parameter value</param>
    /// <param name="conversions">The connection parameter conversion table to use for the specified value.</param>
    /// <returns>If a match is found in the conversion table, the corresponding connection parameter 
    /// value is returned.  Otherwise zero is returned, representing the default integer value for
    /// FALSE or NONE.</returns>
    public static Int32 ConvertToInt(string value, Conversion[] conversions)
    {
      return ConvertToInt(value, conversions, ConversionOptions.None);
    }

	/// <summary>
	/// Converts a string containing the name of a connection parameter value to its integer equivalent.
	/// </summary>
	/// <param name="value">The string containing the name of a connection parameter value</param>
	/// <param name="conversions">The connection parameter conversion table to use for the specified value.</param>
	/// <returns>If a match is found in the conversion table, the corresponding connection parameter 
	/// value is returned.  Otherwise zero is returned, representing the default integer value for
	/// FALSE or NONE.</returns>
	public static Int32 ConvertToInt(string value, Conversion[] conversions, ConversionOptions flags)
    {
      // No reaon to ever provide a null conversions, however just in case...
      if (conversions == null)
      {
        // Mimic the original processing of DFC_Connection::GetConnectionOpenMode()
        if (String.IsNullOrWhiteSpace(value))
        {
          // Null, empty or whitespace-only text yields 0 when no table is given.
          return 0;
        }

        // Leading ' ' are stripped off to match DFC_Connection::GetConnectionOpenMode()
        value = value.TrimStart(' ');
        // TryParse also accepts surrounding whitespace and a sign. Overflow or non-numeric text
        // yields 0.
        Int32 tmp;
        if (false == Int32.TryParse(value, out tmp))
        {
          return 0;
        }

        return tmp;
      }

      int iValue;
      if ((flags & ConversionOptions.Combine) != ConversionOptions.Combine)
      {
        // Query the conversion table for a matching value
        foreach (Conversion conversion in conversions)
        {
          // The first entry whose name matches, ignoring case and surrounding whitespace, wins.
          // Without a match the result is 0, which is also a real value in several tables.
          if (0 == CompareValue(value, conversion.pszValue))
          {
            return conversion.iValue;
          }
        }
        return 0;
      }

      /* Otherwise treat the value as a mask, by breaing it up into multiple strings
         separated by '|', combining those found in the conversions table */

      string[] values = (value ?? String.Empty).Split('|');  // split into separate strings

      // Setting iValue to be blank in case nothing gets caught in the loop below.
      iValue = 0;
      
      // Each '|' part is looked up on its own and unknown parts are skipped. For example, "Read |
      // Write" gives 1|2 = 3, and "Read|Bogus" gives 1.
      foreach (string v in values)
      {
        // Query the conversion table for each value.
        foreach (Conversion conversion in conversions)
        {
          if (0 == CompareValue(v, conversion.pszValue))
          {
            iValue |= conversion.iValue;
            break;
          }
        }
      }

      return iValue;
    }

    /// <summary>
    /// Converts an integer containing equivalent of a connection parameter to its string equivalent.
    /// </summary>
    /// <param name="value">An integer containing the equivalent of a connection parameter</param>
    /// <param name="conversions">The connection parameter conversion table to use for the specified value.</param>
    /// <returns>If a match is found in the conversion table, the corresponding connection parameter 
    /// value or offset value is returned.  Otherwise null is returned.</returns>
    public static string ConvertToString(Int32 value, Conversion[] conversions)
    {
      return ConvertToString(value, conversions, ConversionOptions.None);
    }

    /// <summary>
    /// Converts an integer containing equivalent of a connection parameter to its string equivalent.
    /// </summary>
    /// <param name="value">An integer containing the equivalent of a connection parameter</param>
    /// <param name="conversions">The connection parameter conversion table to use for the specified value.</param>
    /// <returns>If a match is found in the conversion table, the corresponding connection parameter 
    /// value or offset value is returned.  Otherwise null is returned.</returns>
    public static string ConvertToString(Int32 value, Conversion[] conversions, ConversionOptions flags)
    {
      if (conversions == null)
      {
        // Without a table the number is returned as decimal text.
        return value.ToString();
      }

      if ((flags & ConversionOptions.Combine) != ConversionOptions.Combine)
      {
        // Query the conversion table for a mathcing value
        foreach (Conversion conversion in conversions)
        {
          if (value == conversion.iValue)
          {
            return conversion.pszValue;
          }
        }
        // This is null, not an empty string, when no entry equals the value exactly.
        return null;
      }

      /* Otherwise treat the value as a mask, by breaing it up into multiple strings
       combining those found in the conversions table */

      List<string> values = new List<string>();

      foreach (Conversion conversion in conversions)
      {
        // Query the conversion table for each value.
        if ((value & conversion.iMask) == (conversion.iValue & conversion.iMask))
        {
          values.Add(conversion.pszValue);
        }
      }

      return string.Join("|", values); // combine into a single string
    }

    static Int32 ValidateParameter(string name, Int32 iValue)
    {
      if (0 == CompareName("Network Port", name))
      {
        if (iValue < 1 || iValue > 65535)
        {
          // A port outside 1..65535, including the 0 returned for unparsable text, falls back to
          // 447.
          iValue = 447;
        }
        return iValue;
      }

      // This value and NLV pass through unchanged, with no range check.
      if (0 == CompareName("Host CCSID", name))
      {
        return iValue;
      }

      if (0 == CompareName("NLV", name))
      {
        return iValue;
      }

      if (0 == CompareName("Use Encryption for Data", name))
      {
        // Any nonzero value counts as true and is stored as 1.
        if (iValue != 0)
        {
          iValue = 1;
        }
        return iValue;
      }

      if (0 == CompareName("Certificate Validation", name))
      {
        if (iValue < 0 || iValue > 2)
        {
          // Out-of-range values fall back to 2 (ValidateAndAsk), not to 0 (Validate).
          iValue = 2;
        }
        return iValue;
      }

      if (0 == CompareName("Mode", name))
      {
        // When both share bits (12) are set, as for ShareExclusive, the ShareDenyNone bit (16) is
        // cleared, so the two can never come out together. For example, 28
        // (ShareExclusive|ShareDenyNone) becomes 12.
        if ((iValue & 12) == 12)
        {
          iValue &= ~16;
        }
        return iValue;
      }

      if (0 == CompareName("Isolation Level", name))
      {
        // Any value is rounded up to the next known level. For example, 300 becomes 4096, 70000
        // becomes 65536, and negatives become 0 (None).
        if (iValue <= 0) iValue = 0;
        else if (iValue <= 256) iValue = 256;
        else if (iValue <= 4096) iValue = 4096;
        else iValue = 65536;
        return iValue;
      }

      if (0 == CompareName("Process Binary as Character", name))
      {
        // Any nonzero value counts as true and is stored as 1.
        if (iValue != 0)
        {
          iValue = 1;
        }
        return iValue;
      }

      return iValue;
    }

    /// <summary>
    /// Constructs a connection parameter from its name and value.
    /// </summary>
    /// <param name="name">A Name of the parameter</param>
    /// <param name="value">The parameter value in string format.</param>
    /// <returns>An integer containing the normalized value of the connection parameter value</returns>
    public static Int32 ToInt(string name, string value)
    {
      return ConvertParameterToInt(name, value);
    }

    /// <summary>
    /// Constructs a connection parameter from its name and value.
    /// </summary>
    /// <param name="name">A Name of the parameter</param>
    /// <param name="value">The parameter value in string format.</param>
    /// <returns>An integer containing the normalized value of the connection parameter value</returns>
    public static Int32 ConvertParameterToInt(string name, string value)
    {
      Int32 iValue = 0;
      // The default is a plain integer parse. Every name with special treatment below overwrites
      // this result. Any other name keeps the parsed number, or 0 if the text is not a number.
      iValue = ConvertToInt(value,
                            null

      );

      // apply conversions for those that require special treatment

      if (0 == CompareName("Network Port", name))
      {
        iValue = ConvertToInt(value,
                              (Conversion[])null);
      }

      if (0 == CompareName("Host CCSID", name))
      {
        iValue = ConvertToInt(value,
                              (Conversion[])null);
      }

      if (0 == CompareName("NLV", name))
      {
        iValue = ConvertToInt(value,
                              (Conversion[])null);
      }

      if (0 == CompareName("Use Encryption for Data", name))
      {
        iValue = ConvertToInt(value,
                              BoolConversion);
      }

      if (0 == CompareName("Certificate Validation", name))
      {
        iValue = ConvertToInt(value,
                              CertValidationConversion);
      }

      if (0 == CompareName("Mode", name))
      {
        iValue = ConvertToInt(value,
                              ModeConversion, ConversionOptions.Combine);
      }

      if (0 == CompareName("Isolation Level", name))
      {
        iValue = ConvertToInt(value,
                              IsolationLevelConversion);
      }

      if (0 == CompareName("Process Binary as Character", name))
      {
        iValue = ConvertToInt(value,
                              BoolConversion);
      }

      // "Anonymous Login" and "Passive" have no entry in ValidateParameter or
      // ConvertParameterToString. Unmatched text therefore stays 0, and the value is printed back
      // as a number, not "True"/"False".
      if (0 == CompareName("Anonymous Login", name))
      {
        iValue = ConvertToInt(value,
                              BoolConversion);
      }

      if (0 == CompareName("Passive", name))
      {
        iValue = ConvertToInt(value,
                              BoolConversion);
      }

      /* check iValue to make sure it is correct */
      iValue = ValidateParameter(name, iValue);

      return iValue;
    }

    /// <summary>
    /// Retrieves the string value of a connection parameter
    /// </summary>
    /// <param name="name">Name of the connection parameter value to retrieve</param>
    /// <param name="iValue">The value of the parameter in integer format</param>
    /// <returns>The string value of the connection parameter</returns>
    public static string ToString(string name, Int32 iValue)
    {
      return ConvertParameterToString(name, iValue);
    }

    /// <summary>
    /// Retrieves the string value of a connection parameter
    /// </summary>
    /// <param name="name">Name of the connection parameter value to retrieve</param>
    /// <param name="iValue">The value of the parameter in integer format</param>
    /// <returns>The string value of the connection parameter</returns>
    public static string ConvertParameterToString(string name, Int32 iValue)
    {
      /* safeguard so that the iValue value always falls into an acceptable range */
      iValue = ValidateParameter(name, iValue);
      // apply conversions for those that require special treatment

      if (0 == CompareName("Network Port", name))
      {
        return ConvertToString(iValue,
                              (Conversion[])null);
      }

      if (0 == CompareName("Host CCSID", name))
      {
        return ConvertToString(iValue,
                              (Conversion[])null);
      }

      if (0 == CompareName("NLV", name))
      {
        return ConvertToString(iValue,
                              (Conversion[])null);
      }

      if (0 == CompareName("Use Encryption for Data", name))
      {
        return ConvertToString(iValue,
                              BoolConversion);
      }

      if (0 == CompareName("Certificate Validation", name))
      {
        return ConvertToString(iValue,
                              CertValidationConversion);
      }

      if (0 == CompareName("Mode", name))
      {
        return ConvertToString(iValue,
                              ModeConversion,
                              ConversionOptions.Combine);
      }

      if (0 == CompareName("Isolation Level", name))
      {
        return ConvertToString(iValue,
                              IsolationLevelConversion);
      }

      if (0 == CompareName("Process Binary as Character", name))
      {
        return ConvertToString(iValue,
                              BoolConversion);
      }

      // Any name not listed above is printed as a plain number.
      return ConvertToString(iValue, (Conversion[])null);
    }
  }
}
