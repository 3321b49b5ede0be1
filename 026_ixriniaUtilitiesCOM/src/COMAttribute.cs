using System;
using System.Runtime.InteropServices;

namespace ixrinia.Utilities.COM
{
    /// <summary>
    /// Informs usages of IDispatch object about type and identifier
    /// These values are used by IDispatch objects like Microsoft Access
    /// to decide whether QueryInterface or native VARIANT is to be used for type determination
    /// </summary>
    [AttributeUsage(AttributeTargets.Property,AllowMultiple=false, Inherited=true)]
    public class COMAttribute : Attribute
    {
        /// <summary>
        /// VARIANT type a caller should use for this property, rather than relying on the
        /// property's runtime value.
        /// </summary>
        public VarEnum VariantType
        {
            get;
        }

        /// <summary>
        /// Dispatch identifier the property is exposed under through IDispatch.
        /// </summary>
        public int DispId
        {
            get;
        }

        /// <summary>
        /// Both values are fixed at construction; the attribute is read-only afterwards.
        /// </summary>
        public COMAttribute(
            VarEnum variantType,
            int dispId)
        {
            this.VariantType = variantType;
            this.DispId = dispId;
        }
    }
}
