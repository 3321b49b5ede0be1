/*
 * Implements the MsgBox action. Title and message are evaluated as text, and icon and buttons as
 * expressions (defaults MsgInformation and MsgOkOnly). The application object's MsgBox shows them
 * and returns an integer, which is stored only when the Result parameter names a variable.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class MsgBoxActionInfo : ActionInfo
    {
        public MsgBoxActionInfo()
            : base("MsgBox",
                0,
                new ActionParameterInfo("Title", 0, 0, 8), 
                new ActionParameterInfo("Message", 0, 0, 0), 
                new ActionParameterInfo("Icon", 0, 0, 528, "@Message Box Icons"), 
                new ActionParameterInfo("Buttons", 0, 0, 528, "@Message Box Buttons"), 
                new ActionParameterInfo("Result", 0, 0, 521, "@Message Box Results"))
        {
        }

        public override void InitialiseParameters(Action action)
        {
            action.Parameters[0].Value = "";
        
            action.Parameters[1].Value = "";

            action.Parameters[2].Value = "MsgInformation";

            action.Parameters[3].Value = "MsgOkOnly";

            action.Parameters[4].Value = "";
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            IApplicationObject app = runtime.RuntimeEnvironment.Globals.AppObject();
            Value title = runtime.CalculateText(action.Parameters[0].Value, 0);
            Value message = runtime.CalculateText(action.Parameters[1].Value, 1);
            Value icon = runtime.CalculateExpression(action.Parameters[2].Value, 2);
            Value button = runtime.CalculateExpression(action.Parameters[3].Value, 3);
            // Result is not evaluated: its stored text is wrapped in a Value and read back below
            // as the target variable name.
            Value result = Value.From(action.Parameters[4].Value);

            int nresult = app.MsgBox(message, title, icon, button);

            string variableName = result;

            // Both checks are needed, because a null Value and an empty name each mean that no
            // variable was given, and the box result is then discarded.
            if (!result.IsNull && !string.IsNullOrEmpty(variableName))
            {
                runtime.Assign(variableName, Value.From(nresult));
            }
        }
    }
}
