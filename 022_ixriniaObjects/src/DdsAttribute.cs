/*
 * Gives a class a name prefix and, optionally, a default length.
 */
using System;

namespace ixrinia.Objects
{
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class DDSAttribute : Attribute
   {
      public DDSAttribute(string prefix)
      {
         this.NamePrefix = prefix;
      }

      /// <summary>
      /// With the one-argument constructor, DefaultLength keeps its int default of 0.
      /// </summary>
      public DDSAttribute(string prefix, int length)
      {
         this.NamePrefix = prefix;
         this.DefaultLength = length;
      }

      public string NamePrefix
      {
         get; private set;
      }

      public int DefaultLength
      {
         get; private set;
      }
   }
}
