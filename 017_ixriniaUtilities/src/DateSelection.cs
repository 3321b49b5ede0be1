namespace ixrinia.Utilities;

/// <summary>
/// Selects which part of a date is addressed.
/// </summary>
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
    Error
}

public enum DateTimeResult
{
    Ok = 0,
    /// <summary>
    /// Negative values report a partial result; positive values are failures.
    /// </summary>
    DateOnly = -1,
    TimeOnly = -2,
    Invalid = 1,
    Error = 2
}
