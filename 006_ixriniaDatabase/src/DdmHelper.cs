/*
 * Converts slash-and-parenthesis file names such as LIB/FILE(MEMBER) into /QSYS.LIB/... path form,
 * and merges a connection stored in a connection manager into a database connection string. It
 * also fills the format string and initial value of date, time and timestamp DDMFieldInfo entries.
 * Those last two operations look up the field's format name in the static DateInitValues or
 * TimeInitValues tables, then rewrite the matching template with FormatText, using the field's
 * separator. Timestamp fields skip the tables and receive the fixed constants declared at the top.
 */
using System;
using System.Linq;
using ixrinia.Communications;
using ixrinia.Ddm;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Database;

public static class DdmHelper
{
    /// <summary>
    /// These constants are assigned directly to fields of type 'Z' by SetFormatString and
    /// SetInitValue, without any separator rewriting.
    /// </summary>
    const string pszTimestampFormatString = "yyyy-mm-dd-hh.nn.ss.ffffff";
    const string pszTimestampInitValue    = "0001-01-01-00.00.00.000000";

    /// <summary>
    /// The name is uppercased first. Trace for "mylib/myfile(mbr)": the library is MYLIB and the
    /// file is MYFILE. The remainder "MBR)" passes the length check, the member becomes MBR, and
    /// the result is "/QSYS.LIB/MYLIB.LIB/MYFILE.FILE/MBR.MBR".
    /// </summary>
    public static string CreateIFSName(string filename)
    {
        var pszFilename       = filename.ToUpper();
        string pszLibraryName = string.Empty;
        string pszFileName    = string.Empty;
        var pszMemberName     = string.Empty;
        // A name that already contains .LIB, .FILE or .MBR is returned unchanged apart from
        // uppercasing; for example, "/qsys.lib/x.lib" becomes "/QSYS.LIB/X.LIB".
        if(-1 != pszFilename.IndexOf(".LIB", StringComparison.Ordinal)  ||
           -1 != pszFilename.IndexOf(".FILE", StringComparison.Ordinal) ||
           -1 != pszFilename.IndexOf(".MBR", StringComparison.Ordinal))
        {
            return pszFilename;
        }

        int index = pszFilename.IndexOf('/');
        // The slash must be at index 1 to 10, so the library name is 1 to 10 characters long. A
        // missing slash (-1) or a leading slash (0) is rejected.
        if(index is <= 0 or > 10)
        {
            throw new DatabaseException(DbErrorCode.ILLEGALPATHNAME);
        }

        pszLibraryName = pszFilename.Substring(0, index);
        pszFilename    = pszFilename.Substring(index + 1);
        // Special library values written with a leading asterisk are rewritten into
        // percent-delimited form, for example *LIBL becomes %LIBL%.
        if(string.CompareOrdinal(pszLibraryName, "*LIBL") == 0)
        {
            pszLibraryName = "%LIBL%";
        }

        if(string.CompareOrdinal(pszLibraryName, "*CURLIB") == 0)
        {
            pszLibraryName = "%CURLIB%";
        }

        if(string.CompareOrdinal(pszLibraryName, "*USRLIB") == 0)
        {
            pszLibraryName = "%USRLIB%";
        }

        if(string.CompareOrdinal(pszLibraryName, "*ALL") == 0)
        {
            pszLibraryName = "%ALL%";
        }

        if(string.CompareOrdinal(pszLibraryName, "*ALLUSR") == 0)
        {
            pszLibraryName = "%ALLUSR%";
        }

        int idx = pszFilename.IndexOf('(');
        if(idx < 0)
        {
            // Without a member, only the file name is length-checked, with a limit of 10
            // characters; "MYLIB/MYFILE" yields "/QSYS.LIB/MYLIB.LIB/MYFILE.FILE".
            if(pszFilename.Length > 10)
            {
                throw new DatabaseException(DbErrorCode.ILLEGALPATHNAME);
            }

            pszFileName  = pszFilename;
            pszFilename = string.Empty;
        }
        else
        {
            pszFileName = pszFilename.Substring(0, idx);
            pszFilename = pszFilename.Substring(idx + 1);
            // This check covers everything after '(' including the ')' and any trailing text, so
            // "ABCDEFGHIJ)" (11 characters) is rejected.
            if(pszFilename.Length > 10)
            {
                throw new DatabaseException(DbErrorCode.ILLEGALPATHNAME);
            }

            int k = pszFilename.IndexOf(')');
            if(k < 0)
            {
                throw new DatabaseException(DbErrorCode.ILLEGALPATHNAME);
            }

            pszMemberName = pszFilename.Substring(0, k);
            pszFilename  = pszFilename.Substring(k + 1);
            // Special member values are mapped the same way as library values, for example *FIRST
            // becomes %FIRST%.
            if(string.CompareOrdinal(pszMemberName, "*FIRST") == 0)
            {
                pszMemberName = "%FIRST%";
            }

            if(string.CompareOrdinal(pszMemberName, "*LAST") == 0)
            {
                pszMemberName = "%LAST%";
            }

            if(string.CompareOrdinal(pszMemberName, "*FILE") == 0)
            {
                pszMemberName = "%FILE%";
            }

            if(string.CompareOrdinal(pszMemberName, "*ALL") == 0)
            {
                pszMemberName = "%ALL%";
            }

            if(string.CompareOrdinal(pszMemberName, "*NONE") == 0)
            {
                pszMemberName = "%NONE%";
            }
        }

        // Only whitespace may follow the closing parenthesis. In the no-member branch the
        // remainder has already been emptied, so this check cannot fail there.
        if(pszFilename.TrimEnd().Length > 0)
        {
            throw new DatabaseException(DbErrorCode.ILLEGALPATHNAME);
        }

        string pszPath = string.Empty;
        // The /QSYS.LIB/ prefix is added unless the library name equals "QSYS.LIB".
        if(string.CompareOrdinal(pszLibraryName, "QSYS.LIB") != 0)
        {
            pszPath = "/QSYS.LIB/";
        }

        pszPath += pszLibraryName + ".LIB/" + pszFileName + ".FILE";
        if(!string.IsNullOrEmpty(pszMemberName))
        {
            pszPath = pszPath + "/" + pszMemberName + ".MBR";
        }

        return pszPath;
    }

