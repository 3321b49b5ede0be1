/*
 * Converts between a Float object and four bytes through BinaryConverter, reporting field type 'f'
 * and a byte length of 4.
 */
namespace as400recio;

using ixrinia.Utilities;

public class AS400Float4 : AS400DataType 
{
    /// <summary>
    /// getDefaultValue hands out this single shared instance, so changing it changes it for every
    /// caller; getNewDefaultValue builds a fresh zero on each call.
    /// </summary>
    private static Float defaultValue = new Float(0F); 
    
    private const int SIZE = 4;                            

    public AS400Float4 (){}
    
    public AS400Float4(AS400Float4 srcValue) : base(srcValue){}
    
    public override int getByteLength()
	{
		return SIZE;
	}

    public override char getFieldType()              
    {
        return 'f';
    }
    
    public override CObject getDefaultValue() 
    {
        return defaultValue;
    }

    public override CObject getNewDefaultValue() 
    {
        return new Float(0F);
    }
    
    public int toBytes(float floatValue, CByteArray as400Value, int offset = 0)
    {
		BinaryConverter.floatToByteArray(floatValue, as400Value, offset);
		return SIZE;
    }
	
    /// <summary>
    /// A null argument is rejected before any bytes are written, and on success the method reports
    /// 4 bytes.
    /// </summary>
    public override int toBytes(CObject cppValue, CByteArray as400Value, int offset = 0)
    {
		Float o = (Float)cppValue;
		if (o == null)
			throw new NullPointerException("Float object not received in toBytes");

		BinaryConverter.floatToByteArray(o.floatValue(), as400Value, offset);
		return SIZE;
    }
   
    public float toFloat(CByteArray as400Value, int offset = 0)
    {
        return BinaryConverter.byteArrayToFloat(as400Value, offset); 
    }

    public void toObject(CObject cppValue, CByteArray as400Value, int offset = 0)
    {
		Float o = (Float)cppValue;
		if (o == null)
			throw new NullPointerException("Float object not received in toObject");

		o.CopyFrom(BinaryConverter.byteArrayToFloat(as400Value, offset));
    }
    
    /// <summary>
    /// A non-null target keeps its identity and receives the decoded value through CopyFrom, while
    /// a null target is replaced by the new Float.
    /// </summary>
    public override void toObject(ref CObject cppValue, CByteArray as400Value, int offset = 0, bool bFlag = false)
    {
        Float t_Value = new Float(BinaryConverter.byteArrayToFloat(as400Value, offset));
        Float pt_Value = (Float)cppValue;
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
