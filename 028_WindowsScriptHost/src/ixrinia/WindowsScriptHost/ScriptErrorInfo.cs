/*
 * Carries one script error: script name, error code, description, source, line and position.
 */
namespace ixrinia.WindowsScriptHost
{
    public struct ScriptErrorInfo
    {
        public string ScriptName;
        public int Error;
        public string Description;
        public string Source;
        public uint Line;
        public uint Position;
    }
}
