/*
 * Implements the OpenHyperlink action, flagged LimitedAvailability. A URL or file and a bookmark
 * are both evaluated as text and passed to the system object's OpenHyperlink, and any exception is
 * rethrown as CallToComponentFailed.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class OpenHyperLinkActionInfo : ActionInfo
    {
        /// <summary>
        /// The flags argument is ActionFlags.LimitedAvailability cast to uint, where most actions
        /// in these files pass 0.
        /// </summary>
        public OpenHyperLinkActionInfo() : base("OpenHyperlink", 
                                                (uint) (ActionFlags.LimitedAvailability), 
                                                new ActionParameterInfo("URL or file", 0, 0, 4096), 
                                                new ActionParameterInfo("Bookmark", 0, 0, 8)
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
            ISystemObject sysObject = runtime.RuntimeEnvironment.Globals.SystemObject();
            Value url = runtime.CalculateText(action.Parameters[0].Value, 0);
            // The bookmark is evaluated and passed even when empty, and no blank check is made on
            // the URL either.
            Value bookmark = runtime.CalculateText(action.Parameters[1].Value, 1);

            try
            {
                sysObject.OpenHyperlink(url, bookmark);
            }
            catch (System.Exception exception)
            {
                throw new ActionException(RuntimeErrors.CallToComponentFailed, exception.InnerException, exception.Message);
            }
        }
    }
}
