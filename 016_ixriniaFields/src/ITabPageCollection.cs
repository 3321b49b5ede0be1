using System.Collections.Generic;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    /// <summary>
    /// Collection of tab page fields
    /// </summary>
    public interface ITabPageCollection : IReadOnlyList<ITabPageField>, IMove
    {
        /// <summary>
        /// Adds a new TabPage field to the Collection
        /// </summary>
        /// <param name="name">Unique name to apply to the field</param>
        /// <param name="text">Initial text to apply to the field</param>
        /// <param name="id">Optional id to apply to the field</param>
        /// <returns>An AbstractField derived field type</returns>
        ITabPageField Add(string name, string text, int? id = null);
        /// <summary>
        /// Removes a TabPage field from the Collection
        /// </summary>
        /// <param name="field">Tab page field to remove from the Collection</param>
        void Remove(ITabPageField field);
        /// <summary>
        /// Moves a TabPage field element to a new position
        /// </summary>
        /// <param name="field">TabPage field element to reorder</param>
        /// <param name="newIndex">New index for the TabPage</param>
        void Reorder(ITabPageField field, int newIndex);
    }
}
