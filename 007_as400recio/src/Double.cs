/*
 * Wraps a double as a Number. A value can be built from a double or from text, copied from another
 * Double through the Object-typed CopyFrom, and written back out as invariant-culture text.
 */
using System.Globalization;
using ixrinia.Communications;

namespace as400recio
{
	public class Double : Number
	{
		double m_value;

		public Double( double value )
		{
			m_value = value;
		}

		public Double(CString value)
		{
			double dValue;
			// Parsing uses the invariant culture and allows thousands separators, so "1,234.5"
			// reads as 1234.5. Text that fails to parse leaves m_value at its default of 0, and no
			// error is raised.
			if(double.TryParse(
			   value.c_str(), NumberStyles.Float | NumberStyles.AllowThousands,
			   CultureInfo.InvariantCulture, out dValue)) {
			   m_value = dValue;
			}
		}

		public Double CopyFrom( double rValue )
		{
			m_value = rValue;
			return this;
		}

		private Double CopyFrom( Double rValue )
		{
			m_value = rValue.m_value;
			return this;
		}

		override public Object CopyFrom( Object src )
		{
			Double pDbl = src as Double;
			if (pDbl != null)
			{
				CopyFrom( pDbl );
			}
			else
			{
				// Any src that is not a Double, null included, makes the cast yield null and
				// throws here.
				throw new System.ArgumentException( "src" );
			}

			return this;
		}
		
		override public CString toString()
		{
			return new CString( toString( m_value ));
		}
		
		override public int intValue()
		{
			// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
			return (int) m_value;
		}
		
		public double doubleValue()
		{
			return m_value;
		}

		public static CString toString( double value )
		{
			return new CString( value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
	}

}
