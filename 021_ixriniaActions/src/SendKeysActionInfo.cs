/*
 * Implements the SendKeys action, which sends keystrokes through the system object to the named
 * application. The application name and keystrokes are evaluated as text, blank keystrokes are
 * rejected, and the Wait flag is evaluated as an expression. Exceptions raised while sending are
 * wrapped as ERROR_SENDING_KEYSTROKES.
 */
using System;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
  [NewlookAction]
  public class SendKeysActionInfo : ActionInfo
  {
    public SendKeysActionInfo() : base("SendKeys",
      0x00050000,
      new ActionParameterInfo("Application", ParameterUsage.Input, 0, 0x0008),
      new ActionParameterInfo("Keystrokes", ParameterUsage.Input, 0, 0x1100),
      new ActionParameterInfo("Wait", ParameterUsage.Input, 0, 0x0220))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
      action.Parameters[1].Value = "";
      // Wait defaults to "No", the same default as the other yes/no flags in these actions.
      action.Parameters[2].Value = "No";
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      ISystemObject sysObject = runtime.RuntimeEnvironment.Globals.SystemObject();
      var app = runtime.CalculateText(action.Parameters[0].Value, 0);
      var keys = runtime.CalculateText(action.Parameters[1].Value, 1);
      // The blank check runs before Wait is evaluated, so an empty Keystrokes value fails without
      // evaluating Wait.
      if (keys.IsBlank)
      {
        throw new ActionException(RuntimeErrors.KEYSTROKES_NEEDED);
      }
      var wait = runtime.CalculateExpression(action.Parameters[2].Value, 2);
      try
      {
        // The evaluated Wait value is passed to SendKeys as is.
        sysObject.SendKeys(app, keys, wait);
      }
      catch (Exception genExcep)
      {
        throw new ActionException(RuntimeErrors.ERROR_SENDING_KEYSTROKES, genExcep, genExcep.Message);
      }
    }
  }
}
