using System.Globalization;
using ixrinia.Communications;

namespace as400recio
{
// Represents a decimal value in an as400.  
public class Decimal : Number
{
	// A decimal value is expressed as a unicode string of some arbitrary length.  
	private CString str_value = new CString();
	// double is our base type to support we convert to a double and do calculations in double and the convert the
	// the final answer to CString representation.  The localization of Decimal is the pushing on scale_ and
	// precision_.
	private		double		m_value;
	/// <summary>
	/// scale_ counts the digits after the point. precision_ counts all digits, leaving out the
	/// sign.
	/// </summary>
	private		uint		scale_;
	private		uint		precision_;
	// signum_ indicates the sign of the Decimal.  1 is OK, 0 means the Decimal is either zero or NAN, -1
	// indicates negative.
	private		int			signum_;

	/// <summary>
	/// Copies every field, including the sign and the string form, so the copy reads back the same
	/// value.
	/// </summary>
	public Decimal( Decimal src) : base((Number) src)
	{
		signum_ = src.signum_;
		m_value = src.m_value;
		scale_ = src.scale_;
		str_value = src.str_value;
		precision_ = src.precision_;
	}

/*	Constructor that takes a CString of the form:
@   [<sign>] <digits> [ . ]

    <sign>          [(+ | -)]
    <digits>        [<digit> ... ]
    <digit>         (1 | 2 # 9 | 0 )
*/	
	public Decimal(CString strVal = null)
	{
		// A null string is read as an empty one. That gives a zero value with signum 0, scale 0
		// and precision 0.
		if (strVal == null) strVal = new CString();
		// setSignum must run before constructDecimal. It sets signum_, and constructDecimal only
		// overrides it for some negative forms.
		setSignum(strVal);
		constructDecimal(strVal);
		str_value = strVal;
	}

/*	Constructor that takes an int	
	Decimal dObj = Decimal( int as400 -> value);
*/	
	public Decimal(int value)
	{
		// signum_ takes the sign of the int, and constructDecimal sets the magnitude and precision
		// from its digits, with scale 0.
		signum_ = System.Math.Sign(value);
		str_value = Integer.toString( value );
		constructDecimal(new CString(str_value));
	}

// constructor that takes a double and a scale
	public Decimal(double value, int scale)
	{
		if (value < 0)
			signum_ = -1;
		else if (value > 0)	
			signum_ = 1;
		else
			signum_ = 0;
		// Pads the fraction with zeros to the requested scale. With value 2 and scale 2, "2"
		// becomes "2.00", which gives scale 2 and precision 3.
		CString s = toString(value, scale);
		int pos = s.IndexOf('.', 0);
		if (pos == -1 && scale > 0)
		{
			s = s + ".";
			for (uint index=0; index < scale; ++index)
				s = s + "0";
		}
		else if (pos > 0)
		{
			int fractionalNumDigits = s.GetLength() - (pos + 1);
			if (fractionalNumDigits < scale)
			{
				for (uint index=0; index < (uint)(scale - fractionalNumDigits); ++index)
					s = s + "0";
			}
		}
		constructDecimal(new CString(s));
		str_value = s;
	}

	public Decimal(CString strVal, int scale)
	{
		// Puts the point in front of the last scale characters. With "12345" and scale 2 this
		// gives "123.45".
		if (scale > 0)
			strVal = strVal.Left( strVal.GetLength() - scale ) + "." + strVal.Right( scale );
		setSignum(new CString(strVal));
		// Parses str_value, which setSignum just set with leading zeros stripped, and not strVal.
		constructDecimal(new CString(str_value));
	}

	private Decimal CopyFrom(Decimal rValue)
	{
		signum_ = rValue.signum_;
		m_value = rValue.m_value;
		scale_ = rValue.scale_;
		str_value = rValue.str_value;
		precision_ = rValue.precision_;
		return this;
	}

	override public Object CopyFrom( Object src )
	{
		Decimal pDec = src as Decimal;
		if (pDec != null)
		{
			CopyFrom( pDec );
		}
		else
		{
			throw new System.ArgumentException( "src" );
		}

		return this;
	}
	
	override public CString toString()
	{
		return new CString( str_value );
	}
	
	override public int intValue()
	{
		return (int) m_value;
	}
	
	public double doubleValue()
	 { 
	  return m_value ; 
	}
	
	public double longDoubleValue()
	 { 
	  return m_value ; 
	}

	public static explicit operator decimal (Decimal value)
	{ 
	 // Divides the stored digits by 10 to the power of scale and reapplies the sign. For "-1.25",
	 // m_value is 125 and scale is 2, giving -1.25m.
	 return ( new decimal(( value.longDoubleValue() / System.Math.Pow(10, value.scale()))*(value.signum() < 0 ? -1 : 1))) ; 
	}

