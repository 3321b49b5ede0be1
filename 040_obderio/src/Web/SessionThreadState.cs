/*
 * Named stages of a session thread; None is the default zero.
 */
namespace obderio.Web
{
    public enum SessionThreadState
    {
        None,
        Aborted,
        Executing,
        Exiting,
        Exited,
        WaitingForInput,
    }
}
