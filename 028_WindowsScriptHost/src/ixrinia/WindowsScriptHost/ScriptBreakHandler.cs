/*
 * Callback type for a script break, receiving the BreakPointInfo for it.
 */
namespace ixrinia.WindowsScriptHost
{
    public delegate void ScriptBreakHandler(BreakPointInfo breakPointInfo);
}
