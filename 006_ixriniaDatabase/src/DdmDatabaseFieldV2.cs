/*
 * Presents one column of a DdmDatabaseRecordSetV2 as a DbField and converts between Value and the
 * record set's typed column accessors, choosing the accessor by the column's DBTYPEENUM type.
 * Reads go through the record set's TryGetField* calls; a failed read is logged and becomes a null
 * Value (an empty string for text columns) instead of an exception. Writes cast the Value to the
 * column's CLR type and pass it to the matching SetField* call. Date, time and timestamp columns
 * travel as strings in both directions, converted with the column's FORMAT property, which is
 * fetched once and cached.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using DateTime = ixrinia.Utilities.DateTime;


namespace ixrinia.Database;

public class DdmDatabaseFieldV2 : DbField
{
  //-----------------------------------
  // constructor
  //-----------------------------------
  #region Constructor

  
  protected internal DdmDatabaseFieldV2(DdmDatabaseRecordSetV2 recordSet, int columnIndex) : base(recordSet)
  {
    // Every accessor below goes through RecordSet, so a null record set is rejected here rather
    // than on first use.
    RecordSet = recordSet ?? throw new ArgumentNullException(nameof(recordSet));
    // Not range-checked here; the index is passed unchanged to every record-set call.
    ColumnIndex = columnIndex;
  }

  #endregion Constructor

  //-----------------------------------
  // public methods
  //-----------------------------------
  #region Public Methods
  
  public override IReadOnlyDictionary<DbFieldProperty, Value> Properties => m_PropertiesDictionary ??= RecordSet.GetColumnProperties(ColumnIndex);
  /// <summary>
  /// A failed numeric read yields a null Value, but a failed text read yields an empty-string
  /// Value, so an empty text column and a read error look the same to the caller. Types outside the
  /// listed cases throw NOTSUPPORTED.
  /// </summary>
  public override Value GetValue() => (DBTYPEENUM)Type switch
  {
    DBTYPEENUM.DBTYPE_I2 => GetFieldShort() is { } valueShort ? new Value(valueShort) : Value.MakeNull(),
    DBTYPEENUM.DBTYPE_I4 => GetFieldInt() is { } valueInt ? new Value(valueInt) : Value.MakeNull(),
    DBTYPEENUM.DBTYPE_R4 => GetFieldFloat() is { } valueFloat ? new Value(valueFloat) : Value.MakeNull(),
    DBTYPEENUM.DBTYPE_R8 => GetFieldDouble() is { } valueDouble ? new Value(valueDouble) : Value.MakeNull(),
    DBTYPEENUM.DBTYPE_NUMERIC or DBTYPEENUM.DBTYPE_DECIMAL => GetFieldDecimal() is { } valueDecimal ? new Value(valueDecimal, false) : Value.MakeNull(),
    DBTYPEENUM.DBTYPE_STR or DBTYPEENUM.DBTYPE_WSTR or DBTYPEENUM.DBTYPE_VARSTR or DBTYPEENUM.DBTYPE_VARWSTR => new Value(GetFieldString()),
    DBTYPEENUM.DBTYPE_DBDATE or DBTYPEENUM.DBTYPE_DBTIME or DBTYPEENUM.DBTYPE_DBTIMESTAMP => new Value(GetFieldDate().ToSystemDateTime(), DateTimeResult.TYPE24),
    _ => throw new DatabaseException(DbErrorCode.NOTSUPPORTED)
  };

  public override void SetValue( Value value )
  {
    // Each branch converts the incoming Value to the column's CLR type with an explicit cast, then
    // writes through a private setter that forwards to the record set.
    switch ( (DBTYPEENUM)Type )
    {
      case DBTYPEENUM.DBTYPE_I2:
        SetFieldShort((Int16)value);
        break;

      case DBTYPEENUM.DBTYPE_I4:
        SetFieldInt((Int32)value);
        break;

      case DBTYPEENUM.DBTYPE_R4:
        SetFieldFloat((Single)value);
        break;

      case DBTYPEENUM.DBTYPE_R8:
        SetFieldDouble((Double)value);
        break;

      case DBTYPEENUM.DBTYPE_NUMERIC:
      case DBTYPEENUM.DBTYPE_DECIMAL:
        var decimalValue = (Decimal)value;
        SetFieldDecimal(decimalValue);
        break;

      case DBTYPEENUM.DBTYPE_STR:
      case DBTYPEENUM.DBTYPE_WSTR:
      case DBTYPEENUM.DBTYPE_VARSTR:
      case DBTYPEENUM.DBTYPE_VARWSTR:
        var stringValue = (String)value;
        SetFieldString(stringValue);
        break;

      case DBTYPEENUM.DBTYPE_DBDATE:
      case DBTYPEENUM.DBTYPE_DBTIME:
      case DBTYPEENUM.DBTYPE_DBTIMESTAMP:
        // Date-like values go in as System.DateTime and are wrapped in the library DateTime,
        // because SetFieldDate formats that type to a string for storage.
        System.DateTime valueSysDate = (System.DateTime)value;
        var date = new DateTime(valueSysDate);
        SetFieldDate(date);
        break;

      default:
        throw new DatabaseException(DbErrorCode.NOTSUPPORTED);
    }
  }
  
  #endregion Public Methods

  //-----------------------------------
  // private methods
  //-----------------------------------
  #region Private Methods

  private void LogException(DatabaseException exception)
  {
    // The column name is looked up only when Error logging is enabled, so the lookup is skipped
    // when nothing would be written.
    if (Logger.IsEnabled(LogLevel.Error))
    {
      string columnName = RecordSet.GetColumnName(ColumnIndex);

      // Falls back to the numeric index when the record set gives no usable name.
      if (!string.IsNullOrWhiteSpace(columnName))
      {
        Logger.Error(exception, FormattableStringFactory.Create("Error retrieving value for column {0}", columnName));
      }
      else
      {
        Logger.Error(exception, FormattableStringFactory.Create("Error retrieving value for column at index {0}", ColumnIndex));
      }
    }
  }

  #region Private Get Methods

  /// <summary>
  /// Each typed getter follows the same pattern: try the record set, and on failure log the
  /// exception and return null, which GetValue turns into a null Value.
  /// </summary>
  private short? GetFieldShort()
  {
    if (RecordSet.TryGetFieldShort(ColumnIndex, out var value, out var exception))
    {
      return value;
    }

    LogException(exception);
    return null;
  }

  private int? GetFieldInt()
  {
    if (RecordSet.TryGetFieldInt(ColumnIndex, out var result, out var exception))
    {
      return result;
    }

    LogException(exception);
    return null;
  }

  private float? GetFieldFloat()
  {
    if (RecordSet.TryGetFieldFloat(ColumnIndex, out var result, out var exception))
    {
      return result;
    }

    LogException(exception);
    return null;
  }

  private double? GetFieldDouble()
  {
    if (RecordSet.TryGetFieldDouble(ColumnIndex, out var result, out var exception))
    {
      return result;
    }

    LogException(exception);
    return null;
  }

  private decimal? GetFieldDecimal()
  {
    if (RecordSet.TryGetFieldDecimal(ColumnIndex, out var result, out var exception))
    {
      return result;
    }

    LogException(exception);
    return null;
  }

  /// <summary>
  /// Unlike the numeric getters, failure returns an empty string rather than null.
  /// </summary>
  private string GetFieldString()
  {
    if (RecordSet.TryGetFieldString(ColumnIndex, out var result, out var exception))
    {
      return result;
    }

    LogException(exception);
    return string.Empty;
  }

  private DateTime GetFieldDate()
  {
    if (TryGetFieldDate(out var result, out var exception))
    {
      return result;
    }

    LogException(exception);
    return null;
  }

  private bool TryGetFieldDate( out DateTime dateTime, out DatabaseException exception )
  {
    dateTime = null;
    exception = null;
    // Read before the type switch, so every date-type read needs the FORMAT entry in the column
    // properties.
    var format = (String)Properties[DbFieldProperty.FORMAT];

    switch ((DBTYPEENUM)Type)
    {
      case DBTYPEENUM.DBTYPE_DBDATE:
        // All three date-like types are stored as strings, so each branch first reads the raw text
        // and then parses it with FORMAT.
        if (!RecordSet.TryGetFieldString(ColumnIndex, out var dateString, out var loadException))
        {
          exception = loadException;
          return false;
        }

        int year, month, day;
        var date = new LDate();
        // Only year, month and day are used; the final output of StringToDate is discarded.
        var result = date.StringToDate(dateString, format, out year, out month, out day, out _);
        if (result != DateResult.OK)
        {
          exception = new DatabaseException(DbErrorCode._ERROR);
          return false;
        }

        // The result has no time part, so it always falls at midnight.
        dateTime = new DateTime(new System.DateTime(year, month, day));
        return true;

      case DBTYPEENUM.DBTYPE_DBTIME:
        if (!RecordSet.TryGetFieldString(ColumnIndex, out var timeString, out loadException))
        {
          exception = loadException;
          return false;
        }

        var time = new LTime();
        int hour, minute, second, millisecond;
        TimeResult res = time.StringToTime(timeString, format, out hour, out minute, out second, out millisecond, out _);
        if (res != TimeResult.OK)
        {
          exception = new DatabaseException(DbErrorCode._ERROR);
          return false;
        }

        var defaultDate = default(System.DateTime);
        // A time-only value is anchored on the date of default(System.DateTime), January 1 of year
        // 1, so only its time-of-day part carries information.
        dateTime = new DateTime(new System.DateTime(defaultDate.Year, defaultDate.Month, defaultDate.Day, hour, minute, second, millisecond * 1000));
        return true;

      case DBTYPEENUM.DBTYPE_DBTIMESTAMP:
        if (!RecordSet.TryGetFieldString(ColumnIndex, out var timestampString, out loadException))
        {
          exception = loadException;
          return false;
        }

        // The whole timestamp is parsed in one step with the same FORMAT that SetFieldDate uses
        // for writing.
        if (!DateTime.TryParse(timestampString, format, out dateTime))
        {
          exception = new DatabaseException(DbErrorCode._ERROR);
          return false;
        }
        return true;

      default:
        // Only reachable when the column is not a date type; GetValue calls this path only for the
        // three date types.
        throw new DatabaseException(DbErrorCode._ERROR);
    }
  }

  #endregion Private Get Methods

  #region Private Set Methods

  private void SetFieldShort( short s )
  {
    RecordSet.SetFieldShort(ColumnIndex, s);
  }

  private void SetFieldInt( int i )
  {
    RecordSet.SetFieldInt(ColumnIndex, i);
  }

  private void SetFieldFloat( float f )
  {
    RecordSet.SetFieldFloat(ColumnIndex, f);
  }

  private void SetFieldDouble( double d )
  {
    RecordSet.SetFieldDouble(ColumnIndex, d);
  }

  private void SetFieldDecimal( decimal dec )
  {
    // The decimal becomes a double before it is stored, using the column's NumericScale; a value
    // such as 12345678901234567.89m has more significant digits than a double holds, so its low
    // digits are rounded away.
    RecordSet.SetFieldDecimal(ColumnIndex, Decimal.ToDouble(dec), NumericScale);
  }

  private void SetFieldString( string value )
  {
    RecordSet.SetFieldString(ColumnIndex, value);
  }

  /// <summary>
  /// Mirrors TryGetFieldDate: the value is turned into text with the column's FORMAT and stored
  /// through SetFieldString.
  /// </summary>
  private void SetFieldDate( DateTime date )
  {
    var format = (String)Properties[DbFieldProperty.FORMAT];
    var dbType = (DBTYPEENUM)Type;

    switch (dbType)
    {
      case DBTYPEENUM.DBTYPE_DBDATE:
        new LDate().DateToString(date.Year, date.Month, date.Day, format, out var dateValue);
        RecordSet.SetFieldString(ColumnIndex, dateValue);
        break;

      case DBTYPEENUM.DBTYPE_DBTIME:
        // Milliseconds are always written as 0, so a time read with a sub-second part loses it
        // when written back.
        new LTime().TimeToString(date.Hour, date.Minute, date.Second, 0, format, out var timeValue);
        RecordSet.SetFieldString(ColumnIndex, timeValue);
        break;

      case DBTYPEENUM.DBTYPE_DBTIMESTAMP:
        // Uses the same FORMAT that TryGetFieldDate passes to DateTime.TryParse.
        var timestampValue = date.ToString(format);
        RecordSet.SetFieldString(ColumnIndex, timestampValue);
        break;
    }
  }

  #endregion Private Set Methods

  #endregion Private Methods

  #region Private Members

  private DdmDatabaseRecordSetV2 RecordSet { get; }
  /// <summary>
  /// The logger comes from the record set's connection, so every field of one connection logs to
  /// the same place.
  /// </summary>
  private ILogger Logger => RecordSet.m_Connection.Logger;
  private int ColumnIndex { get; }
  /// <summary>
  /// Holds the cache behind Properties; it is filled on first access and reused after that.
  /// </summary>
  private IReadOnlyDictionary<DbFieldProperty, Value> m_PropertiesDictionary;

  #endregion Private Members
}
