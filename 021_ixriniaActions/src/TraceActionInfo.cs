/*
 * Implements the Trace action, which evaluates a file name and a message as text and passes both
 * to the system object's Trace. Any failure is rethrown as an ActionException coded
 * ERROR_RUNNING_EXE.
 */
using System;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
  [NewlookAction]
  public class TraceActionInfo: ActionInfo
  {
    public TraceActionInfo() : base("Trace",
      0,
      new ActionParameterInfo("File", ParameterUsage.Input, 0, 0x2008),
      new ActionParameterInfo("Message", ParameterUsage.Input, 0, 0x2000))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
      action.Parameters[1].Value = "";
    }

    public override void Execute(MacroRuntime runtime, Macro macro,  ixrinia.Runtime.Action action)
    {
      ISystemObject sysObject = runtime.RuntimeEnvironment.Globals.SystemObject();
      var traceFile = runtime.CalculateText(action.Parameters[0].Value, 0);
      var traceMessage = runtime.CalculateText(action.Parameters[1].Value, 1);
      try
      {
        sysObject.Trace(traceFile, traceMessage);
      }
      catch (Exception genExcep)
      {

        // This passes the caught exception's InnerException, not the exception itself, together
        // with the caught exception's message.
        throw new ActionException(Resources.RuntimeErrors.ERROR_RUNNING_EXE, genExcep.InnerException, genExcep.Message);
      }
    }
  }
}
