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
        Debug = 8
    }
}
