/*
 * Plain value type describing where and why script execution stopped: the break reason, the script
 * name, and the line and position reached.
 */
using System;

namespace ixrinia.RuntimeClient
{
    public struct BreakPointInfo
    {
        public enum BreakReason
        {
            Step,
            BreakPoint,
            Block,
            HostInitiated,
            LanguageInitiated,
            DebuggerHalt,
            Error,
            JIT
        }

        public BreakPointInfo.BreakReason _BreakReason;
        public String ScriptName;
        public UInt32 CurrentLine;
        public UInt32 CurrentPosition;
    }
}
