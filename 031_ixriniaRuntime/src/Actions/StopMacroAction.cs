using System;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using Action = ixrinia.Runtime.Action;

namespace ixrinia.Runtime.Actions
{
    /// <summary>
    /// StopMacro action class.  This causes the macro to stop on the next iteration.
    /// </summary>
    [NewlookAction]
    public class StopMacroAction : ActionInfo
    {
        public StopMacroAction() : base("StopMacro", 0, Array.Empty<ActionParameterInfo>()) { }

        /// <summary>
        /// Executes the stop macro action
        /// </summary>
        /// <param name="runtime">Macro runtime</param>
        /// <param name="macro">Macro to be stopped</param>
        /// <param name="action">Action for the macro</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // Keeps a cancel from StopAllMacros in effect when StopMacro runs after it.
            if (runtime.Result != ExecuteResult.Cancelled)
            {
                runtime.Result = ExecuteResult.Stopped;
            }
        }
    }
}
