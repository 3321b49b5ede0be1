/*
 * Converts Decimal values to and from packed decimal bytes with a fixed digit count and scale,
 * delegating the byte work to BinaryConverter. The digit count fixes the byte length. The scale
 * both limits the values toBytes accepts and places the decimal point when decoding.
 */
namespace as400recio;

using  ixrinia.Communications;
using ixrinia.Utilities;

public class AS400PackedDecimal : AS400DataType 
{
    private static readonly Decimal defaultValue = new Decimal(0);                             

    private readonly int digits_;      
    private readonly int scale_;       
    
    /// <summary>
    /// Leaves digits and scale at zero, a state the public constructor cannot produce because it
    /// requires at least one digit.
    /// </summary>
    protected AS400PackedDecimal()  
    {
        digits_ = 0;
        scale_ = 0;
    }
    
    public AS400PackedDecimal(int numDigits, int numDecimalPositions) 
    {
        // Digits must be 1 to 31 and decimal positions 0 up to the digit count, so 5 digits with
        // scale 2 is accepted and 5 digits with scale 6 is rejected.
        if (numDigits < 1 || numDigits > 31) 
        {   
            throw new ExtendedIllegalArgumentException(new CString("numDigits (") + numDigits.ToString() + ")", 4);
        }

        if(numDecimalPositions < 0 || numDecimalPositions > numDigits) 
        {   
            throw new ExtendedIllegalArgumentException(new CString("numDecimalPositions (") + numDecimalPositions.ToString() + ")", 4); 
        }
        digits_ = numDigits;        
        scale_ = numDecimalPositions;
    }
    
    public override int getByteLength() 
    {
        // Two digits share each byte and the sign takes a half byte, so 7 digits give 7/2+1 = 4
        // bytes and 8 digits give 5.
        return (digits_ / 2) + 1;  
    }
    
    public override char getFieldType()                 
    {
        return 'P';    
    }
    
    public int getNumberOfDigits()          
    {
        return digits_;
    }
    
    public override CObject getDefaultValue() 
    {
        return defaultValue;
    }

    public override CObject getNewDefaultValue() 
    {
        return new Decimal(0);
    }

    public override int toBytes(CObject cppValue, CByteArray as400Value, int offset = 0) 
    {
        Decimal cppValueIn = (Decimal)cppValue;
        if(cppValueIn == null)
        {
            throw new NullPointerException("Decimal object not received in toBytes");
        }

        // A value with more fraction digits than the scale is rejected rather than rounded: with
        // scale 2, 1.2 passes and 1.234 throws.
        if(cppValueIn.scale() > scale_)  
        {    
            throw new ExtendedIllegalArgumentException(new CString("decimalValue (") + cppValueIn.toString() + ")", 1);  
        }
        return BinaryConverter.decimalToPackedByteArray(cppValueIn, as400Value, offset, digits_); 

    }
    
    public void toObject(CObject cppValue, CByteArray as400Value, int offset = 0)
    {
	    if (offset < 0)
            throw new IllegalArgumentException(new CString("Array index out of bounds: offset") + Integer.toString(offset));

        Decimal cppValueIn = (Decimal)cppValue;
        if(cppValueIn == null)
        {
            throw new NullPointerException("Decimal object not received in toObject");
        }
        cppValueIn.CopyFrom(BinaryConverter.packedByteArrayToDecimal(as400Value, offset, digits_, scale_));  
    }
    
    /// <summary>
    /// Negative offsets are refused before decoding. The decoded value is copied into an existing
    /// Decimal, or it replaces a null reference.
    /// </summary>
    public override void toObject(ref CObject cppValue, CByteArray as400Value, int offset = 0, bool bFlag = false)
    {
        
	    if (offset < 0)
            throw new IllegalArgumentException(new CString("Array index out of bounds: offset") + Integer.toString(offset));

        Decimal t_Value = new Decimal(BinaryConverter.packedByteArrayToDecimal(as400Value, offset, digits_, scale_));  
        Decimal pt_Value = (Decimal)cppValue;
        if(pt_Value != null)
        {
            pt_Value.CopyFrom(t_Value);
        }
        else
        {
            cppValue = t_Value;
        }
    }
    
    public int getNumberOfDecimalPositions()  
    {   
        return scale_;
    }
}
