namespace ixrinia.Objects
{

    /// <summary>
    /// Byte-backed, so a value fits a byte field such as PRPREC.ucType. The codes are sparse: 6–8
    /// and 12–99 are unused.
    /// </summary>
    public enum PropertyType : byte
    {
        PT_CHAR		   = 0,
        PT_SHORT	   = 1,
        PT_LONG		   = 2,
        PT_COLOR	   = 3,
        PT_TEXT		   = 4,
        PT_BOOL		   = 5,
        PT_PTR		   = 9,
        PT_ATEXT       = 10,
        PT_ALONG       = 11,
        PT_NULL        = 100,
        PT_INT64       = 101,
        PT_UINT64      = 102,
        PT_CURRENCY    = 103,
        PT_DOUBLE      = 104,
        PT_DECIMAL     = 105,
        PT_DATETIME    = 106,
        PT_HEX         = 107,
        PT_COLLECTION  = 108,
        PT_OBJECT      = 109,
    };
}
