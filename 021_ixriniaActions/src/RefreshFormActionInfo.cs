/*
 * Declares the obsolete RefreshForm action. It takes no parameters and asks the application object
 * to refresh the current form.
 */
using System;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;


namespace ixrinia.Actions
{
  [NewlookActionAttribute]
  [NewlookObsolete(true)]
  public class RefreshFormActionInfo: ActionInfo
  {
    public  RefreshFormActionInfo() : base("RefreshForm", 0)
    {
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      IApplicationObject appObject = runtime.RuntimeEnvironment.Globals.AppObject();
      try
      {
        appObject.RefreshForm();
      }
      catch (Exception genExcep)
      {
        // Any exception is wrapped as ERROR_REFRESHING_FORM, keeping the original as the inner
        // exception and its message as the error argument.
        throw new ActionException(RuntimeErrors.ERROR_REFRESHING_FORM, genExcep, genExcep.Message);
      }
    }

  }
}
