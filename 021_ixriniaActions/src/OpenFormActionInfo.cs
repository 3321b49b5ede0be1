/*
 * Implements OpenForm and CloseForm on the application object. OpenForm requires a form filename,
 * evaluated as text, and takes an optional tag that is evaluated as an expression only when its
 * stored text is not blank. Both are then passed to the application's OpenForm. CloseForm calls
 * the application's CloseForm with no parameters. A NewlookRuntimeException from OpenForm passes
 * through unchanged, while other exceptions become CallToMethodFailed.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class OpenFormActionInfo : ActionInfo
    {
        public OpenFormActionInfo() : base("OpenForm", 
            0, 
            new ActionParameterInfo("Form", 0, 0, 512, "@ListOfAddedForms"), 
            new ActionParameterInfo("Tag", 0, 0, 8)
            )
        {
        }

        public override void InitialiseParameters(Action action)
        {
            action.Parameters[0].Value = "";
            action.Parameters[1].Value = "";
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            IApplicationObject app = runtime.RuntimeEnvironment.Globals.AppObject();
            Value filename = runtime.CalculateText(action.Parameters[0].Value, 0);
            Value tag;

            if(filename.IsBlank)
            {
                throw new ActionException(RuntimeErrors.MustSpecifyFormFilename);
            }

            // A blank tag is replaced by an empty string rather than evaluated, so an empty
            // parameter never reaches CalculateExpression.
            if(StringExtensions.IsBlank(action.Parameters[1].Value))
            {
                tag = Value.From("");
            }
            else
            {
                tag = runtime.CalculateExpression(action.Parameters[1].Value, 1);
            }

            try
            {
                // The tag is passed through Value's explicit string conversion before the call.
                app.OpenForm(filename, (string)tag);
            }
            catch(NewlookRuntimeException)
            {
                throw;
            }
            catch(System.Exception ex)
            {
                throw new ActionException(RuntimeErrors.CallToMethodFailed, ex, ex.Message);
            }
    	}
    }

    [NewlookAction]
    public class CloseFormActionInfo : ActionInfo
    {
        public CloseFormActionInfo() : base("CloseForm", 0)
        {
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            IApplicationObject app = runtime.RuntimeEnvironment.Globals.AppObject();

            try
            {
                app.CloseForm();
            }
            catch(System.Exception exception)
            {
                // Unlike OpenForm, every exception from CloseForm is wrapped, including runtime
                // exceptions.
                throw new ActionException(RuntimeErrors.CallToMethodFailed, exception, exception.Message);
            }
        }
    }
}
