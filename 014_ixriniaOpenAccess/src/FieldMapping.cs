/*
 * Holds one field-to-target mapping tied to a record format: the field's data type, length and
 * decimals, the name it maps to, and value and default strings. The constructor fills everything
 * except Value and Decimals, which stay null and zero until set, and RecordFormatData can only be
 * assigned there.
 */
using System;
using System.Diagnostics;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
    [DebuggerDisplay("FieldMapping({FieldName} -> {MapTo})")]
    public class FieldMapping
    {
        #region Public
        #region Properties
        public RecordFormatData RecordFormatData { get; private set; }
        public FieldMappingType Type { get; set; }
        public string DataType { get; set; }
        public string FieldName { get; set; }
        public string MapTo { get; set; }
        public string Value { get; set; }
        public string DefaultValue { get; set; }
        public Int32 Length { get; set; }
        public Int32 Decimals { get; set; }
        #endregion
        #endregion
        #region Constructor
        public FieldMapping(RecordFormatData fmtData, FieldMappingType type, string dataType, int length, string fieldName, string mapTo, string defaultValue = "")
        {
            RecordFormatData = fmtData;
            Type = type;
            DataType = dataType;
            Length = length;
            FieldName = fieldName;
            MapTo = mapTo;
            DefaultValue = defaultValue;
        }
        #endregion
    }
}
