/*
 * Reads and writes one column of a DDM record set, converting between the generic Value type and
 * the typed native field calls chosen by the column's declared DBTYPEENUM type. GetValue and
 * TryGetFieldValue dispatch to the private GetField helpers, and SetValue dispatches to the
 * SetField helpers. Each helper passes the record set's handle and the stored column index to
 * Ddm.Database and, on a non-success return code, calls
 * DdmDatabaseConnection.ThrowIfLastDDMCallInError. Date, time and timestamp columns travel as text
 * that is parsed or formatted with the column's FORMAT property. Disconnect removes the link to
 * the record set, after which every helper throws a DatabaseException.
 */
using System;
using System.Collections.Generic;
using ixrinia.Ddm;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Database;

public class DdmDatabaseField : DbField
{
    public override IReadOnlyDictionary<DbFieldProperty, Value> Properties
    {
        // Fetched from the record set by column index on first access and cached. Later reads
        // return the same dictionary without asking the record set again.
        get { return m_PropertiesDictionary ??= m_RecordSet.GetColumnProperties(m_ColumnIndex); }
    }
    private IReadOnlyDictionary<DbFieldProperty, Value>? m_PropertiesDictionary;
    private DdmDatabaseRecordSet? m_RecordSet;
    private int m_ColumnIndex;

    public override Value GetValue()
    {
        // Unsupported column types and read failures that were logged both surface here as an
        // error Value rather than as an exception.
        return TryGetFieldValue(out Value result) ? result : Value.MakeError();
    }

    public override void SetValue(Value value)
    {
        // Dispatches on the column's declared type and casts the incoming Value to the matching
        // CLR type. Unlike reads, writes report an unsupported type by throwing NOTSUPPORTED
        // instead of returning false.
        switch((DBTYPEENUM) Type)
        {
            case DBTYPEENUM.DBTYPE_I2:
                SetFieldShort((short) value);
                break;
            case DBTYPEENUM.DBTYPE_I4:
                SetFieldInt((int) value);
                break;
            case DBTYPEENUM.DBTYPE_R4:
                SetFieldFloat((float) value);
                break;
            case DBTYPEENUM.DBTYPE_R8:
                SetFieldDouble((double) value);
                break;
            case DBTYPEENUM.DBTYPE_DECIMAL:
            case DBTYPEENUM.DBTYPE_NUMERIC:
                decimal dec = (decimal) value;
                SetFieldDecimal(dec);
                break;
            case DBTYPEENUM.DBTYPE_STR:
            case DBTYPEENUM.DBTYPE_WSTR:
            case DBTYPEENUM.DBTYPE_VARSTR:
            case DBTYPEENUM.DBTYPE_VARWSTR:
                SetFieldString((string) value);
                break;
            case DBTYPEENUM.DBTYPE_DBDATE:
            case DBTYPEENUM.DBTYPE_DBTIME:
            case DBTYPEENUM.DBTYPE_DBTIMESTAMP:
                // The System.DateTime is wrapped in the library's DateTime because SetFieldDate
                // formats from its Year, Month, Day, Hour, Minute and Second parts.
                var dt = new ixrinia.Utilities.DateTime((System.DateTime) value);
                SetFieldDate(dt);
                break;
            default:
                throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
        }
    }

    /// <summary>
    /// On success, value holds the field converted to a Value. It returns false with value left at
    /// default in two cases: for types outside the listed cases (without logging), and when a
    /// helper throws (after logging the exception with the column heading and type).
    /// </summary>
    public bool TryGetFieldValue(out Value value)
    {
        value = default;
        
        try
        {
            switch((DBTYPEENUM)Type)
            {
                case DBTYPEENUM.DBTYPE_I2:
                    short s = 0;
                    GetFieldShort(ref s);
                    value = new Value(s);
                    return true;
                
                case DBTYPEENUM.DBTYPE_I4:
                    int i = 0;
                    GetFieldInt(ref i);
                    value = new Value(i);
                    return true;
                
                case DBTYPEENUM.DBTYPE_R4:
                    float f = 0f;
                    GetFieldFloat(ref f);
                    value = new Value(f);
                    return true;
                
                case DBTYPEENUM.DBTYPE_R8:
                    double d = 0.0;
                    GetFieldDouble(ref d);
                    value = new Value(d);
                    return true;
                
                case DBTYPEENUM.DBTYPE_DECIMAL:
                case DBTYPEENUM.DBTYPE_NUMERIC:
                    decimal dec = 0.0m;
                    GetFieldDecimal(ref dec);
                    value = new Value(dec);
                    return true;
                
                case DBTYPEENUM.DBTYPE_STR:
                case DBTYPEENUM.DBTYPE_WSTR:
                case DBTYPEENUM.DBTYPE_VARSTR:
                case DBTYPEENUM.DBTYPE_VARWSTR:
                    string str = string.Empty;
                    // The length limit passed to the native call is one more than the field's
                    // ActualSize; for example, an ActualSize of 10 gives a limit of 11.
                    GetFieldString(ActualSize + 1, ref str);
                    value = new Value(str);
                    return true;
                
                case DBTYPEENUM.DBTYPE_DBDATE:
                case DBTYPEENUM.DBTYPE_DBTIME:
                case DBTYPEENUM.DBTYPE_DBTIMESTAMP:
                    GetFieldDate(out ixrinia.Utilities.DateTime dt);
                    // Date, time and timestamp columns all come back as a System.DateTime, tagged
                    // with DateTimeResult.Ok.
                    value = new Value(dt.ToSystemDateTime(), DateTimeResult.Ok);
                    return true;
                
                default:
                    return false;
            }
        }
        catch (Exception ex)
        {
            m_RecordSet.m_Connection.Logger.Error(ex, $"'{nameof(TryGetFieldValue)}' failed for column '{this.ColumnHeading}' of type '{this.Type}'.");
            return false;
        }
    }

