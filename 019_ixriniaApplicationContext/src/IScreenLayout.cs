using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Delegate for getting the <see cref="PropertyBag"/> for <see cref="Screen"/>, <see cref="ScreenPart"/>, or <see cref="SearchScreen"/>.
    /// </summary>
    /// <returns>A <see cref="PropertyBag"/></returns>
    public delegate PropertyBag GetPropertyBagDelegate();
}
