/*
 * Declares a one-parameter action whose Execute always throws an ActionNotSupportedException
 * carrying the name held in its ActionName parameter.
 */
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime.Actions
{
    /// <summary>
    /// Unsupported action class - used to indicate an action is not supported.
    /// </summary>
    [NewlookAction]
    public class UnSupportedAction : ActionInfo
    {
        private static readonly ActionParameterInfo[] Parameters =
        {
            new ActionParameterInfo(
                "ActionName", 0, 0, (uint)ActionParameterFlags.In)
        };

        public const string UnsupportedName = "Unsupported";
        public UnSupportedAction() : base(UnsupportedName, 0, Parameters) { }

        public override void Execute(MacroRuntime runtime, Macro macro, Action action)
        {
            // The exception text is read through the UnsupportedActionParameter.ACTIONNAME index,
            // so that index must point at the ActionName slot, which is declared first in
            // Parameters.
            throw new ActionNotSupportedException(action.Parameters[(int)UnsupportedActionParameter.ACTIONNAME].Value);
        }
    }
}
