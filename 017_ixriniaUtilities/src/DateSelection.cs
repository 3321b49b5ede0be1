/*
 * Enums for choosing parts of a date and for reporting date results; in DateResult and
 * DateTimeResult several names alias zero, so Success, OK and Valid equal Ok.
 */
namespace ixrinia.Utilities;

public enum DateSelection
{
    None = 0,
    All,
    Era,
    Year,
    Month,
    Day,
    DayOfWeek
}

public enum DateResult
{
    Ok = 0,
    Invalid,
    Error,
    SuccessTwoDigitYear,
    WarningBadValues,
    Success = Ok,
    OK = Ok,
    Valid = Ok,
}

public enum DateTimeResult
{
    Ok = 0,
    DateOnly = -1,
    TimeOnly = -2,
    Invalid = 1,
    Error = 2,
    NO_TIME = 0x10,
    LOCALIZED = 0x20,
    eOk = Ok,
    eOkWithoutTime = DateOnly,
    None = Ok,
    NotNull = Ok,
    DisplayFormat = Ok,
    TYPE24 = Ok,
}
