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
    }
}
