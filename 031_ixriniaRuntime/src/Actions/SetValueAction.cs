using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;

namespace ixrinia.Runtime.Actions
{
    /// <summary>
    /// SetValueAction class.  This executes a set variable expression.
    /// </summary>
    [NewlookAction]
    public class SetValueAction : ActionInfo
    {
        /// <summary>
        /// Order must match SetValueActionParameter; the Item is both read and written and is
        /// edited in a combo box.
        /// </summary>
        private static readonly ActionParameterInfo[] ActionParameters =
        {
            new ActionParameterInfo(
                "Item", 0, 0, (uint)(ActionParameterFlags.In | ActionParameterFlags.Out | ActionParameterFlags.Combo)),
            new ActionParameterInfo(
                "Expression", 0, 0, (uint)ActionParameterFlags.In),
        };

        public const string SetValueName = "SetValue";

        public SetValueAction() : base(SetValueName, 0, ActionParameters) { }

        /// <summary>
        /// Initialise the action's default parameters
        /// </summary>
        /// <param name="action">Action to have default initialisation</param>
        public override void InitialiseParameters(Action action)
        {
            action.Parameters[(int)SetValueActionParameter.VARIABLE].Value = string.Empty;
            action.Parameters[(int)SetValueActionParameter.EXPRESSION].Value = string.Empty;
        }

        /// <summary>
        /// Executes the set value action
        /// </summary>
        /// <param name="runtime">The macro runtime</param>
        /// <param name="macro">The macro</param>
        /// <param name="action">The action</param>
        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The variable name is calculated as text, so the name itself may be built from
            // expressions.
            string variable = action.Parameters[(int)SetValueActionParameter.VARIABLE].Value;
            Value varname = runtime.CalculateText(variable, (int)SetValueActionParameter.VARIABLE);

            string expression = action.Parameters[(int)SetValueActionParameter.EXPRESSION].Value;
            // The expression is evaluated before the blank-name check, so errors in it are raised
            // first.
            Value value = runtime.CalculateExpression(expression, (int)SetValueActionParameter.EXPRESSION);

            if (varname.IsBlank)
            {
                throw new ActionException(RuntimeErrors.RUNTIME_NO_LVALUE);
            }

            // Assignment goes by the calculated name, not the raw parameter text.
            runtime.Assign((string)varname, value);
        }
    }
}
