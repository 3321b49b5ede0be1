/*
 * Contract for a script debugger. Callers drive execution with Continue, Break, Stop, the three
 * step calls and RunTo. They read the current break location and call stack, and subscribe to
 * state-change, break and edit-source events.
 */
namespace ixrinia.RuntimeClient
{
    public interface IDebugger
    {
        public delegate void BreakHandler(BreakPointInfo info);
        public delegate void EditSourceHandler(BreakPointInfo info);
        public delegate void StateChangedHandler(DebugState state);

        public enum DebugState
        {
            Inactive,
            Running,
            /// <summary>
            /// Paused has the explicit value 6, not 2, so the numeric values of this enum have a
            /// gap.
            /// </summary>
            Paused = 6
        }

        DebugState CurrentDebugState
        {
            get;
        }
        void Continue();
        void Break();
        void Stop();
        void StepInto();
        void StepOver();
        void StepOut();
        void RunTo(int line);
        BreakPointInfo _BreakPointInfo();
        CallStackEntry[] _CallStack();
        event StateChangedHandler StateChanged;
        event BreakHandler BreakOccured;
        event EditSourceHandler EditSource;
    }
}