	public static CString toString(double value, int scale)
	{
	 CString strDouble = new CString();
	 // A whole value is written without a fraction. Any other value is formatted with scale
	 // decimals, with a '.' point and no group separators, as the host digits are read back from it.
	 if (value == (int) value)
	     strDouble = new CString((( int) value).ToString());
	 else
	   strDouble = new CString(value.ToString("F"+scale, CultureInfo.InvariantCulture));
	 return (new CString(strDouble));
	}

	public CString normalize()
	{
	 CString normalized = new CString(m_value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		if (normalized.GetLength() == 0)
			normalized = new CString("0");
		return new CString(normalized);
	}

	public int scale()
	{
	 return (int)scale_ ; 
	}

	public int precision()
	{
	 return (int)precision_ ; 
	}

	public int signum()
	{
		return signum_;
	}

    // constructDecimal sets the double, scale and precision of the decimal.  
    // It is important that we maintain a scale and precision for the decimal, but we use the double for calculations.
    // THis same method consolidates all of the constructor handling to do the give method int, string, or double implementation.  
	private void constructDecimal(CString strVal)
	{
		// An empty string leaves the value at zero with no digits.
		if (strVal.GetLength() == 0)
		{
		  scale_ = 0; 
		  m_value = 0;
		  precision_ = 0;
		}
		else
		{
			int iIndex = strVal.IndexOf('.', 0);
			if (iIndex == -1)
			{
				// A failed parse leaves m_value at 0 and throws nothing.
				double.TryParse(strVal.c_str(), out m_value);
				precision_ = (uint)strVal.GetLength();
				scale_ = 0;
				if (strVal.GetAt(0) == '-')
					precision_ -= 1;
			}
			else if (iIndex == strVal.GetLength() - 1)
			{
				// A trailing point such as "12." is parsed as a whole number, with scale 0.
				double.TryParse(strVal.Substring( 0, strVal.GetLength() - 1).c_str(),out m_value);
				precision_ = (uint)(strVal.GetLength() - 1);
				scale_ = 0;
			}
			else
			{
				// Turn the thing to the right of the decimal in to a Decimal
				CString fraction = new CString(strVal.Substring(iIndex + 1));
				// The fraction is kept as an integer count of digits. For "3.14", scale_ is 2 and
				// the fraction value is 14.
				scale_ = (uint)fraction.GetLength();
				Decimal fractionObj = new Decimal(fraction);
				// Check for negative, in which case the sign is affected by the presence of a decimal
				if (fractionObj.signum() < 0) {
					// A sign after the point, as in "1.-5", is refused.
					throw new IllegalArgumentException( "Fraction part of CString cannot be negative");
				}
				if (iIndex == 0)
				{
					m_value = fractionObj.m_value;
					precision_ = scale_;
				}
				else if (strVal.GetAt(0) == '-' && iIndex == 1)
				{
					m_value = fractionObj.m_value;
					signum_ = -1;
					precision_ = scale_;
				}
				else
				{	// Take the part to the left of the decimal, convert it to a decimal
					CString beforeFraction = new CString(strVal.Substring(0, iIndex));
					Decimal beforeFractionObj = new Decimal(beforeFraction);
					// Check to see if we're negative
					if (strVal.GetAt(0) == '-')
						signum_ = -1;
					// Take the before and after fraction, convert them to a double and return it.
					m_value = beforeFractionObj.m_value * System.Math.Pow(10, scale_) + fractionObj.m_value;
					precision_ = (uint)(beforeFractionObj.precision() + fractionObj.precision());
				}
			}
		}
		// m_value always holds the magnitude, and the sign is kept only in signum_.
		if (m_value < 0)
		  m_value *= -1 ;
	}

    private void setSignum(CString strVal)
    {
        int iIndex = 0;
        if (strVal.GetLength() == 0)
        {
            signum_ = 0;
            precision_ = 0;
            scale_ = 0;
            return;
        }
        // Leading zeros are skipped to work out the sign. A string made only of zeros, such as
        // "-000", gives signum 0.
        signum_ = 1;
        if (strVal.GetAt(0) == '-')
        {
            if (strVal.GetLength() == 1)
            {
                // A lone "-" has no digits, so it is refused.
                throw new IllegalArgumentException("Zero length CString passed to Decimal.setSignum()");
            }
            signum_ = -1;
            iIndex = 1;
        }
        while (iIndex < strVal.GetLength() && strVal.GetAt(iIndex) == '0')
            ++iIndex;
        if (iIndex == strVal.GetLength())
            signum_ = 0;
        str_value = strVal.Right(strVal.GetLength() - iIndex);
        if (signum_ == -1)
            str_value = (new CString("-")) + str_value;
    }
}
}
