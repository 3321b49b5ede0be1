/*
 * Wraps a TriggerResult and reports whether it equals CommandCancelled.
 */
using ixrinia.Utilities;

namespace ixrinia.WpfControls
{
    public class CommandTriggerResult
    {
        public TriggerResult Result { get; set; }

        public bool IsCancelled => Result == TriggerResult.CommandCancelled;
    }
}
