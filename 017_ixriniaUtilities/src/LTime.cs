using System;
using System.Linq;

namespace ixrinia.Utilities;

/// <summary>
/// Wide RN Time (LTime).
/// The WithRN Time is time based on wide strings,
/// all the strings received as parameter are wide strings.
/// </summary>
public class LTime
{
    private bool ResourcesLoaded { get; set; }

    /// <summary>
    /// Get Time separator
    /// </summary>
    public string TimeSeperator
    {
        // Loads the locale strings on first use and caches them for later reads.
        get { Localize(); return m_TimeSeperator; }
    }

    /// <summary>
    /// Get am designator string
    /// </summary>
    public string AM
    {
        get { Localize(); return m_AM; }
    }

    /// <summary>
    /// Get pm designator string
    /// </summary>
    public string PM
    {
        get { Localize(); return m_PM; }
    }

    /// <summary>
    /// Get first character of the am designator string
    /// </summary>
    public string A
    {
        get { Localize(); return m_A; }
    }

    /// <summary>
    /// Get first character of the pm designator string
    /// </summary>
    public string P
    {
        get { Localize(); return m_P; }
    }

    /// <summary>
    /// The max length of a string that represents a time
    /// </summary>
    public const int MaxTimeLength = 81;

    /// <summary>
    /// The max length of a string that represents a time format
    /// </summary>
    public const int MaxTimeFormatLength = 81;

    const char Hour = 'h';
    const char Minute = 'n';
    const char Minute_m = 'm';
    const char Second = 's';
    const char Nanosecond = 'f';
    const char Marker = 't';

    private const string Hour2_24 = "hh";
    private const string Hour1_24 = "h";
    private const string Hour2_12 = "HH";
    private const string Hour1_12 = "H";
    private const string Minute2_m = "mm";
    private const string Minute1_m = "m";
    private const string Minute2_n = "nn";
    private const string Minute1_n = "n";
    private const string Second2 = "ss";
    private const string Second1 = "s";
    private const string Nanosecond9 = "fffffffff";
    private const string Nanosecond8 = "ffffffff";
    private const string Nanosecond7 = "fffffff";
    private const string Nanosecond6 = "ffffff";
    private const string Nanosecond5 = "fffff";
    private const string Nanosecond4 = "ffff";
    private const string Nanosecond3 = "fff";
    private const string Nanosecond2 = "ff";
    private const string Nanosecond1 = "f";
    private const string AMPM2 = "AM/PM";
    private const string AMPM1 = "A/P";
    private const string ampm2 = "am/pm";
    private const string ampm1 = "a/p";
    private const string Marker2 = "tt";
    private const string Marker1 = "t";

    /// <summary>
    /// Seconds since midnight as packed by TimeToLong. It starts at 0, which reads back as 0:00:00.
    /// </summary>
    private long m_Time = 0;
    private readonly uint m_Locale;
    private string m_TimeSeperator;
    private string m_AM;
    private string m_PM;
    private string m_A;
    private string m_P;

    /// <summary>
    /// Creates an instance for LTime.
    /// </summary>
    public LTime()
    {
        // The locale is fixed at construction. Localize reads its strings once and caches them.
        m_Locale = LocaleInfo.GetUserDefaultLCID();
        Localize();
    }

    /// <summary>
    /// Creates an instance for LTime with a locale.
    /// </summary>
    /// <param name="locale"></param>
    public LTime(uint locale)
    {
        m_Locale = locale;
        Localize();
    }

