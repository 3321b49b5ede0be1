namespace ixrinia.Runtime
{
    /// <summary>
    /// Breakpoint information
    /// </summary>
    public struct BreakPointInfo
    {
        /// <summary>
        /// The reason for the break 
        /// </summary>
        public BreakReason BreakReason;

        /// <summary>
        /// The name of the object being executed or an empty string if not applicable
        /// </summary>
        public string ScriptName;

        /// <summary>
        /// The 1 based line number for the current execution point
        /// </summary>
        public uint CurrentLine;

        /// <summary>
        /// The 1 based column for the current execution point
        /// </summary>
        public uint CurrentPosition;
    }
}
