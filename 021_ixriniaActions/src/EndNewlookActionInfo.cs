/*
 * Declares the obsolete EndNewLook action, with an Instance parameter and an End All flag. The
 * parameters default to an empty instance and "No". Running it always throws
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
  public class EndNewlookActionInfo : ActionInfo
  {
    public EndNewlookActionInfo() : base("EndNewLook",
      0,
      new ActionParameterInfo("Instance", ParameterUsage.Input, 0, 0x0208),
      new ActionParameterInfo("End All", ParameterUsage.Input, 0, 0x0220))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
      action.Parameters[1].Value = "No";
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      throw new ActionNotSupportedException(action);
    }
  }
}
