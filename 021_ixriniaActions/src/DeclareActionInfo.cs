/*
 * Registers an external library procedure with the application's library table. Execute checks
 * that the licence allows DLL support and evaluates the library, procedure and alias texts. It
 * turns the optional Returns description into a ValueType, then passes these together with the raw
 * Arguments text to DeclareProcedure.
 */
namespace ixrinia.Actions;

using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using global::ixrinia.Runtime;
using ixrinia.Utilities;

using ValueType = Objects.ValueType;

[NewlookAction]
public class DeclareActionInfo : ActionInfo
{
    public override void Execute(MacroRuntime runtime, Macro macro, Action action)
    {
        var returnValueDataType = ValueType.Blank;

        ThrowWhenLicenseExpiredOrFeatureNotSupported(license => license.IsDLLSupportAllowed);

        Value libraryName = runtime.CalculateText(action.Parameters[0].Value, 0);
        Value procedureName = runtime.CalculateText(action.Parameters[1].Value, 1);
        Value source = runtime.CalculateText(action.Parameters[2].Value, 2);

        // A blank Returns leaves the return type Blank. A non-blank one must parse as a type
        // description, or the action fails with DirectiveInvalidParameter carrying 4, which
        // matches Returns' place as the fourth parameter.
        if (!action.Parameters[3].Value.IsBlank())
        {
            var type = ValueType.Blank;
            if (DataType.TryConvertFromDescription(action.Parameters[3].Value, out type))
            {
                returnValueDataType = type;
            }
            else
            {
                throw new ActionException(RuntimeErrors.DirectiveInvalidParameter, System.Convert.ToString(4));
            }
        }

        // Arguments is passed as stored, without CalculateText, unlike the three texts above. The
        // runtime environment must be an IApplicationRuntimeEnvironment, because the hard cast in
        // the next statement throws otherwise.
        var arguments = action.Parameters[4].Value;

        ((IApplicationRuntimeEnvironment)runtime.RuntimeEnvironment).Libraries.DeclareProcedure((string)libraryName, (string)procedureName, (string)source, (int)returnValueDataType, arguments);
    }

    public override void InitialiseParameters(Action action)
    {
        action.Parameters[0].Value = string.Empty;
        action.Parameters[1].Value = string.Empty;
        action.Parameters[2].Value = string.Empty;
        action.Parameters[3].Value = string.Empty;
        action.Parameters[4].Value = string.Empty;
    }

    public DeclareActionInfo()
        : base(
            "Declare",
            0,
            new ActionParameterInfo("Library", 0, 0, ActionParameterType.RedirectA),
            new ActionParameterInfo("Procedure", 0, 0, ActionParameterType.None),
            new ActionParameterInfo("Alias", 0, 0, ActionParameterType.ComputedText),
            new ActionParameterInfo("Returns", 0, 0, ActionParameterType.Expression | ActionParameterType.NoRedirectA, "Byte;Boolean;Integer;Char;Long;Single;Double;String;WString"),
            new ActionParameterInfo("Arguments", 0, 0, ActionParameterType.ComputedText))
    {
    }
}
