/*
 * Creates a macro variable of a named type. Execute evaluates the variable name and the type text
 * and rejects either when blank. It resolves the type first as a built-in type description and,
 * failing that, as a user-defined record type looked up case-insensitively. The resulting fresh
 * value is then added to the runtime's variable manager.
 */
namespace ixrinia.Actions;

using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;

[NewlookAction]
public class DimActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        Dim_Execute(runtime, macro, action);
    }

    private void Dim_Execute(MacroRuntime runtime, Macro _macro, Action action)
    {
        Value varName = runtime.CalculateText(action.Parameters[0].Value, 0);

        if (varName.IsBlank)
        {
            throw new ActionException(RuntimeErrors.DirectiveNoVarname);
        }

        Value varClass = runtime.CalculateText(action.Parameters[1].Value, 1);

        if (varClass.IsBlank)
        {
            throw new ActionException(RuntimeErrors.DirectiveNoType);
        }

        Objects.VRecordDefinition thisusertype = null;
        var vtype = Objects.ValueType.Blank;

        // Example: Type 'customer' with a user type 'Customer' defined fails the built-in parse,
        // FindIgnoreCase finds the record definition, and the new variable becomes a VRecord built
        // from it.
        if (!DataType.TryConvertFromDescription((string)varClass, out vtype))
        {
            var vartype = (string)varClass;
            thisusertype = runtime.RuntimeEnvironment.UserTypes.FindIgnoreCase(vartype);

            if (thisusertype != null)
                vtype = Objects.ValueType.VRecord;
        }

        if (vtype == Objects.ValueType.Blank)
        {
            throw new ActionException(RuntimeErrors.DirectiveTypeInvalid, (string)varClass);
        }

        Value newvar;

        if (vtype == Objects.ValueType.VRecord)
        {
            newvar = Value.From(new Objects.VRecord(thisusertype));
        }
        else
        {
            newvar = Value.From(vtype);
        }

        // Any exception from Add is rewrapped as MacroGeneralError with the original inside, so
        // callers only ever see an ActionException from this step.
        try
        {
            runtime.RuntimeEnvironment.VariableManager.Add((string)varName, newvar);
        }
        catch (System.Exception ex)
        {
            throw new ActionException(RuntimeErrors.MacroGeneralError, ex);
        }
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
    }

    public DimActionInfo()
        : base(
            "Dim",
            0,
            new ActionParameterInfo("Variable", 0, 0, ActionParameterType.Expression),
            new ActionParameterInfo("Type", 0, 0, ActionParameterType.Expression))
    {
    }
}
