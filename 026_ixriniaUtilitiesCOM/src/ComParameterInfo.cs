/*
 * A mutable ParameterInfo for COM parameters. Its read-only reflection properties return backing
 * fields that callers fill through the Set and Apply methods after construction, as ComMemberInfo
 * does while decoding a function descriptor.
 */
using System;
using System.Reflection;

namespace ixrinia.Utilities.COM
{
    /// <summary>
    /// Describes the parameters of a member.
    /// </summary>
    public class ComParameterInfo : ParameterInfo
    {
        /// <summary>
        /// The name stays null unless SetName is called. ComMemberInfo sets the type, default value
        /// and attributes, but not the name.
        /// </summary>
        string m_Name;
        Type m_ParameterType;
        object m_DefaultValue;
        ParameterAttributes m_ParameterAttributes;

        public ComParameterInfo() : base()
        {
        }

        public System.Runtime.InteropServices.VarEnum ComType { get; set; }

        public override object DefaultValue
        {
            get
            {
                return m_DefaultValue;
            }
        }

        public void SetDefaultValue(object value)
        {
            this.m_DefaultValue = value;
        }

        public override string Name
        {
            get
            {
                return m_Name;
            }
        }

        public void SetName(string value)
        {
            this.m_Name = value;
        }

        public override ParameterAttributes Attributes
        {
            get
            {
                return m_ParameterAttributes;
            }
        }

        /// <summary>
        /// Applies the parameter attributes.
        /// </summary>
        /// <param name="value">The value.</param>
        public void ApplyParameterAttributes(ParameterAttributes value)
        {
            // Flags accumulate with OR, so calling this with Optional and then with In keeps both
            // flags.
            m_ParameterAttributes |= value;
        }

        public override Type ParameterType
        {
            get
            {
                return m_ParameterType;
            }
        }

        public void SetParameterType(Type value)
        {
            this.m_ParameterType = value;
        }
    }
}
