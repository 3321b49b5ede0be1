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
        // Older resource record types: the plain ones share the codes above, and the image,
        // resource, tag and exception buffers each have a code of their own.
        RT_SHORT       = PT_SHORT,
        RT_LONG        = PT_LONG,
        RT_COLOR       = PT_COLOR,
        RT_STRING      = PT_TEXT,
        RT_BOOL        = PT_BOOL,
        RT_FLOAT       = PT_DOUBLE,
        RT_IMAGEDATA   = PT_PTR,
        RT_RAWIMAGEDATA = 120,
        RT_3DRESOURCE  = 121,
        RT_CIMAGEDATA  = 122,
        RT_TAGS        = 123,
        RT_EXCEPTIONS  = 124,
    };
}
