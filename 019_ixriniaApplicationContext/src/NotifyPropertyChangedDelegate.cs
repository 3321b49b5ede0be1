using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Delegate for notifying the <see cref="DisplayManager"/> about property changes.
    /// </summary>
    public delegate void NotifyPropertyChangedDelegate( string propertyName );
}
