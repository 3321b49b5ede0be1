/*
 * Field data types by int code. Many codes equal those in DBTYPEENUM: DBTypeBigInt and DBTYPE_I8
 * are both 20, DBTypeChar and DBTYPE_STR are both 129, DBTypeVarChar and DBTYPE_VARSTR are both
 * 200, and DBTypeUnknown and DBTYPE_UNKNOWN are both -1. Casting an int between the two enums
 * therefore lands on the matching name for those types.
 */
namespace ixrinia.Database
{
    public enum DBFieldTypes
    {
        DBTypeBigInt = 20,
        DBTypeBinary = 128,
        DBTypeBoolean = 11,
        DBTypeChar = 129,
        DBTypeCurrency = 6,
        DBTypeDate = 7,
        DBTypeDBDate = 133,
        DBTypeDBTime = 134,
        DBTypeDBTimeStamp = 135,
        DBTypeDecimal = 14,
        DBTypeDouble = 5,
        DBTypeError = 10,
        DBTypeFileTime = 64,
        DBTypeGUID = 72,
        DBTypeHChapter = 136,
        DBTypeIDispatch = 9,
        DBTypeIUnknown = 13,
        DBTypeInteger = 3,
        DBTypeNumeric = 131,
        DBTypeSingle = 4,
        DBTypeSmallInt = 2,
        DBTypeTinyInt = 16,
        DBTypeUserDefined = 132,
        DBTypeUnknown = -1,
        DBTypeUnsignedBigInt = 21,
        DBTypeUnsignedInt = 19,
        DBTypeUnsignedSmallInt = 18,
        DBTypeUnsignedTinyInt = 17,
        DBTypeVarBinary = 204,
        DBTypeVarChar = 200,
        DBTypeVariant = 12,
        DBTypeVarNumeric = 139,
        DBTypeVarWChar = 202,
        DBTypeWChar = 130,
        DBTypeLongVarBinary = 205,

        // Short names 019 DataGridDatabase uses.
        BigInt = DBTypeBigInt, Currency = DBTypeCurrency, Decimal = DBTypeDecimal, Double = DBTypeDouble,
        /// <summary>
        /// Every short name reuses an existing value, so an enum holding 20 may print as either
        /// BigInt or DBTypeBigInt, because ToString picks one of the names that share a value.
        /// </summary>
        Integer = DBTypeInteger, Numeric = DBTypeNumeric, Single = DBTypeSingle, SmallInt = DBTypeSmallInt,
        TinyInt = DBTypeTinyInt, UnsignedBigInt = DBTypeUnsignedBigInt, UnsignedInt = DBTypeUnsignedInt,
        UnsignedSmallInt = DBTypeUnsignedSmallInt, UnsignedTinyInt = DBTypeUnsignedTinyInt, VarNumeric = DBTypeVarNumeric
    }
}
