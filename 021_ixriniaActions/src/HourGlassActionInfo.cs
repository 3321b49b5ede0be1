/*
 * Implements the HourGlass action, which evaluates its single On parameter (default "Yes") and
 * passes the result to the application object's Hourglass method.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class HourGlassActionInfo : ActionInfo
    {
        public HourGlassActionInfo() : base(
            "HourGlass", 
            0, 
            new ActionParameterInfo("On", 0, 0, 544)
            )
        {
        }

        public override void InitialiseParameters(Action action)
        {
            // Yes.
            action.Parameters[0].Value = "Yes";
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            IApplicationObject app = runtime.RuntimeEnvironment.Globals.AppObject();
            // The parameter is evaluated as an expression, not as text, so the stored default
            // "Yes" is resolved by the runtime before the call.
            Value on = runtime.CalculateExpression(action.Parameters[0].Value, 0);

            app.Hourglass(on);
        }
    }
}
