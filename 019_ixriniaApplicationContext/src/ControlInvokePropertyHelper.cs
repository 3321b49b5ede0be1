/*
 * Resolves a property for Screen targets by looking up the Member on the screen's Controls through
 * the meta info, and returns the lookup status with the value.
 */
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    public class ControlInvokePropertyHelper : InvokePropertyHelper
    {
        public ControlInvokePropertyHelper(PropertyMetaInfo propertyMetaInfo) : base(propertyMetaInfo) { }

        protected override ReturnValue InternalGetProperty(object target, int[] index)
        {
            if (target is Screen screen)
            {
                var status = ObjectMetaInfo.TryGetProperty(screen.Controls, Member, index, out var value);
                return new ReturnValue(status, value);
            }

            // Any target that is not a Screen reports failure with a null value.
            return new ReturnValue(false, null);
        }
    }
}
