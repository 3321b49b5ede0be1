namespace ixrinia.Utilities
{
    /// <summary>
    /// A class that contains a value and a description of that value.
    /// <remarks>Used in multi-select list box editor</remarks>
    /// </summary>
    public class ValueDescription
    {
        /// <summary>
        /// Gets value
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Gets or sets present descrption
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Initializes a new instance of the ValueDescription class.
        /// </summary>
        /// <param name="value">present value</param>
        /// <param name="desc">present description</param>
        public ValueDescription(string value, string desc = "")
        {
            Value = value;
            Description = desc;
        }

        /// <summary>
        /// returns the value as a string
        /// </summary>
        /// <returns>value as a string</returns>
        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// Gets the hash code of the value and description.
        /// </summary>
        /// <returns> the hash code of the value and description</returns>
        public override int GetHashCode()
        {
            // Value and Description must not be null or this throws; equal objects give equal
            // hashes because both fields are used.
            return Value.GetHashCode() ^ Description.GetHashCode();
        }

        /// <summary>
        /// Returns whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The specified obj.</param>
        /// <returns>
        /// <c>true</c> if the specified object is equal to this instance; otherwise,
        /// <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Object reference equality, since == on object is not overloaded here.
            if (this == obj)
            {
                return true;
            }

            if (!(obj is ValueDescription))
            {
                return false;
            }

            ValueDescription ia = (ValueDescription)obj;
            // Both strings must match ordinally, so the same value with another description is a
            // different item.
            return Value == ia.Value && Description == ia.Description;
        }
    }
}
