using System;

namespace ixrinia.Objects
{
    /// <summary>
    /// Saves errors that occur if a property value of the wrong type is specified.
    /// </summary>
    public struct TypeExceptionData
    {
        /// <summary>
        /// Saves the exception that occurred.
        /// </summary>
        public Exception exception;
        /// <summary>
        /// Saves the row information of the property in error.
        /// </summary>
        public int Row;
        /// <summary>
        /// Saves the column information of the property in error.
        /// </summary>
        public int Column;
        /// <summary>
        /// Saves the property code of the property in error.
        /// </summary>
        public int PropertyCode;
        /// <summary>
        /// Saves the property type of the property in error.
        /// </summary>
        public int PropertyType;
    }
}
