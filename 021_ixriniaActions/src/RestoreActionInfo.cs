/*
 * Implements the Restore action, alongside Maximize and Minimize. Its single Application parameter
 * is evaluated as text and given to the system object's Restore.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class RestoreActionInfo : ActionInfo
    {
        public RestoreActionInfo() : base(
            "Restore", 
            0,
            new ActionParameterInfo(
                "Application", 
                0, 
                0, 
                8)
                )
        {
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            ISystemObject system = runtime.RuntimeEnvironment.Globals.SystemObject();
            // No blank check is made, so an empty application text reaches Restore unchanged.
            Value application = runtime.CalculateText(action.Parameters[0].Value, 0);

            try
            {
                // Any exception from Restore is rethrown as CallToComponentFailed, carrying the
                // caught exception's InnerException and message.
                system.Restore(application);
            }
            catch (System.Exception exception)
            {
                throw new ActionException(RuntimeErrors.CallToComponentFailed, exception.InnerException, exception.Message);
            }
        }
    }
}
