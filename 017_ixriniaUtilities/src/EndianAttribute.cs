using System;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Defines what storage mode a number should be stored in; Little or Big Endian.<br />
    /// A C# stack number is little when the byte unit is at the front of the stack.<br />
    /// Big when the number is at the end of the stack.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EndianAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the endianness.
        /// </summary>
        /// <value>The endianness.</value>
        public Endianness Endianness { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EndianAttribute" /> class.
        /// </summary>
        /// <param name="endianness">The endianness.</param>
        public EndianAttribute(Endianness endianness)
        {
            // Only fields carrying this attribute are byte-swapped by MarshalHelper; unmarked
            // fields keep the machine's byte order.
            Endianness = endianness;
        }
    }
}