    /// <summary>
    /// Without a "Connection" key, or when the manager has no connection with that name, a new
    /// Connection is built from the parsed parameters and connectionString is left untouched.
    /// Otherwise, the stored connection's address, port, encryption, certificate, CCSID and NLV
    /// settings overwrite the string's values, and the rebuilt string is written back through the
    /// ref parameter.
    /// </summary>
    public static Connection ResolveConnectionParametersFromConnection(IConnectionManager connectionManager, ref string connectionString)
    {
        ConnectionParameters connectionParameters = new(connectionString);
        if(!connectionParameters.TryGetValue("Connection", out string? value))
        {
            return new Connection(ConnectionDevices.Database, connectionParameters);
        }

        Connection? connection = connectionManager.Find(value);
        if(connection is null)
        {
            return new Connection(ConnectionDevices.Database, connectionParameters);
        }

        connection = connection.Clone();
        connectionParameters["Network Address"] = connection.InternetAddress;
        // Port and encryption are chosen together: DRDAPort with encryption 0, or DRDASecurePort
        // with encryption 1.
        if(!connection.IsDRDASecure)
        {
            connectionParameters["Network Port"]               = ConnectionParameterConverter.ToString("Network Port",               (int) connection.DRDAPort);
            connectionParameters["Use Encryption for Data"]    = ConnectionParameterConverter.ToString("Use Encryption for Data",    0);
        }
        else
        {
            connectionParameters["Network Port"]               = ConnectionParameterConverter.ToString("Network Port",               (int) connection.DRDASecurePort);
            connectionParameters["Use Encryption for Data"]    = ConnectionParameterConverter.ToString("Use Encryption for Data",    1);
        }

        connectionParameters["Certificate Validation"] = ConnectionParameterConverter.ToString("Certificate Validation", (int) connection.Verify);
        // A user ID or password already present in the string takes precedence; a stored value is
        // used only if the key is absent and the stored value is not blank.
        if(!connectionParameters.TryGetValue("User ID", out _) && !string.IsNullOrWhiteSpace(connection.Username))
        {
            connectionParameters["User ID"] = connection.Username;
        }

        if(!connectionParameters.TryGetValue("Password", out _) && !string.IsNullOrWhiteSpace(connection.Password))
        {
            connectionParameters["Password"] = connection.Password;
        }

        connectionParameters["Host CCSID"] = ConnectionParameterConverter.ToString("Host CCSID", connection.HostCodePage);
        connectionParameters["NLV"]        = ConnectionParameterConverter.ToString("NLV",        connection.NLV);
        // Uppercasing applies to credentials from either source, but only on this branch. When no
        // stored connection is found, credentials stay as typed.
        if(connectionParameters.TryGetValue("User ID", out string? userId))
        {
            connectionParameters["User ID"] = userId.ToUpper();
        }

        if(connectionParameters.TryGetValue("Password", out string? password))
        {
            connectionParameters["Password"] = password.ToUpper();
        }

        connectionString = connectionParameters.ToString();
        return connection;
    }

