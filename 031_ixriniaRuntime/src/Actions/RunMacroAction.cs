using ixrinia.Objects;
using Action = ixrinia.Runtime.Action;

namespace ixrinia.Runtime.Actions
{
    /// <summary>
    /// RunMacro action class. Runs another macro or script, from a label when the name is written
    /// "Macro.Label", as many times as the repeat count says and while the repeat expression is
    /// true. MacroRuntime carries this action out itself, because the called runnable runs on its
    /// own runtime context.
    /// </summary>
    [NewlookAction]
    public class RunMacroAction : ActionInfo
    {
        /// <summary>
        /// Order: the runnable name (with optional label), the repeat count and the repeat
        /// expression, as MacroRuntime reads them.
        /// </summary>
        private static readonly ActionParameterInfo[] ActionParameters =
        {
            new ActionParameterInfo("Macro", 0, 0, (uint)(ActionParameterFlags.In | ActionParameterFlags.Combo | ActionParameterFlags.Sort)),
            new ActionParameterInfo("Repeat Count", 0, 0, (uint)(ActionParameterFlags.In | ActionParameterFlags.Int | ActionParameterFlags.Optional)),
            new ActionParameterInfo("Repeat Expression", 0, 0, (uint)(ActionParameterFlags.In | ActionParameterFlags.Optional | ActionParameterFlags.ExpBuild)),
        };

        public const string RunMacroName = "RunMacro";

        public RunMacroAction() : base(RunMacroName, 0, ActionParameters) { }

        /// <summary>
        /// Reached only when the action is run outside a MacroRuntime loop: it does nothing there.
        /// </summary>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
        }
    }
}
