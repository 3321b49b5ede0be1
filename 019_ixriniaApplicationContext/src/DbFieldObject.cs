/*
 * Presents a database field to the object model. Most properties read straight from the wrapped
 * field, while Value converts between plain objects and the library's Value type in both
 * directions. The original value is held separately until internal code sets it. The PropertyCode
 * attributes take their numbers from the private enum at the end of the class.
 */
using System;
using System.ComponentModel;
using ixrinia.Database;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.OC_DBFIELD)]
    [DisplayName("DB Field")]
    [DefaultProperty("Value")]
    public class DbFieldObject : IObjectMetaInfoAccessor
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance through
        /// ObjectMetaInfo.
        /// </summary>
        private static readonly ObjectMetaInfo s_ObjectMetaInfo;
        private readonly IDbField m_DbField;
        /// <summary>
        /// Null until SetOriginalValue is called; nothing in this class copies it from the field.
        /// </summary>
        private object m_OriginalValue;

        static DbFieldObject()
        {
            s_ObjectMetaInfo = new ObjectMetaInfo(typeof(DbFieldObject));
        }

        public virtual ObjectMetaInfo ObjectMetaInfo => s_ObjectMetaInfo;

        public virtual string ObjectName => Name;

        /// <summary>
        /// Gets the value of a specific field info property of this database field object.
        /// </summary>
        /// <param name="code">The property code.</param>
        /// <returns>The value of the property.</returns>
        public Value FieldInfo(DbFieldProperty code)
        {
            // Indexes the field's property table by the given code and returns that entry.
            return m_DbField.Properties[code];
        }

        public bool IsKey => m_DbField.IsKey;

        public bool HasCCSID => m_DbField.HasCCSID;

        public int CCSID => m_DbField.CCSID;

        public string ColumnHeading => m_DbField.ColumnHeading;

        [PropertyCode((int)PropertyCodes.RFP_ACTUALSIZE)]
        public int ActualSize => m_DbField.ActualSize;

        [PropertyCode((int)PropertyCodes.RFP_DEFINEDSIZE)]
        public int DefinedSize => m_DbField.DefinedSize;

        [PropertyCode((int)PropertyCodes.RFP_NAME)]
        public string Name => m_DbField.Name;

        public bool HasNumericScale => m_DbField.HasNumericScale;

        /// <summary>
        /// Reads -1 when the field has no scale; with HasNumericScale false, m_DbField.NumericScale
        /// is never read.
        /// </summary>
        [PropertyCode((int)PropertyCodes.RFP_SCALE)]
        public int NumericScale => HasNumericScale ? m_DbField.NumericScale : -1;

        [PropertyCode((int)PropertyCodes.RFP_OPTIMIZE)]
        public bool Optimize => m_DbField.Optimize;

        public bool HasPrecision => m_DbField.HasPrecision;

        /// <summary>
        /// The same -1 rule as NumericScale, applied when HasPrecision is false.
        /// </summary>
        [PropertyCode((int)PropertyCodes.RFP_PRECISION)]
        public int Precision => HasPrecision ? m_DbField.Precision : -1;

        [PropertyCode((int)PropertyCodes.RFP_TYPE)]
        public DBFieldTypes Type => m_DbField.Type;

        [PropertyCode((int)PropertyCodes.RFP_ORIGVALUE)]
        public object OriginalValue => m_OriginalValue;

        [PropertyCode((int)PropertyCodes.RFP_VALUE)]
        public object Value
        {
            // Reads convert the stored Value to a plain object, and writes convert the incoming
            // object back before assigning it.
            get => ixrinia.Objects.Value.Converter.ToObject(m_DbField.Value);
            set => m_DbField.Value = ixrinia.Objects.Value.Converter.ToValue(value);
        }

        public DbFieldObject(IDbField field)
        {
            m_DbField = field;
        }

        internal void SetOriginalValue(object value) => m_OriginalValue = value;

        /// <summary>
        /// These values feed the PropertyCode attributes on the members above.
        /// </summary>
        private enum PropertyCodes
        {
            RFP_ACTUALSIZE = 10,
            RFP_DEFINEDSIZE = 13,
            RFP_NAME = 14,
            RFP_OPTIMIZE = 15,
            RFP_ORIGVALUE = 16,
            RFP_PRECISION = 17,
            RFP_SCALE = 18,
            RFP_TYPE = 19,
            RFP_VALUE = 20,
        }
    }
}
