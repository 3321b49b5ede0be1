/*
 * Lists reasons a script run can stop in the debugger, from stepping and breakpoints to errors.
 */
namespace ixrinia.WindowsScriptHost
{
    public enum BreakReason
    {
        BREAKREASON_STEP,
        BREAKREASON_BREAKPOINT,
        BREAKREASON_DEBUGGER_BLOCK,
        BREAKREASON_HOST_INITIATED,
        BREAKREASON_LANGUAGE_INITIATED,
        BREAKREASON_DEBUGGER_HALT,
        BREAKREASON_ERROR,
        BREAKREASON_JIT
    }
}
