namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// The outcome of running a runnable (macro or script) or one of its routines.
    /// </summary>
    public enum ExecuteResult
    {
        Success = 0,
        Error = 1,
        Abort = 2,
        Cancelled = 3,
        Stopped = 4,
        ExitRequired = 5,
        ExecutionCompleted = 6,
        Handled = 7,
        NextObject = 8
    }
}
