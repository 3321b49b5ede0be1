/*
 * Tags a class or property with the SupportedProduct it applies to; the value is set once by the
 * constructor.
 */
using System;

namespace ixrinia.Utilities
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SupportedProductAttribute : Attribute
    {
        public SupportedProduct Product { get; private set; }
        public SupportedProductAttribute(SupportedProduct product)
        {
            this.Product = product;
        }
    }
}
