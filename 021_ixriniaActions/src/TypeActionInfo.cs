/*
 * Implements the Type action, which defines a user type in the runtime environment from a name and
 * an element definition. Both must be non-blank.
 */
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;


namespace ixrinia.Actions
{
  [NewlookAction]
  public class TypeActionInfo: ActionInfo
  {
    public TypeActionInfo(): base("Type",
      0,
      new ActionParameterInfo("Name", ParameterUsage.Input, 0, Capabilities.None),
      new ActionParameterInfo("Elements", ParameterUsage.Input, 0, Capabilities.None))
    {
    }

    public override void InitialiseParameters(ixrinia.Runtime.Action action)
    {
      action.Parameters[0].Value = "";
      action.Parameters[1].Value = "";
    }

    public override void Execute(MacroRuntime runtime, Macro macro, ixrinia.Runtime.Action action)
    {
      // The type name is evaluated as text, so it can come from an expression.
      var type = runtime.CalculateText(action.Parameters[0].Value, 0);
      if (type.IsBlank)
      {
        throw new ActionException(RuntimeErrors.TYPENAME_NEEDED);
      }
      // Elements is taken literally as a Value, not evaluated, and is handed to UserTypes.Define
      // unchanged.
      var fields = Value.From(action.Parameters[1].Value);
      if (fields.IsBlank)
      {
        throw new ActionException(RuntimeErrors.TYPEDEF_NEEDED);
      }
      runtime.RuntimeEnvironment.UserTypes.Define(type, fields);
    }
  }
}
