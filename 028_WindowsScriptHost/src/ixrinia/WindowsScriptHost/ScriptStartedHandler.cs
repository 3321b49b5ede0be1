/*
 * Parameterless callback type, with no return value, for a script-started notification.
 */
namespace ixrinia.WindowsScriptHost
{
    public delegate void ScriptStartedHandler();
}
