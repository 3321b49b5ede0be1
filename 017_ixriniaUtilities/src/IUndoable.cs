namespace ixrinia.Utilities;

/// <summary>
/// Represents an undoable item.
/// </summary>
public interface IUndoable
{
    /// <summary>
    /// A human-readable description of this undo/redo operation.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Returns whether this is a selection. For example if the undoable
    /// encapsulates the concept of selection, this property must be set to true.
    /// </summary>
    bool IsSelection { get; }

    /// <summary>
    /// Undoes this operation.
    /// </summary>
    /// <returns>Returns whether it succeeded.</returns>
    bool Undo();

    /// <summary>
    /// Redoes this operation.
    /// </summary>
    /// <returns>Returns whether it succeeded.</returns>
    bool Redo();
}