    public static void SetFormatString(ref DDMFieldInfo ddmFieldInfo)
    {
        // The copy exists because a lambda cannot capture a ref parameter, and the lookups below
        // compare against the field's format name.
        var ddmFieldInfoCopy = ddmFieldInfo;
        // Only cType 'L' (date), 'T' (time) and 'Z' (timestamp) are handled; any other type leaves
        // the field unchanged. An unknown date or time format name falls back to the first table
        // entry, *ISO.
        switch(ddmFieldInfo.cType)
        {
            case 'L':
                var pInitValue = DateInitValues.FirstOrDefault(value => string.CompareOrdinal(value.pszFormat, ddmFieldInfoCopy.pszFormat) == 0);
                if(pInitValue is not null)
                {
                    FormatFormatString(ref ddmFieldInfo, pInitValue, ":");
                    return;
                }

                FormatFormatString(ref ddmFieldInfo, DateInitValues[0], ":");
                return;

            case 'T':
                var initValue = TimeInitValues.FirstOrDefault(value => string.CompareOrdinal(value.pszFormat, ddmFieldInfoCopy.pszFormat) == 0);
                if(initValue is not null)
                {
                    FormatFormatString(ref ddmFieldInfo, initValue, ":");
                    return;
                }

                FormatFormatString(ref ddmFieldInfo, TimeInitValues[0], ":");
                return;

            case 'Z':
                ddmFieldInfo.pszFormatString = pszTimestampFormatString;
                return;
        }
    }

    /// <summary>
    /// If the field's format name is shorter than the table entry's, the separator is forced to
    /// "0". A blank or empty separator becomes the default ":". The table's format template is then
    /// rewritten into pszFormatString. The return value is always 1.
    /// </summary>
    static int FormatFormatString(ref DDMFieldInfo ddmFieldInfo, InitValue pInitValue, string pszDefaultSeparator)
    {
        if(ddmFieldInfo.pszFormat.Length < pInitValue.pszFormat.Length)
        {
            ddmFieldInfo.pszSeparator = "0";
        }

        if(string.CompareOrdinal(ddmFieldInfo.pszSeparator, " ") == 0 ||
           ddmFieldInfo.pszSeparator.Length == 0)
        {
            ddmFieldInfo.pszSeparator = pszDefaultSeparator;
        }

        FormatText(ref ddmFieldInfo.pszFormatString, ddmFieldInfo.pszSeparator, pInitValue.pszFormatString, pInitValue.bSeparator != 0, pszDefaultSeparator);
        return 1;
    }

    /// <summary>
    /// Mirrors SetFormatString, but fills pszInitValue from the table's initial values instead of
    /// pszFormatString from its format templates.
    /// </summary>
    public static void SetInitValue(ref DDMFieldInfo ddmFieldInfo)
    {
        var ddmFieldInfoCopy = ddmFieldInfo;
        switch(ddmFieldInfo.cType)
        {
            case 'L':
                var pInitValue = DateInitValues.FirstOrDefault(value => string.CompareOrdinal(value.pszFormat, ddmFieldInfoCopy.pszFormat) == 0);
                if(pInitValue is not null)
                {
                    FormatInitValue(ref ddmFieldInfo, pInitValue, ":");
                    return;
                }

                FormatInitValue(ref ddmFieldInfo, DateInitValues[0], ":");
                return;
            case 'T':
                var initValue  = TimeInitValues.FirstOrDefault(value => string.CompareOrdinal(value.pszFormat, ddmFieldInfoCopy.pszFormat) == 0);
                if(initValue is not null)
                {
                    FormatInitValue(ref ddmFieldInfo, initValue, ":");
                    return;
                }

                FormatInitValue(ref ddmFieldInfo, TimeInitValues[0], ":");
                return;
            case 'Z':
                ddmFieldInfo.pszInitValue = pszTimestampInitValue;
                return;
        }
    }

    /// <summary>
    /// Applies the same separator rules as FormatFormatString, but rewrites the table's initial
    /// value into pszInitValue. The return value is always 1.
    /// </summary>
    static int FormatInitValue(ref DDMFieldInfo ddmFieldInfo, InitValue pInitValue, string pszDefaultSeparator)
    {
        if(ddmFieldInfo.pszFormat.Length < pInitValue.pszFormat.Length)
        {
            ddmFieldInfo.pszSeparator = "0";
        }

        if(string.CompareOrdinal(ddmFieldInfo.pszSeparator, " ") == 0 ||
           ddmFieldInfo.pszSeparator.Length == 0)
        {
            ddmFieldInfo.pszSeparator = pszDefaultSeparator;
        }

        FormatText(ref ddmFieldInfo.pszInitValue, ddmFieldInfo.pszSeparator, pInitValue.pszInitValue, pInitValue.bSeparator != 0, pszDefaultSeparator);
        return 1;
    }

