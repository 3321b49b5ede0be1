/*
 * Picks an InvokeHelperBase for a member name on a target. Objects that resolve their own members
 * are asked first; otherwise reflection-based metadata yields a property helper or a method
 * helper.
 */
namespace ixrinia.Objects
{
    public class InvokeHelperFactory
    {
        public InvokeHelperFactory()
        {
        }

        /// <summary>
        /// A factory whose helpers run their calls through the given dispatcher.
        /// </summary>
        public InvokeHelperFactory(ixrinia.Utilities.IDispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        /// <summary>
        /// The dispatcher given to the factory; null for the default factory.
        /// </summary>
        public ixrinia.Utilities.IDispatcher Dispatcher { get; }

        /// <summary>
        /// An IObjectAccessor's answer is returned as is, even null, with no fallback. An
        /// IObjectMetaInfoAccessor that cannot resolve the name falls back to the default lookup.
        /// An object implementing both interfaces takes the first case.
        /// </summary>
        public virtual InvokeHelperBase ResolveInvokeHelper(object target, string name)
        {
            InvokeHelperBase helper;
            switch (target)
            {
                case null:
                    return null;
                case IObjectAccessor accessor:
                    return accessor.ResolveInvokeHelper(name);
                case IObjectMetaInfoAccessor accessor:
                    var objectMetaInfo = accessor.ObjectMetaInfo;
                    if (objectMetaInfo.TryResolveInvokeHelper(name, out helper))
                    {
                        return helper;
                    }

                    break;
            }

            return DefaultResolveInvokeHelper(target, name);
        }

        /// <summary>
        /// Properties are checked before methods, so a name matching both gets a property helper.
        /// Null means neither matched.
        /// </summary>
        public static InvokeHelperBase DefaultResolveInvokeHelper(object target, string name)
        {
            PropertyMetaInfo propertyMetaInfo;
            if (ObjectMetaInfo.TryGetPropertyMetaInfo(target, name, out propertyMetaInfo))
            {
                return new InvokePropertyHelper(propertyMetaInfo);
            }

            MethodMetaInfo methodMetaInfo;
            if (ObjectMetaInfo.TryGetMethodMetaInfo(target, name, out methodMetaInfo))
            {
                return new InvokeMethodHelper(methodMetaInfo);
            }

            return null;
        }
    }
}
