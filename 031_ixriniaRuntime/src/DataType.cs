/*
 * Maps value-type codes to readable type names through three fixed tables (general, RPC and web)
 * and finds a code by its name. Each table is a static array built once, and each entry is a plain
 * struct pairing one code with one name. The one-argument lookup searches only the general table.
 * Callers that need the RPC or web names pass those tables to the two-argument overload.
 */
using ixrinia.Objects;
using System;
using ValueType = ixrinia.Objects.ValueType;

namespace ixrinia.Runtime
{

    public struct DataType
    {
        #region Static methods

        /// <summary>
        /// General table. It is the only table that has Currency, and it names the DATE code
        /// "Date".
        /// </summary>
        public static DataType[] DataTypes { get; } = new DataType[]
        {
            new DataType { Code = ValueType.UBYTE, Description = "Byte" },
            new DataType { Code = ValueType.BOOL, Description = "Boolean" },
            new DataType { Code = ValueType.SWORD, Description = "Integer" },
            new DataType { Code = ValueType.SDWORD, Description = "Long" },
            new DataType { Code = ValueType.CURRENCY, Description = "Currency" },
            new DataType { Code = ValueType.FLOAT, Description = "Single" },
            new DataType { Code = ValueType.DOUBLE, Description = "Double" },
            new DataType { Code = ValueType.DECIMAL, Description = "Decimal" },
            new DataType { Code = ValueType.DATE, Description = "Date" },
            new DataType { Code = ValueType.STRING, Description = "String" },
            new DataType { Code = ValueType.WSTRING, Description = "WString" }
        };

        /// <summary>
        /// RPC subset of the general table. It leaves out Currency, Decimal and Date, so lookups of
        /// those names in this table return false.
        /// </summary>
        public static DataType[] RPCDataTypes { get; } = new DataType[]
        {
            new DataType { Code = ValueType.UBYTE, Description = "Byte" },
            new DataType { Code = ValueType.BOOL, Description = "Boolean" },
            new DataType { Code = ValueType.SWORD, Description = "Integer" },
            new DataType { Code = ValueType.SDWORD, Description = "Long" },
            new DataType { Code = ValueType.FLOAT, Description = "Single" },
            new DataType { Code = ValueType.DOUBLE, Description = "Double" },
            new DataType { Code = ValueType.STRING, Description = "String" },
            new DataType { Code = ValueType.WSTRING, Description = "WString" }
        };

        /// <summary>
        /// Web table. It adds signed and unsigned widths from SignedByte to UnsignedHuge and names
        /// the DATE code "DateTime", so a lookup of "Date" in this table fails.
        /// </summary>
        public static DataType[] WebDataTypes
        {
            get;
        } = new DataType[]
        {
            new DataType { Code = ValueType.BOOL, Description = "Boolean" },
            new DataType { Code = ValueType.SBYTE, Description = "SignedByte" },
            new DataType { Code = ValueType.UBYTE, Description = "Byte" },
            new DataType { Code = ValueType.SWORD, Description = "Integer" },
            new DataType { Code = ValueType.UWORD, Description = "UnsignedInteger" },
            new DataType { Code = ValueType.SDWORD, Description = "Long" },
            new DataType { Code = ValueType.UDWORD, Description = "UnsignedLong" },
            new DataType { Code = ValueType.SQWORD, Description = "Huge" },
            new DataType { Code = ValueType.UQWORD, Description = "UnsignedHuge" },
            new DataType { Code = ValueType.DECIMAL, Description = "Decimal" },
            new DataType { Code = ValueType.FLOAT, Description = "Single" },
            new DataType { Code = ValueType.DOUBLE, Description = "Double" },
            new DataType { Code = ValueType.STRING, Description = "String" },
            new DataType { Code = ValueType.DATE, Description = "DateTime" }
        };

        /// <summary>
        /// Searches only the general table. For example, "long" gives SDWORD, while "Huge" gives
        /// false because that name exists only in the web table.
        /// </summary>
        public static bool TryConvertFromDescription(string description, out ValueType valueType)
        {
            return TryConvertFromDescription(DataTypes, description, out valueType);
        }

        /// <summary>
        /// Linear scan in array order that stops at the first matching name. Against the shown
        /// tables, whose names are all non-null, a null description matches nothing and the method
        /// returns false.
        /// </summary>
        public static bool TryConvertFromDescription(DataType[] dataTypes, string description, out ValueType valueType)
        {
            // Set before the loop so that every false result leaves valueType as INVALID.
            valueType = ValueType.INVALID;
            foreach (var dataType in dataTypes)
            {
                // Ordinal and case-insensitive, with no trimming. "BOOLEAN" matches "Boolean", but
                // " Boolean" with a leading space does not.
                if (string.Compare(dataType.Description, description, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    valueType = dataType.Code;
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Data type
        /// </summary>
        public ValueType Code;

        /// <summary>
        /// Description of the data type
        /// </summary>
        public string Description;
    }
}
