using System;

namespace ixrinia.Attributes
{
    /// <summary>
    /// Marks a view model property that the control's template binds to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class BindableAttribute : Attribute
    {
    }
}
