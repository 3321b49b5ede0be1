namespace ixrinia.Objects
{
    /// <summary>
    /// Value type codes (Value.Type) as the inspection built-ins test them, and Any, the parameter
    /// type word that takes an argument unchanged. VChar is the wide string code, the other
    /// string type.
    /// </summary>
    public enum ObjectType
    {
        VNull = TypeCode.NLVT_NULL,
        VError = TypeCode.NLVT_ERROR,
        VString = TypeCode.NLVT_STRING,
        VArray = TypeCode.NLVT_ARRAY,
        VChar = TypeCode.NLVT_WSTRING,
        Any = TypeCode.NLVT_ANY
    }
}
