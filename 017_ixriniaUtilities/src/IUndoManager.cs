namespace ixrinia.Utilities;

/// <summary>
/// Provides utility methods to manage undo behavior. 
/// This allows multiple undo contexts (e.g. one for current session,
/// and other for the project)
/// </summary>
public interface IUndoManager
{
    /// <summary>
    /// Returns whether undo is available.
    /// </summary>
    bool CanUndo { get; }

    /// <summary>
    /// Returns whether redo is available.
    /// </summary>
    bool CanRedo { get; }

    /// <summary>
    /// Returns the number of undo operations.
    /// </summary>
    int UndoCount { get; }

    /// <summary>
    /// Returns the number of redo operations.
    /// </summary>
    int RedoCount { get; }

    /// <summary>
    /// Returns the undo descriptions.
    /// </summary>
    IEnumerable<string> UndoDescriptions { get; }

    /// <summary>
    /// Returns the redo descriptions.
    /// </summary>
    IEnumerable<string> RedoDescriptions { get; }

    /// <summary>
    /// Returns whether there are pending commits.
    /// </summary>
    bool IsCommitRequired { get; }

    /// <summary>
    /// Occurs when undo happens, e.g. <see cref="Undo"/> is called,
    /// and then <see cref="Commit"/>.
    /// </summary>
    event EventHandler<EventArgs> UndoOccurred;

    /// <summary>
    /// Occurs when redo happens, e.g. <see cref="Redo"/> is called,
    /// and then <see cref="Commit"/>.
    /// </summary>
    event EventHandler<EventArgs> RedoOccurred;

    /// <summary>
    /// Occurs when an undoable item is added to the undo stack.
    /// </summary>
    event EventHandler<UndoableEventArgs> UndoItemAdded;

    /// <summary>
    /// Returns whether a pending undoable is already in progress.
    /// </summary>
    bool IsInProgress { get; }

    /// <summary>
    /// Adds the specified <paramref name="undoable"/> to the 
    /// pending changes. Any existing Redo changes are cleared.
    /// The consumer must call <see cref="Commit"/> to add to pending changes.
    /// </summary>
    void Add(IUndoable undoable);

    /// <summary>
    /// Adds the specified callbacks to the pending changes. Any existing Redo changes are cleared.
    /// The consumer must call <see cref="Commit"/> to add to pending changes.
    /// </summary>
    void Add(Func<bool> undo, Func<bool> redo);

    /// <summary>
    /// Adds pending changes to the undoable stack. Any pending Redo changes are cleared.
    /// </summary>
    void Commit(string description);

    /// <summary>
    /// Creates an undo transaction. This allows callers to add several <see cref="IUndoable"/> items
    /// atomically.
    /// </summary>
    /// <param name="description">The description.</param>
    IDisposable CreateTransaction(string description);

    /// <summary>
    /// Undo and Redo act on committed items only; check CanUndo or CanRedo first.
    /// </summary>
    void Undo();
    void Redo();

    /// <summary>
    /// These repeat Undo or Redo until nothing is left.
    /// </summary>
    void UndoAll();
    void RedoAll();

    /// <summary>
    /// Clears both the undo and the redo history.
    /// </summary>
    void Reset();

}
