namespace ixrinia.Objects
{
    /// <summary>
    /// Used to define the error information when incompatible type values are set for an input property.
    /// </summary>
    public enum PropertyTypeCode
    {
        /// <summary>
        /// -1 matches no PropertyType code, so it stands for no type.
        /// </summary>
        None = -1,
        CHAR = (int)PropertyType.PT_CHAR,
        SHORT = (int)PropertyType.PT_SHORT,
        LONG = (int)PropertyType.PT_LONG,
        COLOR = (int)PropertyType.PT_COLOR,
        TEXT = (int)PropertyType.PT_TEXT,
        BOOL = (int)PropertyType.PT_BOOL,
        PTR = (int)PropertyType.PT_PTR,
        /// <summary>
        /// These names repeat the values above. Enum.ToString may return either name of a pair, so
        /// compare by value.
        /// </summary>
        Char = (int)PropertyType.PT_CHAR,
        Short = (int)PropertyType.PT_SHORT,
        Long = (int)PropertyType.PT_LONG,
        Color = (int)PropertyType.PT_COLOR,
        Text = (int)PropertyType.PT_TEXT,
        Boolean = (int)PropertyType.PT_BOOL,
        Buffer = (int)PropertyType.PT_PTR,
        // Further names of the same codes, as fields and screens declare them.
        Unknown = None,
        Undefined = None,
        TYPE_NONE = None,
        TYPE_BOOLEAN = BOOL,
        Int16 = SHORT,
        Enumeration = SHORT,
        Int32 = LONG,
        Integer = LONG,
        Percentage = LONG,
        Bytes = PTR,
        Pointer = PTR,
        TYPE_BINARY = PTR,
        /// <summary>
        /// Object and picture properties have no stored property type of their own.
        /// </summary>
        Object = (int)PropertyType.PT_OBJECT,
        Picture = Object + 1,
    }
}
