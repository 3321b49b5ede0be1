namespace ixrinia.Runtime
{
    /// <summary>
    /// Represents the current debug command
    /// </summary>
    public enum DebugCommand
    {
        /// <summary>
        /// None means no debug command is pending.
        /// </summary>
        None,
        Continue,
        StepInto,
        StepOver,
        StepOut,
        RunTo,
        Break,
        Stop
    }
}
