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

    // Names ixrinia.ApplicationContext (019), the web client (040) and the runtime client (037) use: the completed, context, lost-context and cancelled results of the event queue under their other names; Ignored, Failed and Warning are values of their own.
    [System.ComponentModel.Browsable(false)] None = Ok,
    [System.ComponentModel.Browsable(false)] Success = Ok,
    [System.ComponentModel.Browsable(false)] NoFailure = Ok,
    [System.ComponentModel.Browsable(false)] Continue = Ok,
    [System.ComponentModel.Browsable(false)] NotHandled = Ok,
    [System.ComponentModel.Browsable(false)] NotTriggered = Ok,
    [System.ComponentModel.Browsable(false)] NotTriggeredResult = Ok,
    [System.ComponentModel.Browsable(false)] Default = Ok,
    [System.ComponentModel.Browsable(false)] DefaultResult = Ok,
    [System.ComponentModel.Browsable(false)] Skipped = Ok,
    [System.ComponentModel.Browsable(false)] Unused = Ok,
    [System.ComponentModel.Browsable(false)] NoFunction = Ok,
    [System.ComponentModel.Browsable(false)] WasTriggered = Ok,
    [System.ComponentModel.Browsable(false)] Processed = Ok,
    [System.ComponentModel.Browsable(false)] Intercepted = Ok,
    [System.ComponentModel.Browsable(false)] Context = NewContext,
    [System.ComponentModel.Browsable(false)] Trappable = NewContext,
    [System.ComponentModel.Browsable(false)] CancelRuntime = NoContext,
    [System.ComponentModel.Browsable(false)] Cancel = CancelEvent,
    [System.ComponentModel.Browsable(false)] Canceled = CancelEvent,
    [System.ComponentModel.Browsable(false)] CancelCurrentEvent = CancelEvent,
    [System.ComponentModel.Browsable(false)] CancelledForExecution = CancelEvent,
    [System.ComponentModel.Browsable(false)] Override = CancelEvent,
    [System.ComponentModel.Browsable(false)] Aborted = CancelEvent,
    Ignored = 5,
    Failed = 6,
    Warning = 7
}
