/*
 * Implements the MoveSize action. It evaluates five parameters (application, left, top, width and
 * height) as text and passes them unchanged to the system object's MoveSize. Any exception is
 * turned into a CallToComponentFailed ActionException.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class MoveSizeActionInfo : ActionInfo
    {
        public MoveSizeActionInfo() : base("MoveSize", 0, 
            new ActionParameterInfo("Application", 0, 256, 8), 
            new ActionParameterInfo("Left", 0, 256, 8), 
            new ActionParameterInfo("Top", 0, 256, 8), 
            new ActionParameterInfo("Width", 0, 256, 8), 
            new ActionParameterInfo("Height", 0, 256, 8))
        {
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            ISystemObject system = runtime.RuntimeEnvironment.Globals.SystemObject();
            // Coordinates and sizes are evaluated with CalculateText rather than
            // CalculateExpression, and no range or blank check is made here. Any conversion to
            // numbers is left to MoveSize.
            Value application = runtime.CalculateText(action.Parameters[0].Value, 0);
            Value left = runtime.CalculateText(action.Parameters[1].Value, 0);
            Value top = runtime.CalculateText(action.Parameters[2].Value, 0);
            Value width = runtime.CalculateText(action.Parameters[3].Value, 0);
            Value height = runtime.CalculateText(action.Parameters[4].Value, 0);

            try
            {
                system.MoveSize(application, left, top, width, height);
            }
            catch (System.Exception exception)
            {
                // Wraps the caught exception's InnerException together with the caught exception's
                // message.
                throw new ActionException(RuntimeErrors.CallToComponentFailed, exception.InnerException, exception.Message);
            }
        }
    }
}
