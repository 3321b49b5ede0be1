/*
 * Wraps a float as a Number. A value can be built from a float, from invariant-culture text or
 * from another Float, and is written back as text in the general "G" format.
 */
using System.Globalization;
using ixrinia.Communications;

namespace as400recio
{
	// Float numbers are strict IEEE754 floats
	// This is provided to giv an object wrapper for these floats
	public class Float : Number
	{
		float m_value;

		public Float( float value )
		{
			m_value = value;
		}
		
		public Float( CString value )
		{
			float dValue;
			// Thousands separators are accepted, so "1,000" gives 1000. Text that fails to parse
			// leaves m_value at 0, and no error is raised.
			if(float.TryParse(
			   value.c_str(), NumberStyles.Float | NumberStyles.AllowThousands,
			   CultureInfo.InvariantCulture, out dValue)) {
			   m_value = dValue;
			}
		}

		public Float( Float src) : base((Number) src)
		{
			m_value = src.m_value;
		}

		public Float CopyFrom( Float rValue )
		{
			m_value = rValue.m_value;
			return this;
		}

		public Float CopyFrom( float rValue)
		{
			m_value = rValue;
			return this;
		}

		override public Object CopyFrom( Object src )
		{
			Float pFlt = src as Float;
			if (pFlt != null)
			{
				CopyFrom( pFlt );
			}
			else
			{
				// A src that is not a Float, null included, throws here.
				throw new System.ArgumentException( "src" );
			}

			return this;
		}
		
		override public CString toString()
		{
			return new CString(m_value.ToString("G", System.Globalization.CultureInfo.InvariantCulture ));
		}
		
		override public int intValue()
		{
			// The cast truncates toward zero, so 3.7f gives 3.
			return (int) m_value;
		}
		
		public float floatValue()
		{
			return m_value;
		}
	}

}
