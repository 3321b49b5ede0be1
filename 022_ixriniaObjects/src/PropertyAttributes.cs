/*
 * Two data-free marker attributes for properties; with Inherited = true, inherited lookups also
 * find them on overriding properties.
 */
using System;

namespace ixrinia.Objects
{
   [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
   public class DontSaveAttribute : Attribute
   {
      public DontSaveAttribute()
      {
      }
   }

   [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
   public class AdvancedAttribute : Attribute
   {
      public AdvancedAttribute()
      {
      }
   }
}