    #region Construction/destruction

    /// <summary>
    /// Binds the field to its record set and column index. Both values are passed to every native
    /// get and set call.
    /// </summary>
    protected internal DdmDatabaseField(DdmDatabaseRecordSet recordSet, int columnIndex)
        : base(recordSet)
    {
        this.m_RecordSet   = recordSet;
        this.m_ColumnIndex = columnIndex;
    }

    /// <summary>
    /// After this call, each GetField and SetField helper fails its null check and throws
    /// DatabaseException with _ERROR. The column index is set to -1.
    /// </summary>
    protected internal void Disconnect()
    {
        this.m_RecordSet   = null;
        this.m_ColumnIndex = -1;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Every typed helper follows the same pattern: check the record set link, call the native
    /// function with the handle and column index, and leave error reporting to
    /// ThrowIfLastDDMCallInError when the return code is not Success.
    /// </summary>
    void GetFieldShort(ref short ps)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        if(Ddm.Database.GetFieldShort(m_RecordSet.m_Handle, m_ColumnIndex, ref ps) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    void GetFieldInt(ref int pi)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        if(Ddm.Database.GetFieldInt(m_RecordSet.m_Handle, m_ColumnIndex, ref pi) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    void GetFieldFloat(ref float pf)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        if(Ddm.Database.GetFieldFloat(m_RecordSet.m_Handle, m_ColumnIndex, ref pf) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    void GetFieldDouble(ref double pd)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        if(Ddm.Database.GetFieldDouble(m_RecordSet.m_Handle, m_ColumnIndex, ref pd) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    void GetFieldDecimal(ref decimal pdec)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        // The native call delivers decimals as a double, so the result has at most double
        // precision; the decimal(double) constructor keeps no more than 15 significant digits.
        double pd = 0.0;
        if(Ddm.Database.GetFieldDecimal(m_RecordSet.m_Handle, m_ColumnIndex, ref pd) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }

        pdec = new decimal(pd);
    }

    void GetFieldString(int maxlen, ref string value)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        if(Ddm.Database.GetFieldString(m_RecordSet.m_Handle, m_ColumnIndex, maxlen, ref value) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    /// <summary>
    /// Reads the column as text of up to 81 characters and parses it using the column's FORMAT
    /// property. A date becomes midnight of that day, a time is placed on 0001-01-01, and a
    /// timestamp goes through DateTime.TryParse. Any parse failure throws _ERROR. For other column
    /// types, pdt receives a freshly constructed DateTime.
    /// </summary>
    void GetFieldDate(out ixrinia.Utilities.DateTime pdt)
    {
        pdt = null;
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        const int maxlen = 81;
        string value = string.Empty;
        string separator = string.Empty;
        // The format string comes from the cached Properties dictionary, so only the first date
        // read or write fetches it from the record set.
        string format = (string) Properties[DbFieldProperty.FORMAT];
        var dt = new ixrinia.Utilities.DateTime();
        switch((DBTYPEENUM) this.Type)
        {
            case DBTYPEENUM.DBTYPE_DBDATE:
                ReturnCode result = Ddm.Database.GetFieldString(m_RecordSet.m_Handle, m_ColumnIndex, maxlen, ref value);
                if(result != ReturnCode.Success)
                {
                    DdmDatabaseConnection.ThrowIfLastDDMCallInError();
                    // If ThrowIfLastDDMCallInError returns without throwing, the switch ends and
                    // the caller receives the default-constructed DateTime, not the field's value.
                    break;
                }

                LDate ld = new LDate();
                if(ld.StringToDate(value, format, out int year, out int month, out int day, out separator) != DateResult.Ok)
                {
                    throw new DatabaseException(DbErrorCode._ERROR);
                }
                
                dt = new ixrinia.Utilities.DateTime(new System.DateTime(year, month, day, 0, 0, 0));
                break;
            
            case DBTYPEENUM.DBTYPE_DBTIME:
                result = Ddm.Database.GetFieldString(m_RecordSet.m_Handle, m_ColumnIndex, maxlen, ref value);
                if(result != ReturnCode.Success)
                {
                    DdmDatabaseConnection.ThrowIfLastDDMCallInError();
                    break;
                }

                LTime lt = new LTime();
                // The parsed separator is discarded. In the next step, for example, 123456
                // microseconds become 123 milliseconds, and the remaining 456 are truncated.
                if(lt.StringToTime(value, format, out int hour, out int minute, out int second, out int microsecond, out separator) != TimeResult.Ok)
                {
                    throw new DatabaseException(DbErrorCode._ERROR);
                }

                // Time values are given the date 0001-01-01. Microseconds are turned into
                // milliseconds by dividing by 1000.
                dt = new ixrinia.Utilities.DateTime(new System.DateTime(1, 1, 1, hour, minute, second, microsecond / 1000));
                break;
            
            case DBTYPEENUM.DBTYPE_DBTIMESTAMP:
                // Timestamps are parsed as a whole by DateTime.TryParse with the column format,
                // rather than split into parts as dates and times are.
                string timestampValue = string.Empty;
                result = Ddm.Database.GetFieldString(m_RecordSet.m_Handle, m_ColumnIndex, maxlen, ref timestampValue);
                if(result != ReturnCode.Success)
                {
                    DdmDatabaseConnection.ThrowIfLastDDMCallInError();
                    break;
                }

                if(!ixrinia.Utilities.DateTime.TryParse(timestampValue, format, ref dt))
                {
                    throw new DatabaseException(DbErrorCode._ERROR);
                }

                break;
        }

        // pdt is assigned only when no exception was thrown; on every throw path it stays null.
        pdt = dt;
    }

    void SetFieldShort(short s)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        if(Ddm.Database.SetFieldShort(m_RecordSet.m_Handle, m_ColumnIndex, s) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    void SetFieldInt(int i)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        if(Ddm.Database.SetFieldInt(m_RecordSet.m_Handle, m_ColumnIndex, i) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    void SetFieldFloat(float f)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        if(Ddm.Database.SetFieldFloat(m_RecordSet.m_Handle, m_ColumnIndex, f) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    void SetFieldDouble(double d)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        if(Ddm.Database.SetFieldDouble(m_RecordSet.m_Handle, m_ColumnIndex, d) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    void SetFieldDecimal(decimal dec)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        // The column's NumericScale is passed as the native call's last argument. The decimal is
        // converted to double first, so digits beyond double precision are lost.
        int precision = this.NumericScale;
        if(Ddm.Database.SetFieldDecimal(m_RecordSet.m_Handle, m_ColumnIndex, Convert.ToDouble(dec), precision) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    void SetFieldString(string value)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        if(Ddm.Database.SetFieldString(m_RecordSet.m_Handle, m_ColumnIndex, value) != ReturnCode.Success)
        {
            DdmDatabaseConnection.ThrowIfLastDDMCallInError();
        }
    }

    void SetFieldDate(ixrinia.Utilities.DateTime date)
    {
        if(m_RecordSet is null)
        {
            throw new DatabaseException(DbErrorCode._ERROR);
        }

        // Dates and times are formatted into text with the column's FORMAT property and written
        // with SetFieldString. For any column type outside the three cases, nothing is written and
        // no error is raised.
        string format = (string) Properties[DbFieldProperty.FORMAT];
        string value = string.Empty;
        switch((DBTYPEENUM) Type)
        {
            case DBTYPEENUM.DBTYPE_DBDATE:
                LDate ld = new LDate();
                ld.DateToString(date.Year, date.Month, date.Day, format, out value, 81);
                if(Ddm.Database.SetFieldString(m_RecordSet.m_Handle, m_ColumnIndex, value) != ReturnCode.Success)
                {
                    DdmDatabaseConnection.ThrowIfLastDDMCallInError();
                }
                break;

            case DBTYPEENUM.DBTYPE_DBTIME:
                LTime lt = new LTime();
                // Zero is passed for the fractional part, so milliseconds in the source value are
                // never written to a time column.
                lt.TimeToString(date.Hour, date.Minute, date.Second, 0, format, out value, 81);
                if(Ddm.Database.SetFieldString(m_RecordSet.m_Handle, m_ColumnIndex, value) != ReturnCode.Success)
                {
                    DdmDatabaseConnection.ThrowIfLastDDMCallInError();
                }
                break;

            case DBTYPEENUM.DBTYPE_DBTIMESTAMP:
                // Timestamps are formatted by the DateTime's own ToString with the column format,
                // not by LDate or LTime.
                value = date.ToString(format);
                if(Ddm.Database.SetFieldString(m_RecordSet.m_Handle, m_ColumnIndex, value) != ReturnCode.Success)
                {
                    DdmDatabaseConnection.ThrowIfLastDDMCallInError();
                }
                break;
        }
    }

    #endregion
}
