namespace ixrinia.Objects
{
    /// <summary>
    /// Sets the delegate that will be called when setting a property.
    /// </summary>
    /// <param name="propertyMetaInfo">Property meta information.</param>
    /// <param name="instance">Instance on which the property is to be set.</param>
    /// <param name="value">Property value to be set.</param>
    public delegate void SetValueDelegate(PropertyMetaInfo propertyMetaInfo, object instance, object value);
}
