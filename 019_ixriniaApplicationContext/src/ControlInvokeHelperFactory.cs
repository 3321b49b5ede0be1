using ixrinia.Objects;

using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Represents a factory for invoke helpers that provide access to <see cref="Control"/> objects.
    /// </summary>
    public class ControlInvokeHelperFactory : InvokeHelperFactory
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ControlInvokeHelperFactory"/> class.
        /// </summary>
        /// <param name="dispatcher"></param>
        public ControlInvokeHelperFactory( IDispatcher dispatcher ) :
            base( dispatcher )
        {
        }

        /// <summary>
        /// Resolves an invoke helper for the specified target and member.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        public override InvokeHelperBase ResolveInvokeHelper( object target, string member )
        {
            // For a screen, members that name one of its controls resolve to a control property
            // helper before any other lookup.
            if ( target is Screen screen )
            {
                if ( ObjectMetaInfo.TryGetPropertyMetaInfo( screen.Controls, member, out PropertyMetaInfo propertyMetaInfo ) )
                {
                    return new ControlInvokePropertyHelper(propertyMetaInfo);
                }

                // No matching control, so fall back to the base resolution for the screen itself.
                return base.ResolveInvokeHelper( screen, member );
            }
            return base.ResolveInvokeHelper( target, member );
        }

    }
}
