namespace ixrinia.Fields.Interfaces
{
    using ixrinia.Objects;

    /// <summary>
    /// A delegate that returns the property bag of a field.
    /// </summary>
    public delegate PropertyBag GetPropertyBagDelegate();
}
