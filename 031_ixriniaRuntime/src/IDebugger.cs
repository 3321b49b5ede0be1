/*
 * Drives a debugged run with commands to continue, break, stop, step, run to a line or terminate,
 * reads the break location, call stack and variables, and raises state and break events.
 */
using System;

namespace ixrinia.Runtime
{
    public interface IDebugger
    {
        DebugState CurrentDebugState { get; }

        void Continue();

        void Break();

        void Stop();

        void StepInto();

        void StepOver();

        void StepOut();

        void RunTo(int lineNumber);

        void Terminate();

        BreakPointInfo GetBreakPointInfo();

        CallStackFrame[] GetCallStack();

        ScriptVariable[] GetScriptVariables();

        event EventHandler<StateChangedEventArgs> StateChanged;

        event EventHandler<BreakEventArgs> BreakOccured;
    }
}
