/// <summary>
/// Time parts to select, and time results in which OK aliases Ok.
/// </summary>
public enum TimeSelection
{
    None = 0,
    All,
    Hour,
    Minute,
    Second,
    Nanosecond,
    Marker
}

public enum TimeResult
{
    Ok = 0,
    Invalid,
    Error,
    OK = Ok,
}
