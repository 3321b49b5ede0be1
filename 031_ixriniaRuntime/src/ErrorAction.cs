namespace ixrinia.Runtime
{
    /// <summary>
    /// indicates the action to take after an error occurs with SetRuntimeErrorTrap
    /// </summary>
    public enum ErrorAction
    {
        /// <summary>
        /// Continues execution
        /// </summary>
        ERROR_ACTION_CONTINUE = 0,

        /// <summary>
        /// Aborts execution
        /// </summary>
        ERROR_ACTION_FAIL,

        /// <summary>
        /// Clears the recorded error. The execution is expected to resume at the next line of the macro
        /// </summary>
        ERROR_ACTION_FAIL_SILENTLY,

        /// <summary>
        /// Launches edit dialog
        /// </summary>
        ERROR_ACTION_EDIT,

        /// <summary>
        /// The error was shown; execution continues (037 SessionViewModel's name)
        /// </summary>
        Ignore = ERROR_ACTION_CONTINUE,

        /// <summary>
        /// The run is cancelled (019 MultiSessionRuntimeEnvironment's name)
        /// </summary>
        Cancel = ERROR_ACTION_FAIL,
    }
}
