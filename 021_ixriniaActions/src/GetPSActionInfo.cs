/*
 * Implements the GetPS action. Four expressions (row, column, width and height) are evaluated and
 * passed to the application object's GetPS. Its boolean result is then stored in the macro
 * variable named by the fifth parameter.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class GetPSActionInfo : ActionInfo
    {
	    public GetPSActionInfo() : base("GetPS", 
            0, 
            new ActionParameterInfo( "Row", 0, 0, 24),
            new ActionParameterInfo( "Col", 0, 0, 24),
            new ActionParameterInfo( "Width", 0, 0, 24),
            new ActionParameterInfo( "Height", 0, 0, 24),
            new ActionParameterInfo( "Variable", 0, 0, 513)
        )
    	{
    	}

        public override void InitialiseParameters(Action action)
        {
            action.Parameters[0].Value = "";
            action.Parameters[1].Value = "";
            action.Parameters[2].Value = "";
            action.Parameters[3].Value = "";
            action.Parameters[4].Value = "";
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            IApplicationObject app = runtime.RuntimeEnvironment.Globals.AppObject();
            Value row = runtime.CalculateExpression(action.Parameters[0].Value, 0);
            Value col = runtime.CalculateExpression(action.Parameters[1].Value, 1);
            Value width = runtime.CalculateExpression(action.Parameters[2].Value, 2);
            Value height = runtime.CalculateExpression(action.Parameters[3].Value, 3);
            // The variable parameter is taken as stored text, not evaluated, because it is the
            // name that runtime.Assign writes to.
            string variableName = action.Parameters[4].Value;

            bool result;
            Value valuePresence;

            // Any exception from GetPS or from the conversion of its result is wrapped as
            // CallToMethodFailed, with the original as inner exception and its message as
            // argument.
            try
            {
                result = app.GetPS(row, col, width, height);
                valuePresence = Value.Converter.ToValue(result);
            }
            catch (System.Exception exception)
            {
                throw new ActionException(RuntimeErrors.CallToMethodFailed, exception, exception.Message);
            }

            // The assignment runs only after a successful call, so the variable keeps its previous
            // value when GetPS fails.
            runtime.Assign(variableName, valuePresence);
    	}
    }
}
