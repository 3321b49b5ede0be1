using System.Collections.Generic;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    /// <summary>
    /// Collection of group buttons for smart navigation bar
    /// </summary>
    public interface ISmartNavGroupCollection : IReadOnlyList<ISmartNavGroupField>, IMove
    {
        /// <summary>
        /// Adds a new field to the Collection
        /// </summary>
        /// <param name="name">Unique name to apply to the control</param>
        /// <param name="text">Initial text to apply to the control</param>
        /// <param name="id">Optional id to apply to the control</param>
        /// <returns>An AbstractField derived field type</returns>
        ISmartNavGroupField Add(string name, string text, int? id = null);
        /// <summary>
        /// Removes a field from the Collection
        /// </summary>
        /// <param name="field">Field to remove from the Collection</param>
        void Remove(ISmartNavGroupField field);
        /// <summary>
        /// Moves a field element to a new position
        /// </summary>
        /// <param name="field">Field element to reorder</param>
        /// <param name="newIndex">New index for the field</param>
        void Reorder(ISmartNavGroupField field, int newIndex);
    }
}
