/*
 * Implements the Wait action, which pauses through the system object for the number of seconds
 * given by the Period expression.
 */
using System;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;


namespace ixrinia.Actions
{
  [NewlookAction]
  public class WaitActionInfo: ActionInfo
  {
    public WaitActionInfo(): base("Wait", 
      0, 
      new ActionParameterInfo("Period", ParameterUsage.Input, 0, 0x0010)
      )
    {
    }
    
    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      // The default period is one second.
      action.Parameters[0].Value = "1";
    }

    public override void Execute(MacroRuntime runtime, Macro macro,  ixrinia.Runtime.Action action)
    {
      ISystemObject sysObject = runtime.RuntimeEnvironment.Globals.SystemObject();
      var nSeconds = runtime.CalculateExpression(action.Parameters[0].Value, 0);
      try
      {
        // Seconds are converted to milliseconds: a Period of 2 gives 2000. The cast to int happens
        // before the multiplication.
        sysObject.Wait((int)nSeconds*1000);
      }
      catch (Exception genExcep)
      {
         // Failures are reported as ERROR_RUNNING_EXE with the caught exception's InnerException
         // and its message.
         throw new ActionException(RuntimeErrors.ERROR_RUNNING_EXE, genExcep.InnerException, genExcep.Message);
      }
    }
  }
}
