using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using ixrinia.Objects;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Responsible for managed scope variables
    /// </summary>
    public interface IVariableManager : IEnumerable<Variable>, INotifyCollectionChanged, IDisposable
    {
        event VariableSetHandler VariableSet;

        /// <summary>
        /// Variables can be reached by position or by name.
        /// </summary>
        Variable this[int index] { get; }

        Variable this[string name] { get; }

        /// <summary>
        /// The second overload also sets the starting value.
        /// </summary>
        Variable Add(string name);

        Variable Add(string name, Value value);

        Variable Find(string name);

        int Count { get; }

        /// <summary>
        /// Removes a variable with the specified name. If there is no variable with that name then it does nothing
        /// </summary>
        /// <param name="name">The name of variable</param>
        void Remove(string name);

        void Clear();
    }
}
