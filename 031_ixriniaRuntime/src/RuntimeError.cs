namespace ixrinia.Runtime
{
    /// <summary>
    /// Describes a runtime error that was encountered while running a script.
    /// </summary>
    public struct RuntimeError
    {
        /// <summary>
        /// The error code of a default RuntimeError, which is no error.
        /// </summary>
        public const int NoError = 0;

        /// <summary>
        /// Parameter order differs from property order: the error code comes first, then source.
        /// </summary>
        public RuntimeError(int errorCode, string source, string description, string runnableName, string actionName, int lineNumber)
        {
            Source = source;
            ErrorCode = errorCode;
            Description = description;
            RunnableName = runnableName;
            ActionName = actionName;
            LineNumber = lineNumber;
        }

        /// <summary>
        /// Error code number.
        /// </summary>
        public int ErrorCode { get; }

        /// <summary>
        /// The source of the error. This is typically where the error code was originally generated, so could be @RUNTIME, @CODED, @CARRYON
        /// etc.
        /// </summary>
        public string Source { get; }

        /// <summary>
        /// The error description. This may or may not be available depending on where the error originates.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// The name of the <see cref="IRunnable"/> where the error was raised.
        /// </summary>
        public string RunnableName { get; }

        /// <summary>
        /// The name of the routine within the <see cref="IRunnable"/> where the error was raised. Can be empty if the error was not raised from
        /// within a routine.
        /// </summary>
        public string ActionName { get; }

        /// <summary>
        /// The line number the error was raised from, or zero if no lines within the script source.
        /// </summary>
        public int LineNumber { get; }
    }
}
