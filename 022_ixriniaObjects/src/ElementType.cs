namespace ixrinia.Objects
{
    /// <summary>
    /// Element types of remote-call records, as the value type codes (VElementDefinition.TypeInt)
    /// of the matching C types: char is a byte, short Int16, int Int32, float Single, double
    /// Double, char* a string, wchar_t* a wide string and a struct a record.
    /// </summary>
    public static class ElementType
    {
        public const int VCHAR = TypeCode.NLVT_UINT8;
        public const int VSHORT = TypeCode.NLVT_INT16;
        public const int VINT = TypeCode.NLVT_INT32;
        public const int VFLOAT = TypeCode.NLVT_SINGLE;
        public const int VDOUBLE = TypeCode.NLVT_DOUBLE;
        public const int VCHAR_P = TypeCode.NLVT_STRING;
        public const int VWCHAR_P = TypeCode.NLVT_WSTRING;
        public const int VSTRUCT = TypeCode.NLVT_RECORD;
    }

    /// <summary>
    /// How a record element is passed in a remote call (VElementDefinition.Usage): Input = 1,
    /// Output = 2, InputOutput = 3.
    /// </summary>
    public enum VRecordUsage
    {
        In = 1,
        Out = 2,
        InOut = 3
    }

    /// <summary>
    /// Usage codes of record element definitions as constants.
    /// </summary>
    public static class VDefinition
    {
        /// <summary>
        /// Output only: the element is not sent, only received.
        /// </summary>
        public const int VUSAGE_OUT = (int)VRecordUsage.Out;
    }
}
