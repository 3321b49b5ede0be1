/*
 * Represents one column of an AdoDbRecordSet and reads or writes the cell at the record set's
 * current row in its DataTable. Column properties are fetched from the record set on first use and
 * then cached. GetValue hands the raw cell to the record set's TryConvertDbValue. SetValue
 * converts the incoming value according to the column's TYPE property before storing it.
 */
using ixrinia.Objects;
using System;
using System.Collections.Generic;
using System.Data;

namespace ixrinia.Database
{
    public class AdoDbField : DbField
    {
        /// <summary>
        /// Fetched once from the record set for this column index and reused afterwards, so later
        /// property changes in the record set are not seen.
        /// </summary>
        public override System.Collections.Generic.IReadOnlyDictionary<DbFieldProperty, Value> Properties => m_PropertiesDictionary ?? (m_PropertiesDictionary = m_RecordSet.GetColumnProperties(m_ColumnIndex));
        public override Value GetValue()
        {
            // A row outside the table gives an error value, not an exception. For example,
            // CurrentRow -1, or CurrentRow equal to Rows.Count, which is one past the last row.
            if (m_RecordSet.CurrentRow < 0 || m_RecordSet.CurrentRow >= m_RecordSet.DataTable.Rows.Count)
            {
                return Value.MakeError();
            }

            // A cell the record set cannot convert also yields an error value, and the second out
            // result is ignored.
            if (!m_RecordSet.TryConvertDbValue(this.GetDataItem(), Properties, out var value, out _))
            {
                return Value.MakeError();
            }

            return value;
        }
        /// <summary>
        /// Unlike GetValue, this does not check the current row first. A Convert failure, such as
        /// 40000 sent to a DBTYPE_I2 column, overflows Int16 and throws rather than returning an
        /// error.
        /// </summary>
        public override void SetValue(Value value)
        {
            // TYPE is held as a Value, so it is cast to int and then to the enum.
            switch ((DBTYPEENUM)(int)this.Properties[DbFieldProperty.TYPE])
            {
                case DBTYPEENUM.DBTYPE_BOOL:
                    this.SetDataItem(Convert.ToBoolean(value.ToObject()));
                    break;
                case DBTYPEENUM.DBTYPE_I2:
                    this.SetDataItem(Convert.ToInt16(value.ToObject()));
                    break;
                case DBTYPEENUM.DBTYPE_UI2:
                    this.SetDataItem(Convert.ToUInt16(value.ToObject()));
                    break;
                case DBTYPEENUM.DBTYPE_I4:
                    this.SetDataItem(Convert.ToInt32(value.ToObject()));
                    break;
                case DBTYPEENUM.DBTYPE_UI4:
                    this.SetDataItem(Convert.ToUInt32(value.ToObject()));
                    break;
                case DBTYPEENUM.DBTYPE_I8:
                    this.SetDataItem(Convert.ToInt64(value.ToObject()));
                    break;
                case DBTYPEENUM.DBTYPE_UI8:
                    this.SetDataItem(Convert.ToUInt64(value.ToObject()));
                    break;
                case DBTYPEENUM.DBTYPE_DECIMAL:
                // All three decimal-style codes are stored as System.Decimal.
                case DBTYPEENUM.DBTYPE_NUMERIC:
                case DBTYPEENUM.DBTYPE_VARNUMERIC:
                    this.SetDataItem(Convert.ToDecimal(value.ToObject()));
                    break;
                case DBTYPEENUM.DBTYPE_STR:
                case DBTYPEENUM.DBTYPE_WSTR:
                case DBTYPEENUM.DBTYPE_VARSTR:
                case DBTYPEENUM.DBTYPE_VARWSTR:
                    this.SetDataItem(Convert.ToString(value.ToObject()));
                    break;
                case DBTYPEENUM.DBTYPE_DATE:
                // Every date and time code, including DBTYPE_FILETIME, is stored as a DateTime.
                case DBTYPEENUM.DBTYPE_FILETIME:
                case DBTYPEENUM.DBTYPE_DBDATE:
                case DBTYPEENUM.DBTYPE_DBTIME:
                case DBTYPEENUM.DBTYPE_DBTIMESTAMP:
                    this.SetDataItem(Convert.ToDateTime(value.ToObject()));
                    break;
                // Any column type not listed above, floating-point codes among them, cannot be
                // written.
                default:
                    throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
            }
        }
        internal AdoDbField(AdoDbRecordSet pRecordSet, int iColumn) : base(pRecordSet)
        {
            m_RecordSet = pRecordSet;
            m_ColumnIndex = iColumn;
        }
        private object GetDataItem()
        {
            // Indexes the row by CurrentRow without a bounds check, so callers must validate the
            // row, as GetValue does.
            return this.m_RecordSet.DataTable.Rows[this.m_RecordSet.CurrentRow][this.m_ColumnIndex];
        }
        private void SetDataItem(object pValue)
        {
            this.m_RecordSet.DataTable.Rows[this.m_RecordSet.CurrentRow][this.m_ColumnIndex] = pValue;
        }
        /// <summary>
        /// Null until Properties is first read.
        /// </summary>
        private IReadOnlyDictionary<DbFieldProperty, Value> m_PropertiesDictionary;
        private readonly AdoDbRecordSet m_RecordSet;
        private readonly int m_ColumnIndex;
    }
}
