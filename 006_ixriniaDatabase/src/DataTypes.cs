/*
 * Holds a static table that pairs full .NET type names with DBTYPEENUM codes.
 */
using System;

namespace ixrinia.Database
{
    internal static class DataTypes
    {
        /// <summary>
        /// Several names share one code: Byte, Char, SByte and Int16 all map to DBTYPE_I2. TimeSpan
        /// maps to DBTYPE_FILETIME. The final entry has a null name and DBTYPE_EMPTY.
        /// </summary>
        internal static DataTypeMapping[] DataTypeMappings = {
            new DataTypeMapping("System.Boolean",       DBTYPEENUM.DBTYPE_BOOL),
            new DataTypeMapping("System.Byte",          DBTYPEENUM.DBTYPE_I2),
            new DataTypeMapping("System.Char",          DBTYPEENUM.DBTYPE_I2),
            new DataTypeMapping("System.DateTime",      DBTYPEENUM.DBTYPE_DATE),
            new DataTypeMapping("System.Decimal",       DBTYPEENUM.DBTYPE_VARNUMERIC),
            new DataTypeMapping("System.Double",        DBTYPEENUM.DBTYPE_R8),
            new DataTypeMapping("System.Int16",         DBTYPEENUM.DBTYPE_I2),
            new DataTypeMapping("System.Int32",         DBTYPEENUM.DBTYPE_I4),
            new DataTypeMapping("System.Int64",         DBTYPEENUM.DBTYPE_I8),
            new DataTypeMapping("System.SByte",         DBTYPEENUM.DBTYPE_I2),
            new DataTypeMapping("System.Single",        DBTYPEENUM.DBTYPE_R4),
            new DataTypeMapping("System.String",        DBTYPEENUM.DBTYPE_VARWSTR),
            new DataTypeMapping("System.TimeSpan",      DBTYPEENUM.DBTYPE_FILETIME),
            new DataTypeMapping("System.UInt16",        DBTYPEENUM.DBTYPE_UI2),
            new DataTypeMapping("System.UInt32",        DBTYPEENUM.DBTYPE_UI4),
            new DataTypeMapping("System.UInt64",        DBTYPEENUM.DBTYPE_UI8),
            new DataTypeMapping(null,                   DBTYPEENUM.DBTYPE_EMPTY)
        };

        /// <summary>
        /// A single table row: the type name as written in the table and its DBTYPEENUM code. Both
        /// fields are public and writable.
        /// </summary>
        internal struct DataTypeMapping
        {
            public string strName;
            public DBTYPEENUM dataType;

            public DataTypeMapping(string name, DBTYPEENUM type)
            {
                strName = name;
                dataType = type;
            }
        }
    }
}