    /// <summary>
    /// Ranges are inclusive. Hour 24 is accepted, and nanoseconds may go up to 999999999.
    /// </summary>
    private bool IsValidTime(int nHour, int nMinute, int nSecond, int nNanosecond)
    {
        if ((nHour < 0) || (nHour > 24) || (nMinute < 0) || (nMinute > 59) || (nSecond < 0) || (nSecond > 59) || (nNanosecond < 0) || (nNanosecond > 999999999))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sets the time to an instance for LTime.
    /// </summary>
    /// <param name="h">Hours</param>
    /// <param name="m">Minutes</param>
    /// <param name="s">Seconds</param>
    public void SetTime(int h, int m, int s)
    {
        // Values out of range are wrapped rather than rejected (see TimeToLong).
        m_Time = TimeToLong(h, m, s);
    }

    /// <summary>
    /// Gets the time from an instance for LTime.
    /// </summary>
    /// <param name="pHour">Check pHour from LTime.StringToTime() for param format.</param>
    /// <param name="pMinute">Check pHour from LTime.StringToTime() for param format.</param>
    /// <param name="pSecond">Check pHour from LTime.StringToTime() for param format.</param>
    /// <returns></returns>
    public bool GetTime(out int pHour, out int pMinute, out int pSecond)
    {
        LongToTime(m_Time, out pHour, out pMinute, out pSecond);
        // The time parts are unpacked from the stored seconds into the outputs before this return.
        return true;
    }

    /// <summary>
    /// Gets the hour from an instance for LTime.
    /// </summary>
    /// <returns></returns>
    public int GetHour()
    {
        int pHour = 0, pMinute = 0, pSecond = 0;
        LongToTime(m_Time, out pHour, out pMinute, out pSecond);
        return pHour;
    }

    /// <summary>
    /// Gets the minute from an instance for LTime.
    /// </summary>
    /// <returns></returns>
    public int GetMinute()
    {
        int pHour = 0, pMinute = 0, pSecond = 0;
        LongToTime(m_Time, out pHour, out pMinute, out pSecond);
        return pMinute;
    }

    /// <summary>
    /// Gets the second from an instance for LTime.
    /// </summary>
    /// <returns></returns>
    public int GetSecond()
    {
        int pHour = 0, pMinute = 0, pSecond = 0;
        LongToTime(m_Time, out pHour, out pMinute, out pSecond);
        return pSecond;
    }

    /// <summary>
    /// Asks the locale for its time format. When the lookup returns 0, "h:mm:ss tt" is used.
    /// </summary>
    private string GetDefaultFormat()
    {
        string sFormat = null;

        if (LocaleInfo.GetLocaleInfo(m_Locale, LocaleInfo.LOCALE_STIMEFORMAT, out sFormat, 0x52) == 0)
        {
            return "h:mm:ss tt";
        }

        return sFormat;
    }

    /// <summary>
    /// Obtains a pretty “presentation” string
    /// that represents a time value.
    /// </summary>
    /// <param name="nHour">Hour in 24 hour format.</param>
    /// <param name="nMinute">Minute in 24 hour format.</param>
    /// <param name="nSecond">Second in 24 hour format.</param>
    /// <param name="nNanosecond">Nanosecond in 24 hour format.</param>
    /// <param name="pszFormat">
    /// A format string
    /// The format string should be composed with the following tokens:
    /// Hours            “h”            0-23 hour, no leading zero
    /// Hours            “hh”           0-23 hour, leading zero
    /// Hours	        “H”            0-11 hour, no leading zero
    /// Hours	        “HH”           0-11 hour, leading zero
    /// Minutes	        “m” or “n”	   0-59 minute, no leading zero
    /// Minutes	        “mm” or “nn”   0-59 minute, leading zero
    /// Seconds	        “s”            0-59 second, no leading zero
    /// Seconds	        “ss”           0-59 second, leading zero
    /// Nanoseconds     “f”            1/10 second (tenth of a second), one to nine digit representation.
    /// AM/PM	        “t” or “tt”	   Time marker
    /// AM/PM	        “A/P”          Uses “A” and “P” as AM and PM designators, respectively.
    /// AM/PM	        “AM/PM”        Uses “AM” and “PM” as AM and PM designators, respectively.
    /// </param>
    /// <param name="pszTime">The result string</param>
    /// <param name="cbSize">The max length of a time format string.(81 by default)</param>
    public void TimeToString(int nHour, int nMinute, int nSecond, int nNanosecond, string pszFormat, out string pszTime, int cbSize = MaxTimeLength)
    {
        TimeSelection nTimeSel = TimeSelection.None;
        UintUnion pdwStringSel;
        // Selection is not requested here, so the packed selection it writes is discarded.
        TimeToString(nHour, nMinute, nSecond, nNanosecond, nTimeSel, pszFormat, out pszTime, cbSize, out pdwStringSel.Number);
    }

    /// <summary>
    /// TimeToString(nHour, nMinute, nSecond, nNanosecond, nTimeSel, pszFormat, pszTime, cbSize, pdwStringSel) converts 
    /// the specified time to its string representation using the specified format. The pdwStringSel output 
    /// parameter contains contains the selection information for the string.
    /// </summary>
    /// <param name="nHour">Hour in 24 hour format.</param>
    /// <param name="nMinute">Minute in 24 hour format.</param>
    /// <param name="nSecond">Second in 24 hour format.</param>
    /// <param name="nNanosecond">Nanosecond in 24 hour format.</param>
    /// <param name="nTimeSel">Selection flags. </param>
    /// <param name="pszFormat">
    /// A format string
    /// The format string should be composed with the following tokens:
    /// Hours            “h”            0-23 hour, no leading zero
    /// Hours            “hh”           0-23 hour, leading zero
    /// Hours	        “H”            0-11 hour, no leading zero
    /// Hours	        “HH”           0-11 hour, leading zero
    /// Minutes	        “m” or “n”	   0-59 minute, no leading zero
    /// Minutes	        “mm” or “nn”   0-59 minute, leading zero
    /// Seconds	        “s”            0-59 second, no leading zero
    /// Seconds	        “ss”           0-59 second, leading zero
    /// Nanoseconds     “f-fffffffff”    Zero to nine digit representation.
    /// AM/PM	        “t” or “tt”    Time marker
    /// AM/PM	        “A/P”          Uses “A” and “P” as AM and PM designators, respectively.
    /// AM/PM	        “AM/PM”        Uses “AM” and “PM” as AM and PM designators, respectively.
    /// </param>
    /// <param name="pszTime">The result string</param>
    /// <param name="cbSize">The max length of a time format string.(81 by default)</param>
    /// <param name="pdwStringSel">A the virtual SelectionOfTime structure
    /// The low WORD specifies the beginning of the selection. The high WORD specifies the end of the selection.</param>
    public void TimeToString(int nHour, int nMinute, int nSecond, int nNanosecond, TimeSelection nTimeSel, string pszFormat, out string pszTime, int cbSize, out uint pdwStringSel)
    {
        ushort nStart = 0;
        ushort nEnd = 0;

        // A null format falls back to the locale default, so pszFormat is never null past this
        // point.
        pszFormat = pszFormat ?? GetDefaultFormat();

        StringIterator pToken = new StringIterator(pszFormat.ToCharArray());
        // The token buffer has room for MaxTimeFormatLength characters plus the terminator.
        char[] FormatToken = new char[82];

        UintUnion Sel = new UintUnion() { Low = 0xFFFF, High = 0xFFFF };
        pszTime = string.Empty;
        pdwStringSel = 0;

        NextFormatToken(ref pToken, FormatToken);

        while (FormatToken[0] != 0)
        {
            // Hour tokens are compared case-sensitively, because "hh" and "HH" select different
            // hour ranges. Minute, second and fraction tokens below ignore case.
            if (FormatToken.MakeString() == Hour2_24)
            {
                nStart = (ushort)pszTime.Length;
                string s_nHour = string.Format("{0:D2}", nHour);
                pszTime += s_nHour;
                nEnd = (ushort)(nStart + s_nHour.Length);
                if (nTimeSel == TimeSelection.Hour)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (FormatToken.MakeString() == Hour1_24)
            {
                nStart = (ushort)pszTime.Length;
                string s_nHour = string.Format("{0:D1}", nHour);
                pszTime += s_nHour;
                nEnd = (ushort)(nStart + s_nHour.Length);
                if (nTimeSel == TimeSelection.Hour)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (FormatToken.MakeString() == Hour2_12)
            {
                nStart = (ushort)pszTime.Length;
                // Reduces the hour to the 12-hour form. For example, 15 gives "03".
                string s_nHour = string.Format("{0:D2}", nHour % 12);
                pszTime += s_nHour;
                nEnd = (ushort)(nStart + s_nHour.Length);
                if (nTimeSel == TimeSelection.Hour)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (FormatToken.MakeString() == Hour1_12)
            {
                nStart = (ushort)pszTime.Length;
                string s_nHour = string.Format("{0:D1}", nHour % 12);
                pszTime += s_nHour;
                nEnd = (ushort)(nStart + s_nHour.Length);
                if (nTimeSel == TimeSelection.Hour)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Minute2_m, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_nMinute = string.Format("{0:D2}", nMinute);
                pszTime += s_nMinute;
                nEnd = (ushort)(nStart + s_nMinute.Length);
                if (nTimeSel == TimeSelection.Minute)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Minute2_n, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_nMinute = string.Format("{0:D2}", nMinute);
                pszTime += s_nMinute;
                nEnd = (ushort)(nStart + s_nMinute.Length);
                if (nTimeSel == TimeSelection.Minute)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Minute1_m, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_nMinute = string.Format("{0:D1}", nMinute);
                pszTime += s_nMinute;
                nEnd = (ushort)(nStart + s_nMinute.Length);
                if (nTimeSel == TimeSelection.Minute)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Minute1_n, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_nMinute = string.Format("{0:D1}", nMinute);
                pszTime += s_nMinute;
                nEnd = (ushort)(nStart + s_nMinute.Length);
                if (nTimeSel == TimeSelection.Minute)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Second2, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_nSecond = string.Format("{0:D2}", nSecond);
                pszTime += s_nSecond;
                nEnd = (ushort)(nStart + s_nSecond.Length);
                if (nTimeSel == TimeSelection.Second)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Second1, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_nSecond = string.Format("{0:D1}", nSecond);
                pszTime += s_nSecond;
                nEnd = (ushort)(nStart + s_nSecond.Length);
                if (nTimeSel == TimeSelection.Second)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Nanosecond9, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                // For fractions, nNanosecond is taken as nine digits and cut to the token width by
                // integer division. For example, 123456789 with "fff" gives 123456789 / 1000000 =
                // "123".
                string s_Nanosecond = string.Format("{0:D9}", nNanosecond);
                pszTime += s_Nanosecond;
                nEnd = (ushort)(nStart + s_Nanosecond.Length);
                if (nTimeSel == TimeSelection.Nanosecond)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Nanosecond8, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_Nanosecond = string.Format("{0:D8}", nNanosecond / 10);
                pszTime += s_Nanosecond;
                nEnd = (ushort)(nStart + s_Nanosecond.Length);
                if (nTimeSel == TimeSelection.Nanosecond)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Nanosecond7, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_Nanosecond = string.Format("{0:D7}", nNanosecond / 100);
                pszTime += s_Nanosecond;
                nEnd = (ushort)(nStart + s_Nanosecond.Length);
                if (nTimeSel == TimeSelection.Nanosecond)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Nanosecond6, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_Nanosecond = string.Format("{0:D6}", nNanosecond / 1000);
                pszTime += s_Nanosecond;
                nEnd = (ushort)(nStart + s_Nanosecond.Length);
                if (nTimeSel == TimeSelection.Nanosecond)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Nanosecond5, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_Nanosecond = string.Format("{0:D5}", nNanosecond / 10000);
                pszTime += s_Nanosecond;
                nEnd = (ushort)(nStart + s_Nanosecond.Length);
                if (nTimeSel == TimeSelection.Nanosecond)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Nanosecond4, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_Nanosecond = string.Format("{0:D4}", nNanosecond / 100000);
                pszTime += s_Nanosecond;
                nEnd = (ushort)(nStart + s_Nanosecond.Length);
                if (nTimeSel == TimeSelection.Nanosecond)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Nanosecond3, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_Nanosecond = string.Format("{0:D3}", nNanosecond / 1000000);
                pszTime += s_Nanosecond;
                nEnd = (ushort)(nStart + s_Nanosecond.Length);
                if (nTimeSel == TimeSelection.Nanosecond)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Nanosecond2, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_Nanosecond = string.Format("{0:D2}", nNanosecond / 10000000);
                pszTime += s_Nanosecond;
                nEnd = (ushort)(nStart + s_Nanosecond.Length);
                if (nTimeSel == TimeSelection.Nanosecond)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Nanosecond1, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string s_Nanosecond = string.Format("{0:D1}", nNanosecond / 100000000);
                pszTime += s_Nanosecond;
                nEnd = (ushort)(nStart + s_Nanosecond.Length);
                if (nTimeSel == TimeSelection.Nanosecond)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (FormatToken.MakeString() == AMPM2)
            {
                nStart = (ushort)pszTime.Length;
                // The marker is chosen from the hour as given: below 12 uses AM, and 12 or above
                // uses PM.
                string szA = nHour < 12 ? m_AM : m_PM;
                pszTime += szA;
                nEnd = (ushort)(nStart + szA.Length);
                if (nTimeSel == TimeSelection.Marker)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (FormatToken.MakeString() == AMPM1)
            {
                nStart = (ushort)pszTime.Length;
                string szA = nHour < 12 ? m_A : m_P;
                pszTime += szA;
                nEnd = (ushort)(nStart + szA.Length);
                if (nTimeSel == TimeSelection.Marker)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (FormatToken.MakeString() == ampm2)
            {
                nStart = (ushort)pszTime.Length;
                // The lowercase form is built from the localized designators, not from fixed text.
                string szA = nHour < 12 ? m_AM.ToLower() : m_PM.ToLower();
                pszTime += szA;
                nEnd = (ushort)(nStart + szA.Length);
                if (nTimeSel == TimeSelection.Marker)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Marker2, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string szA = nHour < 12 ? m_AM : m_PM;
                pszTime += szA;
                nEnd = (ushort)(nStart + szA.Length);
                if (nTimeSel == TimeSelection.Marker)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else if (string.Equals(FormatToken.MakeString(), Marker1, StringComparison.OrdinalIgnoreCase))
            {
                nStart = (ushort)pszTime.Length;
                string szA = nHour < 12 ? m_A : m_P;
                pszTime += szA;
                nEnd = (ushort)(nStart + szA.Length);
                if (nTimeSel == TimeSelection.Marker)
                {
                    Sel = new UintUnion() { Low = nStart, High = nEnd };
                }
            }
            else
            {
                // Text that is not a field token is copied unchanged, including any double quotes
                // it holds.
                pszTime += FormatToken.MakeString();
            }

            // Stops once the text reaches cbSize - 1 characters. The Substring below then also
            // caps it at cbSize.
            if (pszTime.Length >= cbSize - 1)
            {
                break;
            }

            NextFormatToken(ref pToken, FormatToken);
        }

        pszTime = pszTime.Substring(0, Math.Min(pszTime.Length, cbSize));

        // All selects from 0 to 0xFFFF, which covers the whole text whatever its length.
        if (nTimeSel == TimeSelection.All)
        {
            Sel = new UintUnion() { Low = 0, High = 0xFFFF };
        }
        else if (Sel.Low == 0xFFFF && Sel.High == 0xFFFF)
        {
            nStart = nEnd = (ushort)pszTime.Length;
            Sel = new UintUnion() { Low = nStart, High = nEnd };
        }

        pdwStringSel = Sel.Number;
    }

    /// <summary>
    /// Converts a string time string to a time value and sends back information about the selection time.
    /// </summary>
    /// <param name="pszTime">Specifies the string to convert to a time value. The string should represent a valid time based on the locale.</param>
    /// <param name="pszFormat">
    /// A format string
    /// The format string should be composed with the following tokens:
    /// Hours            “h”            1-12 hour, no leading zero
    /// Hours            “hh”           1-12 hour, leading zero
    /// Hours	        “H”            0-23 hour, no leading zero
    /// Hours	        “HH”           0-23 hour, leading zero
    /// Minutes	        “m” or “n”	   0-59 minute, no leading zero
    /// Minutes	        “mm” or “nn”   0-59 minute, leading zero
    /// Seconds	        “s”            0-59 second, no leading zero
    /// Seconds	        “ss”           0-59 second, leading zero
    /// Nanoseconds     “f”            1/10 second (tenth of a second), one to nine digit representation.
    /// AM/PM	        “t” or “tt”	   Time marker
    /// AM/PM	        “A/P”          Uses “A” and “P” as AM and PM designators, respectively.
    /// AM/PM	        “a/p”          Uses “a” and “p” as AM and PM designators, respectively.
    /// AM/PM	        “AM/PM”        Uses “AM” and “PM” as AM and PM designators, respectively.
    /// </param>
    /// <param name="pnHour">The hour value in 24 hour format.</param>
    /// <param name="pnMinute">The minute value in 24 hour format.</param>
    /// <param name="pnSecond">The second value in 24 hour format.</param>
    /// <param name="pnNanosecond">The nanosecond value in 24 hour format.</param>
    /// <param name="pszAutoFormat">A valid time format string corresponding to the converted pszTime.</param>
    /// <returns>
    ///     Return value        Method description
    ///     Ok      The time was converted successfully.
    ///     Error   The time was not converted successfully for unspecified reasons.
    ///     Invalid The time is invalid (not within the required range).
    /// </returns>
    public TimeResult StringToTime(string pszTime, string pszFormat, out int pnHour, out int pnMinute, out int pnSecond, out int pnNanosecond, out string pszAutoFormat)
    {
        uint pdwStringSel = 0;
        TimeSelection pnTimeSel;
        return StringToTime(pszTime, pdwStringSel, pszFormat, out pnHour, out pnMinute, out pnSecond, out pnNanosecond, out pszAutoFormat, out pnTimeSel);
    }

    /// <summary>
    /// Converts a string time string to a time value and sends back information about the selection time.
    /// </summary>
    /// <param name="pszTime">Specifies the string to convert to a time value. The string should represent a valid time based on the locale.</param>
    /// <param name="dwStringSel">Indicates a section of the string to change. For example: Changing the Hour section of the string to 1 hour earlier. The low WORD specifies the beginning of the selection. The high WORD specifies the end of the selection.</param>
    /// <param name="pszFormat">
    /// A format string
    /// The format string should be composed with the following tokens:
    /// Hours            “h”            1-12 hour, no leading zero
    /// Hours            “hh”           1-12 hour, leading zero
    /// Hours	        “H”            0-23 hour, no leading zero
    /// Hours	        “HH”           0-23 hour, leading zero
    /// Minutes	        “m” or “n”	   0-59 minute, no leading zero
    /// Minutes	        “mm” or “nn”   0-59 minute, leading zero
    /// Seconds	        “s”            0-59 second, no leading zero
    /// Seconds	        “ss”           0-59 second, leading zero
    /// Nanoseconds     “f-fffffffff”  one to nine digit representation.
    /// AM/PM	        “t” or “tt”	   Time marker
    /// AM/PM	        “A/P”          Uses “A” and “P” as AM and PM designators, respectively.
    /// AM/PM	        “a/p”          Uses “a” and “p” as AM and PM designators, respectively.
    /// AM/PM	        “AM/PM”        Uses “AM” and “PM” as AM and PM designators, respectively.
    /// </param>
    /// <param name="pnHour">The hour value in 24 hour format.</param>
    /// <param name="pnMinute">The minute value in 24 hour format.</param>
    /// <param name="pnSecond">The second value in 24 hour format.</param>
    /// <param name="pnNanosecond">The nanosecond value in 24 hour format.</param>
    /// <param name="pszAutoFormat">A valid time format string corresponding to the converted pszTime.</param>
    /// <param name="pnTimeSel">The pnTimeSel output parameter contains the selection time information: Hours or minutes or seconds or nanoseconds or markers.</param>
    /// <returns>
    ///     Return value        Method description
    ///     Ok      The time was converted successfully.
    ///     Error   The time was not converted successfully for unspecified reasons.
    ///     Invalid The time is invalid (not within the required range).
    /// </returns>
    public TimeResult StringToTime(string pszTime, uint dwStringSel, string pszFormat, out int pnHour, out int pnMinute, out int pnSecond, out int pnNanosecond, out string pszAutoFormat, out TimeSelection pnTimeSel)
    {
        StringIterator pszBuffer = new StringIterator((pszTime ?? string.Empty).ToCharArray());
        char[] TimeToken = new char[82];
        StringIterator pToken = new StringIterator((pszFormat ?? string.Empty).ToCharArray());
        char[] FormatToken = new char[82];
        int nHour = -1;
        int nMinute = -1;
        int nSecond = -1;
        int nNanosecond = -1;
        int nMarker = -1;
        string[] pResTime = new string[5];
        string[] pResFormat = new string[5];
        ushort[] pnTextPosn = new ushort[5];
        ushort[] pcTextLen = new ushort[5];
        int nTotalItems = 0;
        int nInputItemCount = 0;
        int nHP = -1;
        int nMP = -1;
        int nSP = -1;
        int nNPP = -1;
        int nMKP = -1;
        int nCP = 0;
        int nH = -1;
        int nM = -1;
        int nS = -1;
        int nNP = -1;
        int nColp = 0;
        bool isDigit = false;
        bool isMarker = false;
        TimeResult nRet = TimeResult.Ok;

        pnHour = 0;
        pnMinute = 0;
        pnSecond = 0;
        pnNanosecond = 0;
        pszAutoFormat = string.Empty;
        pnTimeSel = TimeSelection.None;

        // Empty or blank text or format gives Error, with every output already zeroed.
        if (string.IsNullOrWhiteSpace(pszTime) || string.IsNullOrWhiteSpace(pszFormat))
        {
            return TimeResult.Error;
        }

        ushort nCurrentPosn = 0;
        ushort nToken = 0;
        ushort nTextToken = 0;
        ushort nStartPosn = 0;

        NextTimeToken(ref pszBuffer, ref nStartPosn, TimeToken, ref nTextToken, ref nToken);

        while (TimeToken[0] != 0)
        {
            // Spaces are copied into the auto format only after something else is written. This
            // drops leading blanks, so "  9:05" gives "h:mm".
            if (TimeToken.MakeString() == " ")
            {
                if (pszAutoFormat.Length != 0)
                    pszAutoFormat = pszAutoFormat + TimeToken.MakeString();
            }
            else if (TimeToken.MakeString() == ":" || TimeToken.MakeString() == "." || TimeToken.MakeString() == "&" || TimeToken.MakeString() == m_TimeSeperator)
            {
                // A separator must follow a number or a marker. "::5" or a leading ":" gives
                // Error.
                if (!isDigit)
                {
                    return TimeResult.Error;
                }

                // Closes the previous item's length at the separator. Only the first five items
                // are tracked.
                if (nColp < 5 && nColp > 0)
                {
                    pcTextLen[nColp - 1] = nTextToken;
                }

                nCurrentPosn = nToken;
                isDigit = false;

                pszAutoFormat = pszAutoFormat + TimeToken.MakeString();
            }
            else if (string.Equals(TimeToken.MakeString(), m_AM, StringComparison.OrdinalIgnoreCase)
                || string.Equals(TimeToken.MakeString(), m_PM, StringComparison.OrdinalIgnoreCase)
                || string.Equals(TimeToken.MakeString(), m_A, StringComparison.OrdinalIgnoreCase)
                || string.Equals(TimeToken.MakeString(), m_P, StringComparison.OrdinalIgnoreCase)
                || string.Equals(TimeToken.MakeString(), "AM", StringComparison.OrdinalIgnoreCase)
                || string.Equals(TimeToken.MakeString(), "PM", StringComparison.OrdinalIgnoreCase)
                || string.Equals(TimeToken.MakeString(), "A", StringComparison.OrdinalIgnoreCase)
                || string.Equals(TimeToken.MakeString(), "P", StringComparison.OrdinalIgnoreCase))
            {
                // Items after the fifth are counted but not stored. The count check below rejects
                // those inputs.
                if (nColp < 5)
                {
                    pResTime[nColp] = TimeToken.MakeString();
                    pnTextPosn[nColp] = nCurrentPosn;
                    pcTextLen[nColp] = nToken;

                    if (nColp > 0)
                        pcTextLen[nColp - 1] = nTextToken;
                }

                nCurrentPosn = (ushort)(nToken + 1);
                nColp++;
                nInputItemCount++;
                isDigit = true;
                isMarker = true;
                // Placeholders are numbered in typing order, and string.Format fills them once
                // field order is known.
                pszAutoFormat = pszAutoFormat + "{" + (nColp - 1) + "}";
            }
            else
            {
                // Any other token must be all digits. Stray letters or symbols give Error.
                foreach (char chr in TimeToken.MakeString())
                {
                    if (char.IsDigit(chr) == false)
                    {
                        return TimeResult.Error;
                    }
                }

                if (nColp < 5)
                {
                    pResTime[nColp] = TimeToken.MakeString();
                    pnTextPosn[nColp] = nCurrentPosn;
                    pcTextLen[nColp] = nToken;

                    if (nColp > 0)
                        pcTextLen[nColp - 1] = nTextToken;
                }

                nCurrentPosn = (ushort)(nToken + 1);
                nColp++;

                nInputItemCount++;
                isDigit = true;

                pszAutoFormat = pszAutoFormat + "{" + (nColp - 1) + "}";
            }

            NextTimeToken(ref pszBuffer, ref nStartPosn, TimeToken, ref nTextToken, ref nToken);
        }

        nTotalItems = nColp;

        // Without a marker, 1 to 4 numbers are allowed. With a marker, one extra item is allowed.
        if (nTotalItems - (isMarker ? 1 : 0) < 1 || nTotalItems - (isMarker ? 1 : 0) > 4)
        {
            return TimeResult.Error;
        }

        nColp = 0;

        NextFormatToken(ref pToken, FormatToken);

        // Records the position of each field in the format, counting only field tokens. For
        // example, "h:mm:ss tt" gives hour 0, minute 1, second 2 and marker 3. Only the first five
        // fields are counted.
        while (FormatToken[0] != 0)
        {
            if (nColp >= 5)
            {
                break;
            }

            if (string.Equals(FormatToken.MakeString(), Hour2_24, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Hour1_24, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Hour2_12, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Hour1_12, StringComparison.OrdinalIgnoreCase))
            {
                nHP = nColp++;
            }
            else if (string.Equals(FormatToken.MakeString(), Minute2_m, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Minute1_m, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Minute2_n, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Minute1_n, StringComparison.OrdinalIgnoreCase))
            {
                nMP = nColp++;
            }
            else if (string.Equals(FormatToken.MakeString(), Second2, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Second1, StringComparison.OrdinalIgnoreCase))
            {
                nSP = nColp++;
            }
            else if (string.Equals(FormatToken.MakeString(), Nanosecond9, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Nanosecond8, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Nanosecond7, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Nanosecond6, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Nanosecond5, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Nanosecond4, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Nanosecond3, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Nanosecond2, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Nanosecond1, StringComparison.OrdinalIgnoreCase))
            {
                nNPP = nColp++;
            }
            else if (string.Equals(FormatToken.MakeString(), Marker2, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), Marker1, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), m_AM, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), m_PM, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), m_A, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), m_P, StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), "AM", StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), "PM", StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), "A", StringComparison.OrdinalIgnoreCase)
                || string.Equals(FormatToken.MakeString(), "P", StringComparison.OrdinalIgnoreCase))
            {
                nMKP = nColp++;
            }

            NextFormatToken(ref pToken, FormatToken);
        }

        // The format must contain an hour field. Minutes, seconds and fractions are optional.
        if (nHP == -1)
        {
            return TimeResult.Error;
        }

        if (nInputItemCount == 0)
        {
            return TimeResult.Error;
        }

        nColp = 0;

        // Pairs each typed item, in order, with the next unused field in format order. Each field
        // takes at most one item, and nCP stops the loop after five pairings.
        for (; nColp < 5; nColp++)
        {
            if (nCP >= 5)
            {
                break;
            }

            if (nH == nColp || nM == nColp || nS == nColp || nNP == nColp || nMarker == nColp)
            {
                continue;
            }

            int i = 0;

            for (i = 0; i < 5; i++)
            {
                if (nHP == i && nH == -1)
                {
                    nH = nColp;
                    nCP++;
                    break;
                }
                else if (nMP == i && nM == -1)
                {
                    nM = nColp;
                    nCP++;
                    break;
                }
                else if (nSP == i && nS == -1)
                {
                    nS = nColp;
                    nCP++;
                    break;
                }
                else if (nNPP == i && nNP == -1)
                {
                    nNP = nColp;
                    nCP++;
                    break;
                }
                else if (nMKP == i && nMarker == -1)
                {
                    nMarker = nColp;
                    nCP++;
                    break;
                }
            }
        }

        // Keeps the marker's spelling in the auto format. The localized designators are checked
        // first and case-sensitively; then the lowercase forms; then any case of AM, PM, A or P.
        if (nMarker != -1 && nMarker < nInputItemCount)
        {
            if (string.CompareOrdinal(pResTime[nMarker], m_AM) == 0)
            {
                pResFormat[nMarker] = Marker2;
            }
            else if (string.CompareOrdinal(pResTime[nMarker], m_PM) == 0)
            {
                pResFormat[nMarker] = Marker2;
            }
            else if (string.CompareOrdinal(pResTime[nMarker], m_A) == 0)
            {
                pResFormat[nMarker] = Marker1;
            }
            else if (string.CompareOrdinal(pResTime[nMarker], m_P) == 0)
            {
                pResFormat[nMarker] = Marker1;
            }
            else if (string.CompareOrdinal(pResTime[nMarker], "am") == 0)
            {
                pResFormat[nMarker] = ampm2;
            }
            else if (string.CompareOrdinal(pResTime[nMarker], "pm") == 0)
            {
                pResFormat[nMarker] = ampm2;
            }
            else if (string.CompareOrdinal(pResTime[nMarker], "a") == 0)
            {
                pResFormat[nMarker] = ampm1;
            }
            else if (string.CompareOrdinal(pResTime[nMarker], "p") == 0)
            {
                pResFormat[nMarker] = ampm1;
            }
            else if (string.Equals(pResTime[nMarker], "AM", StringComparison.OrdinalIgnoreCase))
            {
                pResFormat[nMarker] = AMPM2;
            }
            else if (string.Equals(pResTime[nMarker], "PM", StringComparison.OrdinalIgnoreCase))
            {
                pResFormat[nMarker] = AMPM2;
            }
            else if (string.Equals(pResTime[nMarker], "A", StringComparison.OrdinalIgnoreCase))
            {
                pResFormat[nMarker] = AMPM1;
            }
            else if (string.Equals(pResTime[nMarker], "P", StringComparison.OrdinalIgnoreCase))
            {
                pResFormat[nMarker] = AMPM1;
            }
        }

        // The fraction token's width follows the number of typed digits. For example, "12" gives
        // "ff". Nine or more digits match none of these branches.
        if (nNP != -1 && nNP < nInputItemCount)
        {
            if (pResTime[nNP].Length < 2)
            {
                pResFormat[nNP] = Nanosecond1;
            }
            else if (pResTime[nNP].Length < 3)
            {
                pResFormat[nNP] = Nanosecond2;
            }
            else if (pResTime[nNP].Length < 4)
            {
                pResFormat[nNP] = Nanosecond3;
            }
            else if (pResTime[nNP].Length < 5)
            {
                pResFormat[nNP] = Nanosecond4;
            }
            else if (pResTime[nNP].Length < 6)
            {
                pResFormat[nNP] = Nanosecond5;
            }
            else if (pResTime[nNP].Length < 7)
            {
                pResFormat[nNP] = Nanosecond6;
            }
            else if (pResTime[nNP].Length < 8)
            {
                pResFormat[nNP] = Nanosecond7;
            }
            else if (pResTime[nNP].Length < 9)
            {
                pResFormat[nNP] = Nanosecond8;
            }
        }

        if (nS != -1 && nS < nInputItemCount)
        {
            if (pResTime[nS].Length < 2)
            {
                pResFormat[nS] = Second1;
            }
            else
            {
                pResFormat[nS] = Second2;
            }
        }

        // The minute token follows the typed width, so "5" gives "m" and "05" gives "mm". Three or
        // more digits match neither branch.
        if (nM != -1 && nM < nInputItemCount)
        {
            if (pResTime[nM].Length < 2)
            {
                pResFormat[nM] = Minute1_m;
            }
            else if (pResTime[nM].Length < 3)
            {
                pResFormat[nM] = Minute2_m;
            }
        }

        // The hour token is chosen by typed width and by whether a marker was typed, not by the
        // hour's value. With a marker, "H" or "HH" is used; without one, "h" or "hh".
        if (nH != -1 && nH < nInputItemCount)
        {
            if (pResTime[nH].Length < 2)
            {
                if (nMarker != -1)
                {
                    pResFormat[nH] = Hour1_12;
                }
                else
                {
                    pResFormat[nH] = Hour1_24;
                }
            }
            else
            {
                if (nMarker != -1)
                {
                    pResFormat[nH] = Hour2_12;
                }
                else
                {
                    pResFormat[nH] = Hour2_24;
                }
            }
        }

        // Passes only as many pieces as there are typed items, so every {n} in the auto format has
        // a value.
        if (nInputItemCount > 4)
        {
            pszAutoFormat = string.Format(pszAutoFormat, pResFormat[0], pResFormat[1], pResFormat[2], pResFormat[3], pResFormat[4]);
        }
        else if (nInputItemCount > 3)
        {
            pszAutoFormat = string.Format(pszAutoFormat, pResFormat[0], pResFormat[1], pResFormat[2], pResFormat[3]);
        }
        else if (nInputItemCount > 2)
        {
            pszAutoFormat = string.Format(pszAutoFormat, pResFormat[0], pResFormat[1], pResFormat[2]);
        }
        else if (nInputItemCount > 1)
        {
            pszAutoFormat = string.Format(pszAutoFormat, pResFormat[0], pResFormat[1]);
        }
        else
        {
            pszAutoFormat = string.Format(pszAutoFormat, pResFormat[0]);
        }

        // Fields with no typed item default to 0. Text is parsed as given, and a PM marker moves
        // an hour below 12 into the afternoon.
        if (nH != -1 && nH < nInputItemCount)
        {
            if (!int.TryParse(pResTime[nH], out nHour))
                return TimeResult.Error;

            if (nHour < 12 && nMarker != -1 && nMarker < nInputItemCount
                && (string.Equals(pResTime[nMarker], m_PM, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(pResTime[nMarker], m_P, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(pResTime[nMarker], "PM", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(pResTime[nMarker], "P", StringComparison.OrdinalIgnoreCase)))
            {
                nHour += 12;
            }
        }
        else
        {
            nHour = 0;
        }

        if (nM != -1 && nM < nInputItemCount)
        {
            if (!int.TryParse(pResTime[nM], out nMinute))
                return TimeResult.Error;
        }
        else
        {
            nMinute = 0;
        }

        if (nS != -1 && nS < nInputItemCount)
        {
            if (!int.TryParse(pResTime[nS], out nSecond))
                return TimeResult.Error;
        }
        else
        {
            nSecond = 0;
        }

        if (nNP != -1 && nNP < nInputItemCount)
        {
            if (!int.TryParse(pResTime[nNP], out nNanosecond))
                return TimeResult.Error;
        }
        else
        {
            nNanosecond = 0;
        }

        // Range check only happens after parsing. On Invalid, the hour, minute, second and
        // fraction outputs stay 0 but the auto format is already set.
        if (IsValidTime(nHour, nMinute, nSecond, nNanosecond) == false)
        {
            return TimeResult.Invalid;
        }

        pnHour = nHour;
        pnMinute = nMinute;
        pnSecond = nSecond;
        pnNanosecond = nNanosecond;

        // dwStringSel uses the same packing as TimeToString: Low is the start and High is the end.
        UintUnion Sel = new UintUnion() { Number = dwStringSel };

        // All is reported only when the format has all five fields and the selection covers every
        // item's span. Any missing field leaves an index at -1 and fails this test.
        if (nH >= 0 && nH < pnTextPosn.Length && Sel.Low <= pnTextPosn[nH]
            && nM >= 0 && nM < pnTextPosn.Length && Sel.Low <= pnTextPosn[nM]
            && nS >= 0 && nS < pnTextPosn.Length && Sel.Low <= pnTextPosn[nS]
            && nNP >= 0 && nNP < pnTextPosn.Length && Sel.Low <= pnTextPosn[nNP]
            && nMarker >= 0 && nMarker < pnTextPosn.Length && Sel.Low <= pnTextPosn[nMarker]
            && nH >= 0 && nH < pcTextLen.Length && Sel.High >= pcTextLen[nH]
            && nM >= 0 && nM < pcTextLen.Length && Sel.High >= pcTextLen[nM]
            && nS >= 0 && nS < pcTextLen.Length && Sel.High >= pcTextLen[nS]
            && nNP >= 0 && nNP < pcTextLen.Length && Sel.High >= pcTextLen[nNP]
            && nMarker >= 0 && nMarker < pcTextLen.Length && Sel.High >= pcTextLen[nMarker])
        {
            pnTimeSel = TimeSelection.All;
        }
        else
        {
            pnTimeSel = TimeSelection.None;
            // Item 2's end is widened to the full text length before the scan.
            pcTextLen[2] = (ushort)pszTime.Length;

            // Scans from the last item back to the first and reports the first field whose span
            // holds the whole selection. A selection across two fields gives None.
            for (nColp = 4; nColp >= 0; nColp--)
            {
                if (nH == nColp)
                {
                    if (Sel.Low >= pnTextPosn[nH] && Sel.High <= pcTextLen[nH])
                    {
                        pnTimeSel = TimeSelection.Hour;
                        break;
                    }
                }
                else if (nM == nColp)
                {
                    if (Sel.Low >= pnTextPosn[nM] && Sel.High <= pcTextLen[nM])
                    {
                        pnTimeSel = TimeSelection.Minute;
                        break;
                    }
                }
                else if (nS == nColp)
                {
                    if (Sel.Low >= pnTextPosn[nS] && Sel.High <= pcTextLen[nS])
                    {
                        pnTimeSel = TimeSelection.Second;
                        break;
                    }
                }
                else if (nNP == nColp)
                {
                    if (Sel.Low >= pnTextPosn[nNP] && Sel.High <= pcTextLen[nNP])
                    {
                        pnTimeSel = TimeSelection.Nanosecond;
                        break;
                    }
                }
                else if (nMarker == nColp)
                {
                    if (Sel.Low >= pnTextPosn[nMarker] && Sel.High <= pcTextLen[nMarker])
                    {
                        pnTimeSel = TimeSelection.Marker;
                        break;
                    }
                }
            }
        }

        return nRet;
    }

    /// <summary>
    /// Loads the separator and the designators only once per instance. The flag is set before the
    /// lookups, so a failed lookup is not retried; the fallbacks below apply instead.
    /// </summary>
    private void Localize()
    {
        if (ResourcesLoaded)
            return;

        ResourcesLoaded = true;

        LocaleInfo.GetLocaleInfo(m_Locale, LocaleInfo.LOCALE_STIME, out m_TimeSeperator, 5);
        if (string.IsNullOrEmpty(m_TimeSeperator))
        {
            m_TimeSeperator = ":";
        }

        LocaleInfo.GetLocaleInfo(m_Locale, LocaleInfo.LOCALE_S1159, out m_AM, 10);
        if (string.IsNullOrEmpty(m_AM))
        {
            m_AM = "AM";
        }

        // Taken from the first character of the designator. The fallback above keeps the
        // designator non-empty, so index 0 always exists.
        m_A = new string(m_AM[0], 1);

        LocaleInfo.GetLocaleInfo(m_Locale, LocaleInfo.LOCALE_S2359, out m_PM, 10);

        if (string.IsNullOrEmpty(m_PM))
        {
            m_PM = "PM";
        }

        // Same rule as for m_A: the one-letter form is the first character of the PM designator.
        m_P = new string(m_PM[0], 1);
    }

    /// <summary>
    /// Reads one token from the format into pszFormatToken and advances ppszBuffer past it. A run
    /// of the same field letter (h, n, s, f, t in any case, or a lower-case m) becomes one token,
    /// so "hhh" stays a single three-letter token and then matches no field. "AM/PM" and "A/P" are
    /// matched whole.
    /// Anything else is gathered as literal text up to the next field letter. The token ends with
    /// char.MinValue, so an empty token at the end of the format stops the callers' loops.
    /// </summary>
    private void NextFormatToken(ref StringIterator ppszBuffer, char[] pszFormatToken)
    {
        StringIterator pLocalFormatToken = new StringIterator(pszFormatToken);
        bool inquote = false;

        // Letters are folded with ToLower, so "H" and "h" group the same way. Which 12- or 24-hour
        // form applies is decided later by the exact token text.
        if (char.ToLower((char)ppszBuffer) is Hour)
        {
            while (char.ToLower((char)ppszBuffer) is Hour)
            {
                pLocalFormatToken.Value = (char)ppszBuffer++;
                pLocalFormatToken++;
            }
        }
        else if (char.ToLower((char)ppszBuffer) is Minute || (char)ppszBuffer is Minute_m)
        {
            while (char.ToLower((char)ppszBuffer) is Minute || (char)ppszBuffer is Minute_m)
            {
                pLocalFormatToken.Value = (char)ppszBuffer++;
                pLocalFormatToken++;
            }
        }
        else if (char.ToLower((char)ppszBuffer) is Second)
        {
            while (char.ToLower((char)ppszBuffer) is Second)
            {
                pLocalFormatToken.Value = (char)ppszBuffer++;
                pLocalFormatToken++;
            }
        }
        else if (char.ToLower((char)ppszBuffer) is Nanosecond)
        {
            while (char.ToLower((char)ppszBuffer) is Nanosecond)
            {
                pLocalFormatToken.Value = (char)ppszBuffer++;
                pLocalFormatToken++;
            }
        }
        else if (char.ToLower((char)ppszBuffer) is Marker)
        {
            while (char.ToLower((char)ppszBuffer) is Marker)
            {
                pLocalFormatToken.Value = (char)ppszBuffer++;
                pLocalFormatToken++;
            }
        }
        else if (string.Compare(ppszBuffer.ToString(), 0, AMPM2, 0, AMPM2.Length, StringComparison.OrdinalIgnoreCase) == 0)
        {
            pLocalFormatToken.Copy(ppszBuffer.ToString(), AMPM2.Length);
            pLocalFormatToken += AMPM2.Length;
            pLocalFormatToken.Value = char.MinValue;
            ppszBuffer += AMPM2.Length;
        }
        else if (string.Compare(ppszBuffer.ToString(), 0, AMPM1, 0, AMPM1.Length) == 0)
        {
            pLocalFormatToken.Copy(ppszBuffer.ToString(), AMPM1.Length);
            pLocalFormatToken += AMPM1.Length;
            pLocalFormatToken.Value = char.MinValue;
            ppszBuffer += AMPM1.Length;
        }
        else
        {
            while ((bool)ppszBuffer
                   && (inquote
                       || (char.ToLower((char)ppszBuffer) != Hour
                           && char.ToLower((char)ppszBuffer) != Minute
                           && (char)ppszBuffer != Minute_m
                           && char.ToLower((char)ppszBuffer) != Second
                           && char.ToLower((char)ppszBuffer) != Nanosecond
                           && char.ToLower((char)ppszBuffer) != Marker
                           && string.Compare(ppszBuffer.ToString(), 0, AMPM2, 0, AMPM2.Length, StringComparison.OrdinalIgnoreCase) != 0
                           && string.Compare(ppszBuffer.ToString(), 0, AMPM1, 0, AMPM1.Length) != 0)))
            {
                // A double quote toggles quoting. While quoted, field letters are copied as
                // literal text, and the quote marks themselves are kept in the token.
                if ((char)ppszBuffer == '\"')
                {
                    inquote = !inquote;
                }

                pLocalFormatToken.Value = (char)ppszBuffer++;
                pLocalFormatToken++;
            }
        }

        pLocalFormatToken.Value = char.MinValue;
    }

    /// <summary>
    /// Reads one token from the typed text. A run of spaces becomes one ' ' token, and ':', '.' and
    /// '&amp;' are each one token. The locale separator is copied whole, digits and letters are
    /// read as runs, and any other characters up to the next separator or letter/digit form one
    /// token. nCurrentPosn is the running character position. nStartPosn and nEndPosn receive where
    /// this token starts and ends in the text.
    /// </summary>
    private void NextTimeToken(ref StringIterator ppszBuffer, ref ushort nCurrentPosn, char[] pszTimeToken, ref ushort nStartPosn, ref ushort nEndPosn)
    {
        StringIterator pbuff = new StringIterator(pszTimeToken);

        if ((char)ppszBuffer == ' ')
        {
            nStartPosn = nCurrentPosn;

            while ((char)ppszBuffer == ' ')
            {
                ppszBuffer++;
                nCurrentPosn++;
            }

            // The whole run of spaces is reported as a single space, so the auto format keeps at
            // most one space for each gap.
            pbuff.Value = ' ';
            pbuff++;

            nEndPosn = nCurrentPosn;
        }
        else if ((char)ppszBuffer == ':' || (char)ppszBuffer == '.' || (char)ppszBuffer == '&')
        {
            nStartPosn = nCurrentPosn;

            pbuff.Value = (char)ppszBuffer;
            pbuff++;
            ppszBuffer++;

            nEndPosn = ++nCurrentPosn;
        }
        else if (string.Compare(ppszBuffer.ToString(), 0, m_TimeSeperator, 0, m_TimeSeperator.Length) == 0)
        {
            nStartPosn = nCurrentPosn;

            pbuff.Copy(ppszBuffer.ToString(), m_TimeSeperator.Length);
            pbuff += m_TimeSeperator.Length;
            ppszBuffer += m_TimeSeperator.Length;
            nCurrentPosn += (ushort)m_TimeSeperator.Length;

            nEndPosn = nCurrentPosn;
        }
        else if (char.IsDigit((char)ppszBuffer))
        {
            nStartPosn = nCurrentPosn;

            while (char.IsDigit((char)ppszBuffer))
            {
                pbuff.Value = (char)ppszBuffer;
                pbuff++;
                ppszBuffer++;

                nEndPosn = ++nCurrentPosn;
            }
        }
        else if (char.IsLetter((char)ppszBuffer))
        {
            nStartPosn = nCurrentPosn;

            while (char.IsLetter((char)ppszBuffer))
            {
                pbuff.Value = (char)ppszBuffer;
                pbuff++;
                ppszBuffer++;

                nEndPosn = ++nCurrentPosn;
            }
        }
        else
        {
            // This branch stops at a separator or a letter or digit, so no character is consumed
            // twice. At the end of the text it yields an empty token, which ends the caller's
            // loop.
            nStartPosn = nCurrentPosn;

            while ((bool)ppszBuffer
                    && (char)ppszBuffer != '.'
                    && (char)ppszBuffer != ':'
                    && (char)ppszBuffer != '&'
                    && string.Compare(ppszBuffer.ToString(), 0, m_TimeSeperator, 0, m_TimeSeperator.Length) != 0
                    && char.IsLetterOrDigit((char)ppszBuffer) == false)
            {
                pbuff.Value = (char)ppszBuffer;
                pbuff++;
                ppszBuffer++;

                nEndPosn = ++nCurrentPosn;
            }
        }

        pbuff.Value = char.MinValue;
    }

    /// <summary>
    /// Unpacks seconds since midnight, the form TimeToLong produces. For example, 3725 gives hour
    /// 1, minute 2, second 5.
    /// </summary>
    static private void LongToTime(long lTime, out int piHour, out int piMinute, out int piSecond)
    {
        // The hour is not wrapped here; TimeToLong keeps the stored value below 86400.
        piHour = (int)(lTime / 3600);
        piMinute = (int)(lTime % 3600 / 60);
        piSecond = (int)(lTime % 60);
    }

    /// <summary>
    /// Wraps each part into range before packing, so 25:61:61 becomes 1:01:01 and packs to 1*3600 +
    /// 1*60 + 1 = 3661. C# % keeps the sign, so negative input stays negative.
    /// </summary>
    static private long TimeToLong(int iHour, int iMinute, int iSecond)
    {
        iHour %= 24;
        iMinute %= 60;
        iSecond %= 60;

        return (long)iHour * 60 * 60 + (long)iMinute * 60 + (long)iSecond;
    }
}
