namespace ixrinia.Utilities;

/// <summary>
/// Result of a trigger request: proceed, a new context, no context, or cancelled.
/// </summary>
public enum TriggerResult
{
    Ok = 0,
    NewContext = 1,
    NoContext = 2,
    CancelEvent = 3,
}
