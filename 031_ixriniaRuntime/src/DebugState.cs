namespace ixrinia.Runtime
{
    /// <summary>
    /// Represents the current debug state
    /// </summary>
    public enum DebugState
    {
        Inactive = 0,
        Running = 1,
        /// <summary>
        /// The numbers are fixed values and do not run in sequence.
        /// </summary>
        Paused = 6,
        Completed = 7,
        /// <summary>
        /// A context run from the debugger's console (037 ConsoleWindowViewModel).
        /// </summary>
        Debug = 8,
        /// <summary>
        /// The runtime host is gone (044 Runtime after its host is disposed).
        /// </summary>
        Unloaded = 9,

        // The names the IDE uses: idle (nothing runs, the source can be edited) and stopped at a
        // breakpoint or a step.
        Normal = Inactive,
        Ready = Inactive,
        Break = Paused,
        Breakpoint = Paused
    }
}
