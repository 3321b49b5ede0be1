/*
 * Tags a class or property with one SupportedProduct value, set once by the constructor and read
 * through Product.
 */
using System;

namespace ixrinia.Objects
{
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
   public class SupportedProductAttribute : Attribute
   {
      public SupportedProductAttribute(SupportedProduct product)
      {
         this.Product = product;
      }

      public SupportedProduct Product
      {
         get;
      }
   }
}
