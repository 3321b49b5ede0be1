namespace ixrinia.Runtime
{
    /// <summary>
    /// Reason for a debug break
    /// </summary>
    public enum BreakReason
    {
        /// <summary>
        /// Step is zero, so a default BreakPointInfo reports a step.
        /// </summary>
        Step,
        BreakPoint,
        Block,
        HostInitiated,
        LanguageInitiated,
        DebuggerHalt,
        Error,
        JIT
    }
}
