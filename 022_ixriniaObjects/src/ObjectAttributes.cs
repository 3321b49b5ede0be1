/*
 * Three marker attributes for classes that hold no data, so only their presence matters. With
 * Inherited = true, a lookup that includes inherited attributes also finds them on subclasses of a
 * marked class.
 */
using System;

namespace ixrinia.Objects
{
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class IsSystemObjectAttribute : Attribute
   {
      public IsSystemObjectAttribute()
      {
      }
   }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class CannotDeleteAttribute : Attribute
   {
      public CannotDeleteAttribute()
      {
      }
   }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class NoCreateAttribute : Attribute
   {
      public NoCreateAttribute()
      {
      }
   }
}
