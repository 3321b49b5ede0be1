/*
 * Declares the routed commands for running, stepping and breakpoint handling as shared static
 * instances, each with a display text and a name. Some get a default key gesture, built by
 * MacroEditorCommands.CreateInputGestureCollection from a key and modifiers. Because they are
 * static readonly, every binding and menu item refers to the same command object.
 */
using System.Windows.Input;

namespace ixrinia.IDE
{
    /// <summary>
    /// Routed commands for running and debugging the solution or one runnable. The frame handles
    /// the solution-wide ones, the runnable editors those for their runnable.
    /// </summary>
    public static class DebuggerCommands
    {
        /// <summary>
        /// F5 alone debugs the solution, Ctrl+F5 runs it without debugging and Shift+F5 stops
        /// debugging, so one key carries three commands told apart by modifier.
        /// </summary>
        public static readonly RoutedUICommand RunSolution = new RoutedUICommand("Start Without Debugging", "RunSolution", typeof(DebuggerCommands), MacroEditorCommands.CreateInputGestureCollection(Key.F5, ModifierKeys.Control));
        public static readonly RoutedUICommand DebugSolution = new RoutedUICommand("Start Debugging", "DebugSolution", typeof(DebuggerCommands), MacroEditorCommands.CreateInputGestureCollection(Key.F5, ModifierKeys.None));
        /// <summary>
        /// The WPF runtime commands, the WPF toggle and the per-runnable Run and Debug commands
        /// have no default key gesture.
        /// </summary>
        public static readonly RoutedUICommand RunWpfSolution = new RoutedUICommand("Start WPF Runtime Without Debugging", "RunWpfSolution", typeof(DebuggerCommands));
        public static readonly RoutedUICommand DebugWpfSolution = new RoutedUICommand("Start WPF Runtime Debugging", "DebugWpfSolution", typeof(DebuggerCommands));
        public static readonly RoutedUICommand ToggleWpfRuntime = new RoutedUICommand("WPF Runtime", "ToggleWpfRuntime", typeof(DebuggerCommands));
        public static readonly RoutedUICommand RunRunnable = new RoutedUICommand("Run", "RunRunnable", typeof(DebuggerCommands));
        public static readonly RoutedUICommand DebugRunnable = new RoutedUICommand("Debug", "DebugRunnable", typeof(DebuggerCommands));
        /// <summary>
        /// Ctrl+Pause breaks all.
        /// </summary>
        public static readonly RoutedUICommand BreakDebugging = new RoutedUICommand("Break All", "BreakDebugging", typeof(DebuggerCommands), MacroEditorCommands.CreateInputGestureCollection(Key.Pause, ModifierKeys.Control));
        public static readonly RoutedUICommand StopDebugging = new RoutedUICommand("Stop Debugging", "StopDebugging", typeof(DebuggerCommands), MacroEditorCommands.CreateInputGestureCollection(Key.F5, ModifierKeys.Shift));
        /// <summary>
        /// Stepping follows F11 into, Shift+F11 out, F10 over and Ctrl+F10 to the cursor.
        /// </summary>
        public static readonly RoutedUICommand StepInto = new RoutedUICommand("Step Into", "StepInto", typeof(DebuggerCommands), MacroEditorCommands.CreateInputGestureCollection(Key.F11, ModifierKeys.None));
        public static readonly RoutedUICommand StepOver = new RoutedUICommand("Step Over", "StepOver", typeof(DebuggerCommands), MacroEditorCommands.CreateInputGestureCollection(Key.F10, ModifierKeys.None));
        public static readonly RoutedUICommand StepOut = new RoutedUICommand("Step Out", "StepOut", typeof(DebuggerCommands), MacroEditorCommands.CreateInputGestureCollection(Key.F11, ModifierKeys.Shift));
        public static readonly RoutedUICommand StepToCursor = new RoutedUICommand("Run To Cursor", "StepToCursor", typeof(DebuggerCommands), MacroEditorCommands.CreateInputGestureCollection(Key.F10, ModifierKeys.Control));
        /// <summary>
        /// F9 toggles a breakpoint, while Ctrl+Shift+F9 deletes all of them, the two modifier flags
        /// being combined.
        /// </summary>
        public static readonly RoutedUICommand ToggleBreakPoint = new RoutedUICommand("Toggle Breakpoint", "ToggleBreakPoint", typeof(DebuggerCommands), MacroEditorCommands.CreateInputGestureCollection(Key.F9, ModifierKeys.None));
        public static readonly RoutedUICommand ClearAllBreakPoints = new RoutedUICommand("Delete All Breakpoints", "ClearAllBreakPoints", typeof(DebuggerCommands), MacroEditorCommands.CreateInputGestureCollection(Key.F9, ModifierKeys.Control | ModifierKeys.Shift));
        /// <summary>
        /// Show Next Statement has no key gesture.
        /// </summary>
        public static readonly RoutedUICommand ShowNextAction = new RoutedUICommand("Show Next Statement", "ShowNextAction", typeof(DebuggerCommands));
    }
}
