/*
 * Callback signature reporting a property's old and new values and reset flag.
 */
using System;

namespace ixrinia.Designer
{
    public delegate void ValueChangedDelegate(object @object, String propertyName, Object oldValue, Object newValue, bool wasReset);
}
