/*
 * Gets and sets a named property on a target, optionally through integer indexes, by routing each
 * call through an IDispatcher. GetProperty and SetProperty pass a shared static delegate together
 * with this helper. The delegate calls the virtual InternalGetProperty or InternalSetProperty,
 * which reach the target through ObjectMetaInfo by the property's name. Subclasses can change how
 * access works by overriding those two methods while keeping the dispatch path.
 */
using ixrinia.Resources;
using ixrinia.Utilities;
using System;
using System.Reflection;
using System.Windows.Threading;
namespace ixrinia.Objects
{
    public class InvokePropertyHelper : InvokeHelperBase, IInvokePropertyHelper
    {
        public InvokePropertyHelper(PropertyMetaInfo propertyMetaInfo)
        {
            Property = propertyMetaInfo;
        }
        public PropertyMetaInfo Property { get; }
        public override string Member { get { return Property.Name; } }
        protected delegate ReturnValue GetPropertyDelegate(InvokePropertyHelper helper, object target, int[] index);
        public bool GetProperty(IDispatcher dispatcher, object target, int[] index, out object value)
        {
            // A null result from the dispatcher is reported as a failed get with a null value
            // instead of being cast. Otherwise the boxed ReturnValue is unpacked into the flag and
            // value.
            object dispatchResult = dispatcher.DispatchIfNecessary(GetDelegate, DispatcherPriority.Normal, this, target, index);
            if (dispatchResult == null)
            {
                value = null;
                return false;
            }
            ReturnValue result = (ReturnValue)dispatchResult;
            value = result.Value;
            return result.Result;
        }
        protected static ReturnValue RedirectGetProperty(InvokePropertyHelper helper, object target, int[] index)
        {
            return helper.InternalGetProperty(target, index);
        }
        protected virtual ReturnValue InternalGetProperty(object target, int[] index)
        {
            bool result = false;
            object value = null;
            // A null index selects the plain property read. Any array, even an empty one, goes to
            // the indexed overload.
            if (index != null)
            {
                result = ObjectMetaInfo.TryGetProperty(target, Member, index, out value);
            }
            else
            {
                result = ObjectMetaInfo.TryGetProperty(target, Member, out value);
            }
            return (new ReturnValue(result, value));
        }
        protected delegate void SetPropertyDelegate(InvokePropertyHelper helper, object target, int[] index, object value);
        public void SetProperty(IDispatcher dispatcher, object target, int[] index, object value)
        {
            // Nothing is returned here, and the dispatcher's result is discarded.
            dispatcher.DispatchIfNecessary(SetDelegate, DispatcherPriority.Normal, this, target, index, value);
        }
        protected static void RedirectSetProperty(InvokePropertyHelper helper, object target, int[] index, object value)
        {
            helper.InternalSetProperty(target, index, value);
        }
        protected virtual void InternalSetProperty(object target, int[] index, object value)
        {
            object outValue;
            // Convert the value to the correct type.
            if (!Value.Converter.TryConvert(value, Property.PropertyType, out outValue))
            {
                // If conversion to the property type fails, the original value is passed on
                // unchanged.
                outValue = value;
            }
            if (index != null)
            {
                ObjectMetaInfo.SetProperty(target, Property.Name, index, outValue);
            }
            else
            {
                ObjectMetaInfo.SetProperty(target, Property.Name, outValue);
            }
        }
        /// <summary>
        /// Both delegates are built lazily by reflection over the non-public static redirect
        /// methods and cached in static fields shared by every instance.
        /// </summary>
        static private Delegate GetDelegate
        {
            get
            {
                if (s_GetPropertyDelegate == null)
                {
                    MethodInfo del = typeof(InvokePropertyHelper).GetMethod("RedirectGetProperty", BindingFlags.Static | BindingFlags.NonPublic);
                    s_GetPropertyDelegate = Delegate.CreateDelegate(typeof(GetPropertyDelegate), del);
                }
                return s_GetPropertyDelegate;
            }
        }
        static private Delegate SetDelegate
        {
            get
            {
                if (s_SetPropertyDelegate == null)
                {
                    MethodInfo del = typeof(InvokePropertyHelper).GetMethod("RedirectSetProperty", BindingFlags.Static | BindingFlags.NonPublic);
                    s_SetPropertyDelegate = Delegate.CreateDelegate(typeof(SetPropertyDelegate), del);
                }
                return s_SetPropertyDelegate;
            }
        }
        private static Delegate s_GetPropertyDelegate;
        private static Delegate s_SetPropertyDelegate;
    }
}
