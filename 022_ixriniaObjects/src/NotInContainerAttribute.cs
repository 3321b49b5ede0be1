/*
 * Marks classes with a parameterless attribute that derived classes also inherit.
 */
using System;

namespace ixrinia.Objects
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class NotInContainerAttribute : Attribute
    {
        public NotInContainerAttribute()
        {

        }
    }
}
