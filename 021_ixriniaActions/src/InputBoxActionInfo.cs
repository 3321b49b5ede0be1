/*
 * Implements the InputBox action. It shows an input box through the application object, pre-filled
 * from the variable named by the Value parameter. It then writes the edited text back to that
 * variable and, when a Result variable is named, stores the box's integer return code there. Title
 * and message are evaluated as text, while the two variable parameters are used as names, exactly
 * as stored.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class InputBoxActionInfo : ActionInfo
    {
        public InputBoxActionInfo() : base("InputBox", 
            0, 
            new ActionParameterInfo("Title", 0, 0, 0), 
            new ActionParameterInfo("Message", 0, 0, 0), 
            new ActionParameterInfo("Value", 0, 0, 513), 
            new ActionParameterInfo("Result", 0, 0, 521)
            )
        {
        }

        public override void InitialiseParameters(Action action)
        {
            action.Parameters[0].Value = "";

            action.Parameters[1].Value = "";

            action.Parameters[2].Value = ""; 

            action.Parameters[3].Value = "";
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            IApplicationObject app = runtime.RuntimeEnvironment.Globals.AppObject();
            INotation notation = runtime.RuntimeEnvironment.Globals.Notation();
            string value = string.Empty;
            Value title = runtime.CalculateText(action.Parameters[0].Value, 0);
            Value message = runtime.CalculateText(action.Parameters[1].Value, 1);

            // A Value variable name is required because it is both the source of the initial text
            // and the target of the edited text.
            if(string.IsNullOrEmpty(action.Parameters[2].Value))
            {
                throw new ActionException(RuntimeErrors.MustSpecifyValue);
            }

            // A variable that does not exist yet gives null here, and the box then starts empty
            // instead of failing.
            Variable variable = runtime.RuntimeEnvironment.VariableManager[action.Parameters[2].Value];

            if(variable != null)
            {
                // The current value is turned into text by RemoveDecimalPoint with the notation's
                // decimal symbol before it is shown.
                value = ((Value) variable.Value).RemoveDecimalPoint(notation.DecimalSymbol);
            }
            else
            {
                value = string.Empty;
            }

            // value is passed by ref, so after the call it holds whatever text the box returned.
            int result = app.InputBox((string)message, title, ref value, string.Empty, -1);

            if(!string.IsNullOrEmpty(action.Parameters[3].Value))
            {
                runtime.Assign(action.Parameters[3].Value, Value.From(result));
            }

            // The variable is assigned from the returned string whether or not a Result variable
            // was named.
            runtime.Assign(action.Parameters[2].Value, Value.From(value));
        }
    }
}
