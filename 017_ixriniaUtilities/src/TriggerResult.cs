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

    // Other names of these values, as ixrinia.WpfControls (038) reads them.
    [System.ComponentModel.Browsable(false)] CommandCancelled = CancelEvent,
    [System.ComponentModel.Browsable(false)] Reject = CancelEvent,
    [System.ComponentModel.Browsable(false)] DoNotFire = NoContext,
    [System.ComponentModel.Browsable(false)] ReenableAutoEnter = 4, // a value of its own
}
