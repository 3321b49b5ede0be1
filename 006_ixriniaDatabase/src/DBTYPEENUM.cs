/*
 * Data type codes. A member without an explicit value is one more than the member before it, so
 * DBTYPE_EMPTY through DBTYPE_DECIMAL run 0 to 14, and DBTYPE_STR through DBTYPE_HCHAPTER run 129
 * to 136 after DBTYPE_BYTES at 128. MapDDMDataType returns these values and uses DBTYPE_UNKNOWN
 * (-1) for codes it does not map.
 */
namespace ixrinia.Database
{
    public enum DBTYPEENUM
    {
        DBTYPE_UNKNOWN = -1,
        DBTYPE_EMPTY,
        DBTYPE_NULL,
        DBTYPE_I2,
        DBTYPE_I4,
        DBTYPE_R4,
        DBTYPE_R8,
        DBTYPE_CY,
        DBTYPE_DATE,
        DBTYPE_BSTR,
        DBTYPE_IDISPATCH,
        DBTYPE_ERROR,
        DBTYPE_BOOL,
        DBTYPE_VARIANT,
        DBTYPE_IUNKNOWN,
        DBTYPE_DECIMAL,
        DBTYPE_UI1 = 17,
        /// <summary>
        /// ARRAY, VECTOR, BYREF and RESERVED are single bits from 4096 upward, above every other
        /// code in this enum.
        /// </summary>
        DBTYPE_ARRAY = 8192,
        DBTYPE_BYREF = 16384,
        DBTYPE_I1 = 16,
        DBTYPE_UI2 = 18,
        DBTYPE_UI4 = 19,
        DBTYPE_I8 = 20,
        DBTYPE_UI8 = 21,
        DBTYPE_GUID = 72,
        DBTYPE_VECTOR = 4096,
        DBTYPE_RESERVED = 32768,
        DBTYPE_BYTES = 128,
        DBTYPE_STR,
        DBTYPE_WSTR,
        DBTYPE_NUMERIC,
        DBTYPE_UDT,
        DBTYPE_DBDATE,
        DBTYPE_DBTIME,
        DBTYPE_DBTIMESTAMP,
        DBTYPE_HCHAPTER,
        DBTYPE_FILETIME = 64,
        DBTYPE_PROPVARIANT = 138,
        DBTYPE_VARNUMERIC = 139,
        DBTYPE_VARSTR = 200,
        DBTYPE_LONGVARSTR = 201,
        DBTYPE_VARWSTR = 202,
        DBTYPE_LONGVARWSTR = 203,
        DBTYPE_VARBYTES = 204,
        DBTYPE_LONGVARBYTES = 205
    }
}
