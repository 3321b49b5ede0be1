/*
 * Disconnects the application's session. The single parameter, defaulting to DiscDisplay, is
 * evaluated as an expression, cast to int and converted by ValueConverter into a DisconnectOption,
 * which is passed to the application object's Disconnect.
 */
namespace ixrinia.Actions;

using ixrinia.ApplicationContext;
using ixrinia.Objects;

using N = ixrinia.Runtime;

[NewlookAction]
public class Disconnect : N::ActionInfo
{
    public override void Execute(N::MacroRuntime runtime, N::Macro macro, N::Action action)
    {
        var option = runtime.CalculateExpression(action.Parameters[0].Value, 0);
        IApplicationObject applicationObject = runtime.RuntimeEnvironment.Globals.AppObject();
        // The evaluated Value must convert to int, and ToEnum then maps that number to a
        // DisconnectOption.
        int optionValue = (int)option;
        applicationObject.Disconnect(N::ValueConverter.ToEnum<DisconnectOption>(optionValue));
    }

    public override void InitialiseParameters(N::Action action)
    {
        action.Parameters[0].Value = "DiscDisplay";
    }

    public Disconnect()
        : base(
            "Disconnect",
            0,
            new N::ActionParameterInfo("Disconnect Session", 0, 0, N::ActionParameterType.Expression | N::ActionParameterType.NoRedirectA, "@Disconnect"))
    {
    }
}
