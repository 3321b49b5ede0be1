/*
 * Parameterless callback type, with no return value, for a script-finished notification.
 */
namespace ixrinia.WindowsScriptHost
{
    public delegate void ScriptFinishedHandler();
}
