/*
 * Converts between a Double object and eight bytes through BinaryConverter, reporting field type
 * 'F' and a byte length of 8. AS400FileRecordDescription picks it for float columns of 8 or more
 * bytes.
 */
namespace as400recio;

using ixrinia.Utilities;

public class AS400Float8 : AS400DataType 
{
    /// <summary>
    /// getDefaultValue returns this one shared zero, while getNewDefaultValue creates a new one on
    /// each call, so only the latter can be changed without affecting other callers.
    /// </summary>
    private static readonly Double defaultValue = new Double(0.0);  
    
    private const int SIZE = 8;                            

    public AS400Float8 (){}
    
    public AS400Float8(AS400Float8 srcValue) : base(srcValue){}
    
    public override int getByteLength()
	{
		return SIZE;
	}

    public override char getFieldType()            
    {
        return 'F';
    }
    
    public override CObject getDefaultValue() 
    {
        return defaultValue;
    }
    
    public override CObject getNewDefaultValue() 
    {
        return new Double(0.0);
    }
    
    public int toBytes(double doubleValue, CByteArray as400Value, int offset = 0)
    {
		BinaryConverter.doubleToByteArray(doubleValue, as400Value, offset);
		return SIZE;
    }

    /// <summary>
    /// A null argument is rejected, and on success the method reports 8 bytes written.
    /// </summary>
    public override int toBytes(CObject cppValue, CByteArray as400Value, int offset = 0)
    {
		Double o = (Double)cppValue;
		if (o == null)
			throw new NullPointerException("Double object not received in toBytes");

		BinaryConverter.doubleToByteArray(o.doubleValue(), as400Value, offset);
		return SIZE;
    }
   
    public double toDouble(CByteArray as400Value, int offset = 0)
    {
        return BinaryConverter.byteArrayToDouble(as400Value, offset); 
    }
    
    public void toObject(CObject cppValue, CByteArray as400Value, int offset = 0)
    {
		Double o = (Double)cppValue;
		if (o == null)
			throw new NullPointerException("Double object not received in toObject");

		o.CopyFrom(BinaryConverter.byteArrayToDouble(as400Value, offset));
    }
    
    /// <summary>
    /// Decodes eight bytes at the offset, then either copies the result into the existing Double
    /// or, when the reference is null, stores the new object in it.
    /// </summary>
    public override void toObject(ref CObject cppValue, CByteArray as400Value, int offset = 0, bool bFlag = false)
    {
        Double t_Value = new Double(BinaryConverter.byteArrayToDouble(as400Value, offset));
        Double pt_Value = (Double)cppValue;
        if(pt_Value != null)
        {
            pt_Value.CopyFrom(t_Value);
        }
        else
        {
            cppValue = t_Value;
        }
    }
}
