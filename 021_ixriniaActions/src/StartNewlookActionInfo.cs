/*
 * Declares the obsolete StartNewLook action, with Options, Show and Instance parameters. The
 * parameters default to empty options, "WinNormal" and an empty instance. Running it always throws
 * ActionNotSupportedException, so the parameters are never read.
 */
using System;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;


namespace ixrinia.Actions
{
  [NewlookAction]
  [NewlookObsolete(true)]
  public class StartNewlookActionInfo: ActionInfo
  {
    public  StartNewlookActionInfo() : base("StartNewLook",
      0,
      new ActionParameterInfo("Options", ParameterUsage.Input, 0, 0x0008),
      new ActionParameterInfo("Show", ParameterUsage.Input, 0, 0x0210, "@Window"),
      new ActionParameterInfo("Instance", ParameterUsage.Input, 0, 0x0209))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
      action.Parameters[1].Value = "WinNormal";
      action.Parameters[2].Value = "";
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      throw new ActionNotSupportedException(action);
    }
  }
}
