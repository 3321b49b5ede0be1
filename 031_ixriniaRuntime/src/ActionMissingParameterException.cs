/*
 * Carries the index of a missing action parameter, both as the eE_PARAM substitution text and as a
 * number.
 */
using ixrinia.Resources;

namespace ixrinia.Runtime
{
    public class ActionMissingParameterException : ActionException
    {
        private ActionMissingParameterException(int paramIndex)
            : base(RuntimeErrors.eE_PARAM, new string[] { System.Convert.ToString(paramIndex) })
        {
            this.Parameter = paramIndex;
        }

        public int Parameter { get; private set; }
    }
}
