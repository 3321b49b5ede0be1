/*
 * Implements the RunApp action, which starts an external program through the system object. The
 * target, parameters and start-in folder are evaluated as text, and the window style is evaluated
 * as an expression and passed as an integer. Any failure while launching is wrapped as
 * ERROR_RUNNING_EXE.
 */
using System;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Runtime;


namespace ixrinia.Actions
{
  [NewlookAction]
  public class RunAppActionInfo: ActionInfo
  {
    public RunAppActionInfo(): base("RunApp",
      0x00040000,
      new ActionParameterInfo("Target", ParameterUsage.Input, 0, 0x1000),
      new ActionParameterInfo("Parameters", ParameterUsage.Input, 0, 0x0008),
      new ActionParameterInfo("Start In", ParameterUsage.Input, 0, 0x0008),
      new ActionParameterInfo("Show", ParameterUsage.Input, 0, 0x0210,
        "@Window"))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
      action.Parameters[1].Value = "";
      action.Parameters[2].Value = "";
      // "WinNormal" is an entry from the "@Window" list that the Show parameter offers.
      action.Parameters[3].Value = "WinNormal";
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      ISystemObject sysObject = runtime.RuntimeEnvironment.Globals.SystemObject();
      var target = runtime.CalculateText(action.Parameters[0].Value, 0);
      var parms = runtime.CalculateText(action.Parameters[1].Value, 1);
      var dir = runtime.CalculateText(action.Parameters[2].Value, 2);
      // Show is evaluated as an expression, not as text, so that its value can be cast to the
      // integer window style.
      var show = runtime.CalculateExpression(action.Parameters[3].Value, 3);

      try
      {
        sysObject.RunApp(target, parms, dir, (int)show);
      }
      catch (Exception genExcep)
      {
        // The original exception is kept as the inner exception, and its message is passed as the
        // error argument.
        throw new ActionException(Resources.RuntimeErrors.ERROR_RUNNING_EXE, genExcep, genExcep.Message);
      }
    }
  }
}
