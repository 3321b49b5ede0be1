/*
 * Reports an action that cannot be executed, keeping its name both as the error's substitution
 * argument and in ActionName.
 */
using ixrinia.Resources;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Thrown when attempting to execute an action that is not supported.
    /// </summary>
    public class ActionNotSupportedException : ActionException
    {
        public string ActionName { get; }

        public ActionNotSupportedException(string actionName)
            : base(RuntimeErrors.eE_ACTION_NOT_SUPPORTED, new string[] { actionName })
        {
            ActionName = actionName;
        }

        /// <summary>
        /// Uses "unknown" when the action or its info is null, so building the message cannot fail
        /// on a null reference.
        /// </summary>
        public ActionNotSupportedException(Action action)
            : base(RuntimeErrors.eE_ACTION_NOT_SUPPORTED, new string[] { action?.Info?.Name ?? "unknown" })
        {
            ActionName = action?.Info?.Name ?? "unknown";
        }
    }
}
