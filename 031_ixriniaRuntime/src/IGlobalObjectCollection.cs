using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Collection of global objects
    /// </summary>
    public interface IGlobalObjectCollection : IEnumerable, IDisposable, INotifyCollectionChanged
    {
        /// <summary>
        /// Gets a readonly collection of objects.
        /// </summary>
        ReadOnlyCollection<object> Globals { get; }

        /// <summary>
        /// Gets the count
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a global object by its name
        /// </summary>
        /// <param name="name">Object name</param>
        /// <returns>The object or null if not found</returns>
        object this[string name] { get; }

        /// <summary>
        /// Adds the specified object into this collection.
        /// </summary>
        /// <param name="value">Object value.</param>
        void Add(object value);

        /// <summary>
        /// Adds the specified object into this collection.
        /// </summary>
        /// <param name="value">Object value.</param>
        /// <param name="isSystemObject">If this object is system object or not</param>
        void Add(object value, bool isSystemObject);

        /// <summary>
        /// Removes the specified object from this collection.
        /// </summary>
        /// <param name="value">Object value.</param>
        void Remove(object value);

        /// <summary>
        /// Finds the object by its name
        /// </summary>
        /// <param name="name">Object name to be found</param>
        /// <returns>The object or null</returns>
        object FindObject(string name);

        /// <summary>
        /// Determines the default object.
        /// </summary>
        /// <param name="previousDefaultObject">The previous default object</param>
        /// <returns>The default object or null</returns>
        object DefaultObject(object previousDefaultObject);

        /// <summary>
        /// Executes a function for each object, if the predicate returns false, stop the execution
        /// </summary>
        /// <param name="predicate">The predicate</param>
        void ForEach(Func<object, bool> predicate);
    }
}
