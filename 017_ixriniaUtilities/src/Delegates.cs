/*
 * Delegate signatures for validation, name validation and event-triggered callbacks, plus a trace
 * callback that takes and returns a pointer.
 */
using System;

namespace ixrinia.Utilities
{
    public delegate void ValidationHandler(object sender, ValidationArgs args);
    public delegate void EventTriggeredEventHandler(object sender, EventTriggeredEventArgs e);
    public delegate void NameValidationHandler(object sender, NameValidationArgs args);
    public delegate IntPtr TraceDelegate(IntPtr ptr, string source, string message);
}