    /// <summary>
    /// Starts from refValue. When bSeparator is set, every character equal to the first character
    /// of the default separator is replaced in place by the first character of separtor. For
    /// example, the *HMS initial value "00:00:00" with separator "." becomes "00.00.00", and with
    /// separator "0" it becomes "00000000". Both iterators walk the same array, and the write
    /// iterator never moves ahead of the read iterator.
    /// </summary>
    private static void FormatText(ref string text, string separtor, string refValue, bool bSeparator, string pszDefaultSeparator)
    {
        text = refValue;
        char[]         chars = text.ToCharArray();
        StringIterator si    = new(chars);
        StringIterator rIt   = new(chars);
        while(si)
        {
            if(bSeparator && si.Value == pszDefaultSeparator[0])
            {
                if(!string.IsNullOrEmpty(separtor))
                {
                    rIt.Value = separtor[0];
                    ++rIt;
                }

                ++si;
            }

            rIt.Value = si.Value;
            ++si;
            ++rIt;
        }

        text = new(chars);
    }

    #region Initialization Values
    /// <summary>
    /// Date rows keyed by format name. Only rows whose bSeparator is nonzero have their text
    /// rewritten with the field's separator.
    /// </summary>
    static readonly InitValue[] DateInitValues =
    [
        new()
        {
            pszFormat       = "*ISO",
            pszFormatString = "yyyy-mm-dd",
            pszInitValue    = "0001-01-01",
            bSeparator      = 0
        },

        new()
        {
            pszFormat       = "*USA",
            pszFormatString = "mm/dd/yyyy",
            pszInitValue    = "01/01/0001",
            bSeparator      = 0
        },

        new()
        {
            pszFormat       = "*EUR",
            pszFormatString = "dd.mm.yyyy",
            pszInitValue    = "01.01.0001",
            bSeparator      = 0
        },

        new()
        {
            pszFormat       = "*JIS",
            pszFormatString = "yyyy-mm-dd",
            pszInitValue    = "0001-01-01",
            bSeparator      = 0
        },

        new()
        {
            pszFormat       = "*MDY",
            pszFormatString = "mm/dd/yy",
            pszInitValue    = "01/01/40",
            bSeparator      = 1
        },

        new()
        {
            pszFormat       = "*DMY",
            pszFormatString = "dd/mm/yy",
            pszInitValue    = "01/01/40",
            bSeparator      = 1
        },

        new()
        {
            pszFormat       = "*YMD",
            pszFormatString = "yy/mm/dd",
            pszInitValue    = "40/01/01",
            bSeparator      = 1
        },

        new()
        {
            pszFormat       = "*CMDY",
            pszFormatString = "mm/dd/yyyy",
            pszInitValue    = "01/01/1940",
            bSeparator      = 1
        },

        new()
        {
            pszFormat       = "*CDMY",
            pszFormatString = "dd/mm/yyyy",
            pszInitValue    = "01/01/1940",
            bSeparator      = 1
        },

        new()
        {
            pszFormat       = "*CYMD",
            pszFormatString = "yyyy/mm/dd",
            pszInitValue    = "1040/01/01",
            bSeparator      = 1
        },

        new()
        {
            pszFormat       = "*JUL",
            pszFormatString = "yy/jjj",
            pszInitValue    = "40/001",
            bSeparator      = 1
        },

        new()
        {
            pszFormat       = "*LONGJUL",
            pszFormatString = "yyyy/jjj",
            pszInitValue    = "0001/001",
            bSeparator      = 1
        },

        new()
        {
            pszFormat       = null,
            pszFormatString = null,
            pszInitValue    = null,
            bSeparator      = 1
        }
    ];

    /// <summary>
    /// Time rows, looked up the same way as the date rows. Only *HMS has bSeparator set.
    /// </summary>
    static readonly InitValue[] TimeInitValues =
    [
        new()
        {
            pszFormat       = "*ISO",
            pszFormatString = "hh.nn.ss",
            pszInitValue    = "00.00.00",
            bSeparator      = 0
        },

        new()
        {
            pszFormat       = "*USA",
            pszFormatString = "hh:nn AM",
            pszInitValue    = "00:00 AM",
            bSeparator      = 0
        },

        new()
        {
            pszFormat       = "*EUR",
            pszFormatString = "hh.nn.ss",
            pszInitValue    = "00.00.00",
            bSeparator      = 0
        },

        new()
        {
            pszFormat       = "*JIS",
            pszFormatString = "hh:nn:ss",
            pszInitValue    = "00:00:00",
            bSeparator      = 0
        },

        new()
        {
            pszFormat       = "*HMS",
            pszFormatString = "hh.nn.ss",
            pszInitValue    = "00:00:00",
            bSeparator      = 1
        }
    ];
    #endregion

    /// <summary>
    /// One table row: a format name to match against the field, the format template, the
    /// initial-value template, and a flag that enables separator substitution in FormatText.
    /// </summary>
    class InitValue
    {
        public string? pszFormat;

        public string? pszFormatString;

        public string? pszInitValue;

        public int bSeparator;
    }
}
