/*
 * Implements two actions on the application object's file. OpenFile evaluates a filename as text
 * and a connection option as an expression (default ConnTerminate), then passes both to the
 * application's OpenFile. CloseFile takes no parameters and calls CloseFile. Both turn any
 * exception into CallToComponentFailed.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    [NewlookAction]
    public class OpenFileActionInfo : ActionInfo
    {
        public OpenFileActionInfo() : base("OpenFile", 
            0,
            new ActionParameterInfo("Filename", 0, 0, 4096),
            new ActionParameterInfo("Already Connected", 0, 0, 528, "@Connect"))
        {
        }

        public override void InitialiseParameters(Action action)
        {
            // No filename chosen.
            action.Parameters[0].Value = "";

            // Terminate connection.
            action.Parameters[1].Value = "ConnTerminate";
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
	        IApplicationObject app = runtime.RuntimeEnvironment.Globals.AppObject();
            Value filename = runtime.CalculateText(action.Parameters[0].Value, 0);
            // The option is evaluated as an expression, so a stored name such as ConnTerminate is
            // resolved to its value before the call.
            Value existingConnection = runtime.CalculateExpression(action.Parameters[1].Value, 1);
            
            try
            {
                app.OpenFile(filename, existingConnection);
            }
            catch (System.Exception exception)
            {
                // The caught exception itself becomes the inner exception here, whereas CloseFile
                // passes on the caught exception's InnerException.
                throw new ActionException(RuntimeErrors.CallToComponentFailed, exception, exception.Message);
            }
        }
    }

    [NewlookAction]
    public class CloseFileActionInfo : ActionInfo
    {
        /// <summary>
        /// Declared with no parameter infos, and Execute reads nothing from action.Parameters.
        /// </summary>
        public CloseFileActionInfo() : base("CloseFile", 0)
        {
        }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            IApplicationObject app = runtime.RuntimeEnvironment.Globals.AppObject();

            try
            {
                app.CloseFile();
            }
            catch (System.Exception exception)
            {
                throw new ActionException(RuntimeErrors.CallToComponentFailed, exception.InnerException, exception.Message);
            }
        } 
    }
}
