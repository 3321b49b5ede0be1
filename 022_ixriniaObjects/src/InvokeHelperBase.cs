/*
 * Base for helpers that reach one named member of a target. Member gives that name, and
 * ReturnValue pairs a success flag with a result that defaults to null.
 */
using ixrinia.Resources;
using System.Linq.Expressions;
namespace ixrinia.Objects
{
    public abstract class InvokeHelperBase
    {
        protected InvokeHelperBase()
        {
        }
        public abstract string Member {get;}
        protected struct ReturnValue
        {
            public readonly bool Result;
            public readonly object Value;
            public ReturnValue(bool result, object value = null)
            {
                Result = result;
                Value = value;
            }
        }
    }
}
