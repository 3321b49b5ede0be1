/*
 * Implements the OpenHelp action. It evaluates the help file as text and the command and value as
 * expressions. It rejects any command other than four help constants and passes the three values
 * to the system object's OpenHelp.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class OpenHelpActionInfo : ActionInfo
    {
        public OpenHelpActionInfo() : base("OpenHelp", 
            0, 
            new ActionParameterInfo("Help file", 0, 0, 4096), 
            new ActionParameterInfo("Command", 0, 0, 528, "@Help Commands"), 
            new ActionParameterInfo("Value", 0, 0, 8)
            )
        {
        }

        public override void InitialiseParameters(Action action)
        {
            action.Parameters[0].Value = "";

            action.Parameters[1].Value = "HelpContents";

            action.Parameters[2].Value = "";
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            ISystemObject sysObject = runtime.RuntimeEnvironment.Globals.SystemObject();
            Value filename = runtime.CalculateText(action.Parameters[0].Value, 0);
            Value command = runtime.CalculateExpression(action.Parameters[1].Value, 1);
            Value value = runtime.CalculateExpression(action.Parameters[2].Value, 2);

            // Only HelpContents, HelpHelpOnHelp, HelpKey and HelpContextPopup are accepted, and
            // any other command fails before the help system is called. The error argument is the
            // integer value of HelpContents, formatted as a string.
            if ((int) command != (int) Constant.HelpContents 
                && (int) command != (int) Constant.HelpHelpOnHelp 
                && (int) command != (int) Constant.HelpKey
                && (int) command != (int) Constant.HelpContextPopup)
            {
                throw new ActionException(RuntimeErrors.InvalidHelpCommand, System.Convert.ToString((int)Constant.HelpContents));
            }

            try
            {
                sysObject.OpenHelp(filename,command,value);
            }
            catch (System.Exception exception)
            {
                // Failures from OpenHelp become OpenHelpFailed, with the caught exception as inner
                // exception and no message argument.
                throw new ActionException(RuntimeErrors.OpenHelpFailed, exception);
            }
        }
    }
}
