using System;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using Action = ixrinia.Runtime.Action;

namespace ixrinia.Runtime.Actions
{
    /// <summary>
    /// StopAllMacros action class.  This causes all runnables to stop. All executions are cancelled.
    /// </summary>
    [NewlookAction]
    public class StopAllMacrosAction : ActionInfo
    {
        public StopAllMacrosAction() : base("StopAllMacros", 0, Array.Empty<ActionParameterInfo>()) { }

        /// <summary>
        /// Cancelled is the strongest result; StopMacro never downgrades it to Stopped.
        /// </summary>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action) =>
            runtime.Result = ExecuteResult.Cancelled;
    }
}
