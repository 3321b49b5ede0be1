using System;
using System.Globalization;

namespace as400recio
{
	//------------------------------------------------------------
	// This is just a shim to connect the as400's use of the CTime
	// base type with CLR types.
	public class GregorianCalendar : CTime
	{
		/// <summary>
		/// Passes a null DateTime to the base, so the value is left unset.
		/// </summary>
		public GregorianCalendar() : base(default(DateTime?))
		{
			
		}
		
		/// <summary>
		/// nDST defaults to -1 and is passed unchanged to the CTime constructor.
		/// </summary>
		public GregorianCalendar( int nYear
			, int nMonth 
			, int nDay 
			, int nHour 
			, int nMin 
			, int nSec 
			, int nDST = -1
			) : base( nYear, nMonth, nDay, nHour, nMin, nSec, nDST )
		{
		}
		
		// return the underlying DateTime of the base CTime
		public DateTime getTime()
		{ 
		 return GetTime() ; 
		}
	}
}
