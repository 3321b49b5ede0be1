using System;

namespace ixrinia.Attributes
{
    /// <summary>
    /// Marks a view model method that a script may call on the control, under DefaultName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class CallableAttribute : Attribute
    {
        /// <summary>
        /// What the method does, as shown to the script writer.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The name scripts call the method by.
        /// </summary>
        public string DefaultName { get; set; }

        /// <summary>
        /// The kind of object the method returns, if any.
        /// </summary>
        public string Returns { get; set; }
    }
}
