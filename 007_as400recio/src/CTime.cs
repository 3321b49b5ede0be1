using System;
using System.Globalization;

namespace as400recio
{
	/// <summary>
	/// MFC-style point in time. A CTime made without a value holds DateTime.MinValue (the zero
	/// time).
	/// </summary>
	public class CTime : CObject
	{
		private DateTime m_Time;

		public CTime()
		{
			m_Time = DateTime.MinValue;
		}

		public CTime(DateTime? time)
		{
			m_Time = time ?? DateTime.MinValue;
		}

		/// <summary>
		/// nDST (the C daylight-saving flag) is accepted for the MFC signature; the time is local.
		/// </summary>
		public CTime(int nYear, int nMonth, int nDay, int nHour, int nMin, int nSec, int nDST = -1)
		{
			m_Time = new DateTime(nYear, nMonth, nDay, nHour, nMin, nSec, DateTimeKind.Local);
		}

		/// <summary>
		/// A host message date and time: date CYYMMDD (C is the century, 0 for 19xx and 1 for
		/// 20xx) and time HHMMSS. Text that is not in that form gives the zero time.
		/// </summary>
		public CTime(CString date, CString time)
		{
			m_Time = DateTime.MinValue;
			string d = date?.c_str().Trim() ?? string.Empty;
			string t = time?.c_str().Trim() ?? string.Empty;
			if (d.Length == 7 && t.Length == 6
				&& int.TryParse(d, NumberStyles.None, CultureInfo.InvariantCulture, out int cyymmdd)
				&& int.TryParse(t, NumberStyles.None, CultureInfo.InvariantCulture, out int hhmmss))
			{
				int year = 1900 + (cyymmdd / 1000000) * 100 + (cyymmdd / 10000) % 100;
				try
				{
					m_Time = new DateTime(year, (cyymmdd / 100) % 100, cyymmdd % 100, hhmmss / 10000, (hhmmss / 100) % 100, hhmmss % 100, DateTimeKind.Local);
				}
				catch (ArgumentOutOfRangeException)
				{
					m_Time = DateTime.MinValue;
				}
			}
		}

		public static CTime GetCurrentTime()
		{
			return new CTime(DateTime.Now);
		}

		public DateTime GetTime()
		{
			return m_Time;
		}

		/// <summary>
		/// strftime-style format; "%#c" (and "%c") is the full date and time, "%x" the date and
		/// "%X" the time. Other text is copied.
		/// </summary>
		public CString Format(string format)
		{
			string result = format
				.Replace("%#c", m_Time.ToString("F", CultureInfo.CurrentCulture))
				.Replace("%c", m_Time.ToString("G", CultureInfo.CurrentCulture))
				.Replace("%x", m_Time.ToString("d", CultureInfo.CurrentCulture))
				.Replace("%X", m_Time.ToString("T", CultureInfo.CurrentCulture));
			return new CString(result);
		}
	}
}
