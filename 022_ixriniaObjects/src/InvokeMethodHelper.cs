/*
 * Calls a named method on a target through an IDispatcher. InvokeMethod hands a shared static
 * delegate plus this helper to the dispatcher. The delegate calls back into the virtual
 * InternalInvokeMethod, which looks the method up again by name for the target and runs it through
 * MethodMetaInfo.Invoke, so subclasses can override how the call is made.
 */
using ixrinia.Resources;
using ixrinia.Utilities;
using System;
using System.Reflection;
using System.Windows.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;
namespace ixrinia.Objects
{
    public class InvokeMethodHelper : InvokeHelperBase, IInvokeMethodHelper
    {
        public InvokeMethodHelper(MethodMetaInfo methodMetaInfo)
        {
            Method = methodMetaInfo;
        }
        public MethodMetaInfo Method { get; }
        public override string Member { get { return Method.Name; } }
        public bool IsByRef(int paramIndex)
        {
            // Positions past the declared parameters count as by-reference, so with two declared
            // parameters index 5 gives true. Parameters comes from the overload with the most
            // parameters.
            return paramIndex >= Method.Parameters.Length || Method.Parameters[paramIndex].ParameterType.IsByRef;
        }
        public bool InvokeMethod(IDispatcher dispatcher, object target, object[] args, out object value)
        {
            ReturnValue result = (ReturnValue)dispatcher.DispatchIfNecessary(InvokeDelegate, DispatcherPriority.Normal, this, target, args);
            value = result.Value;
            return result.Result;
        }
        protected delegate ReturnValue InvokeMethodDelegate(InvokeMethodHelper helper, object target, object[] args);
        protected static ReturnValue RedirectInvokeMethod(InvokeMethodHelper helper, object target, object[] args)
        {
            return helper.InternalInvokeMethod(target, args);
        }
        protected virtual ReturnValue InternalInvokeMethod(object target, object[] args)
        {
            // The method is resolved from the target's registry entry at call time by Member, not
            // from the stored Method. A name the target lacks gives a false result instead of an
            // exception.
            var metaInfoAccessor = ObjectMetaInfoRegistry.Get(target);
            MethodMetaInfo methodMetaInfo = metaInfoAccessor.FindMethodInfo(Member);
            if (methodMetaInfo == null)
            {
                return (new ReturnValue(false, null));
            }
            return (new ReturnValue(true,methodMetaInfo.Invoke(target, args)));
        }
        private static Delegate InvokeDelegate
        {
            get
            {
                // Built once by reflection and cached in a static field, so all helpers share one
                // delegate.
                if (s_InvokeMethodDelegate == null)
                {
                    MethodInfo del = typeof(InvokeMethodHelper).GetMethod("RedirectInvokeMethod", BindingFlags.Static | BindingFlags.NonPublic);
                    s_InvokeMethodDelegate = Delegate.CreateDelegate(typeof(InvokeMethodDelegate), del);
                }
                return s_InvokeMethodDelegate;
            }
        }
        private static Delegate s_InvokeMethodDelegate;
    }
}
