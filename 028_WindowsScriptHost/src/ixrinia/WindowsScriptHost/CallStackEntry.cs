/*
 * Holds one call stack frame: runnable, function name, current line and position, and depth.
 */
using ixrinia.Resources;

namespace ixrinia.WindowsScriptHost
{
    public struct CallStackEntry
    {
        public string m_Runnable;
        public string m_FunctionName;
        public uint m_CurLine;
        public uint m_CurPos;
        public int m_Depth;
    }
}
