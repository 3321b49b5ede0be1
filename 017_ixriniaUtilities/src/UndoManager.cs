namespace ixrinia.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Logging;

    /// <summary>
    /// Maintains a multi-level undo/redo history.
    /// </summary>
    public class UndoManager : IUndoManager
    {
        /// <summary>
        /// Counts undo steps rather than stack entries: Add raises it only for the first item after
        /// a commit, while Undo lowers it once for every entry it pops.
        /// </summary>
        private int m_UndoCount;
        private int m_RedoCount;
        /// <summary>
        /// The top of the stack is the newest entry. Committed groups sit in it as CompoundUndo
        /// entries, and uncommitted items sit above the most recent group.
        /// </summary>
        private readonly Stack<IUndoable> m_UndoStack;
        private readonly Stack<IUndoable> m_RedoStack;

        /// <summary>
        /// Gets whether a redo operation is available.
        /// </summary>
        public bool CanRedo => this.m_RedoCount > 0;

        /// <summary>
        /// Gets whether an undo operation is available.
        /// </summary>
        public bool CanUndo => this.m_UndoCount > 0;

        /// <summary>
        /// Undo multiple stack lenght.
        /// </summary>
        public int UndoCount => this.m_UndoCount;

        /// <summary>
        /// Redo multiple stack lenght.
        /// </summary>
        public int RedoCount => this.m_RedoCount;

        /// <summary>
        /// Gets a collection of the descriptions of each action that can be undone along with the item that will be undone next.
        /// </summary>
        public IEnumerable<string> UndoDescriptions => this.m_UndoStack.Where(item => item.Description != null).Select(item => item.Description);

        /// <summary>
        /// Gets a collection of the descriptions of each action that can be redone along with the item that will be redone next.
        /// </summary>
        public IEnumerable<string> RedoDescriptions => this.m_RedoStack.Where(item => item.Description != null).Select(item => item.Description);

        /// <summary>
        /// Gets whether a new undoable object has been added and has not been associated with a description.
        /// </summary>
        public bool IsCommitRequired { get; private set; }

        /// <summary>
        /// Gets whether the undo manager is performing an undo or a redo.
        /// </summary>
        public bool IsInProgress { get; private set; }

        /// <summary>
        /// Occurs after an undo operation.
        /// </summary>
        public event EventHandler<EventArgs> UndoOccurred;

        /// <summary>
        /// Occurs after a redo operation.
        /// </summary>
        public event EventHandler<EventArgs> RedoOccurred;

        /// <summary>
        /// Occurs when an undo item is added.
        /// </summary>
        public event EventHandler<UndoableEventArgs> UndoItemAdded;

        /// <summary>
        /// Initializes a new instance of the UndoManager class.
        /// </summary>
        public UndoManager()
        {
            this.m_UndoCount = 0;
            this.m_RedoCount = 0;
            this.m_UndoStack = new Stack<IUndoable>();
            this.m_RedoStack = new Stack<IUndoable>();

            this.IsInProgress = false;
            this.IsCommitRequired = false;
        }

        /// <summary>
        /// Adds the specified undoable object to the undo stack.
        /// </summary>
        /// <param name = "undoable">The IUndoable to add to the undo stack.</param>
        public void Add(IUndoable undoable)
        {
            // Undo and Redo call back into user code that may try to record its own changes. Those
            // changes are ignored so the history cannot be changed while it is being replayed.
            if (this.IsInProgress)
            {
                return;
            }

            // A new action makes the redone branch unreachable, so the redo history is dropped.
            if (this.m_RedoStack.Count > 0)
            {
                this.m_RedoCount = 0;
                this.m_RedoStack.Clear();
            }

            this.m_UndoStack.Push(undoable);

            // Only the first item of a new batch adds an undo step. Later items join the same
            // batch until Commit folds them into one group.
            if (!this.IsCommitRequired)
            {
                ++this.m_UndoCount;
            }

            this.IsCommitRequired = true;

            if (this.UndoItemAdded != null)
            {
                this.UndoItemAdded(this, new UndoableEventArgs(undoable));
            }
        }

        /// <summary>
        /// Adds a new Undoable object that will call the specified undo action.
        /// </summary>
        /// <param name = "undo">The action to invoke when the undo operation occurs.</param>
        /// <param name = "redo">The action to invoke when the redo operation occurs.</param>
        public void Add(Func<bool> undo, Func<bool> redo)
        {
            // The description is empty rather than null, so Undo and Redo treat this entry as a
            // boundary like any other.
            Add(new Undoable(undo, redo, "", false));
        }

        /// <summary>
        /// Commits all added undoable objects since the last commit operation.
        /// </summary>
        /// <param name = "description">The description to commit.</param>
        public void Commit(string description)
        {
            if (this.IsInProgress)
            {
                return;
            }

            // A null or empty description is rejected because a group without a description could
            // not be shown in UndoDescriptions.
            if (String.IsNullOrEmpty(description))
            {
                throw new ArgumentException("description");
            }

            // Collects every uncommitted item, newest first, down to the most recent group. With
            // nothing added since the last commit the array is empty, and no group is pushed.
            var commitPointElements = this.m_UndoStack.TakeWhile(undoable => !(undoable is CompoundUndo)).ToArray();
            var compoundUndo = new CompoundUndo(commitPointElements, description);

            // The items are the top entries of the stack, so popping exactly that many removes
            // them and nothing else.
            for (int i = 0; i < commitPointElements.Length; ++i)
            {
                this.m_UndoStack.Pop();
            }

            if (commitPointElements.Length > 0)
            {
                this.m_UndoStack.Push(compoundUndo);
            }

            this.IsCommitRequired = false;
        }

        /// <summary>
        /// Creates an undo transaction and makes the undo manager track all undoables until the stack is disposed. The stack is then converted into a compund undo and pushed into the undo stack.
        /// </summary>
        public IDisposable CreateTransaction(string description)
        {
            // The current top entry marks where the transaction starts. On dispose, everything
            // pushed above it is wrapped into one group. m_UndoCount is not changed here.
            if (this.IsCommitRequired)
            {
                Commit("Unknown");
            }

            return new UndoTransaction(this, this.m_UndoStack.FirstOrDefault(), description);
        }

        /// <summary>
        /// Swaps the last undoable objects with its inverse value to perform an undo operation. This can be called multiple times to undo multiple operations.
        /// </summary>
        public void Undo()
        {
            // Pending items are first folded into a group named "Unknown", so a single Undo
            // reverses them together.
            if (this.IsCommitRequired)
            {
                Commit("Unknown");
            }

            if (this.m_UndoCount == 0)
            {
                return;
            }

            this.IsInProgress = true;

            try
            {
                bool isFirstItem = true;

                // Pops the top entry, then keeps popping entries whose Description is null until
                // it reaches the next entry that has one. Entries made through Add(Func, Func) or
                // Commit always have a description, so each call reverses one of them.
                while (this.m_UndoStack.Count > 0)
                {
                    var undoable = this.m_UndoStack.First();

                    if (undoable.Description != null && (!isFirstItem || this.IsCommitRequired))
                    {
                        break;
                    }

                    //Undo it and push it to the redo stack
                    this.m_UndoStack.Pop();
                    --this.m_UndoCount;

                    // An entry whose Undo returns false is dropped, not moved to the redo stack,
                    // so it cannot be redone.
                    if (undoable.Undo())
                    {
                        this.m_RedoStack.Push(undoable);
                        ++this.m_RedoCount;
                    }

                    isFirstItem = false;
                }
            }
            catch (Exception ex)
            {
                // An exception has occurred so reset all stacks
                this.m_RedoStack.Clear();
                // After a failed undo the stacks can no longer be trusted to match the document,
                // so both histories are discarded before the exception is rethrown.
                this.m_UndoStack.Clear();
                this.m_RedoCount = 0;
                this.m_UndoCount = 0;

                DebugSingleton.Trace(LogLevel.Error, "Exception({0}) '{1}' occured during 'redo' operation. Resseting stacks.", ex.GetType().FullName, ex.Message);

                throw;
            }
            finally
            {
                // Runs in finally, so listeners are notified even when the undo threw and the
                // history was cleared.
                if (this.UndoOccurred != null)
                {
                    this.UndoOccurred(this, EventArgs.Empty);
                }

                this.IsInProgress = false;
            }
        }

        /// <summary>
        /// Swaps the next redoable objects with its inverse value to perform a redo operation. This can be called multiple times to redo multiple operations.
        /// </summary>
        public void Redo()
        {
            if (this.IsCommitRequired == true)
            {
                Commit("Unknown");
            }

            if (this.m_RedoCount == 0)
            {
                return;
            }

            this.IsInProgress = true;

            try
            {
                // Keeps popping until it has replayed an entry with a description, which mirrors
                // the grouping used by Undo.
                while (this.m_RedoStack.Count > 0)
                {
                    var redoable = this.m_RedoStack.First();
                    this.m_RedoStack.Pop();
                    --this.m_RedoCount;

                    // An entry whose Redo returns false is dropped and cannot be undone again.
                    if (redoable.Redo())
                    {
                        //Redo it and push it to the undo stack
                        this.m_UndoStack.Push(redoable);
                        ++this.m_UndoCount;
                    }

                    if (redoable.Description != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception has occurred so reset all stacks
                this.m_RedoStack.Clear();
                this.m_UndoStack.Clear();
                this.m_RedoCount = 0;
                this.m_UndoCount = 0;

                DebugSingleton.Trace(LogLevel.Error, "Exception({0}) '{1}' occured during 'redo' operation. Resseting stacks.", ex.GetType().FullName, ex.Message);

                throw;
            }
            finally
            {
                if (this.RedoOccurred != null)
                {
                    this.RedoOccurred(this, EventArgs.Empty);
                }

                this.IsInProgress = false;
            }
        }

        /// <summary>
        /// Performs undo operation until the undo stack is empty.
        /// </summary>
        public void UndoAll()
        {
            // Ends because each Undo call either lowers the count or hits an exception, and an
            // exception resets the count to zero.
            while (this.m_UndoCount > 0)
            {
                Undo();
            }
        }

        /// <summary>
        /// Performs redo operation until the redo stack is empty.
        /// </summary>
        public void RedoAll()
        {
            while (this.m_RedoCount > 0)
            {
                Redo();
            }
        }

        /// <summary>
        /// Reset the UndoManager and clears each undo stack
        /// </summary>
        public void Reset()
        {
            this.m_UndoCount = 0;
            this.m_RedoCount = 0;
            this.IsCommitRequired = false;
            this.m_UndoStack.Clear();
            this.m_RedoStack.Clear();
        }

        /// <summary>
        /// Holds its items newest first, in the order Commit or the transaction collected them.
        /// Undo runs them newest to oldest; Redo reverses the list to replay them oldest to newest.
        /// The first failure stops the rest.
        /// </summary>
        private class CompoundUndo : IUndoable
        {
            private IEnumerable<IUndoable> Undoables { get; }
            public string Description { get; }
            public bool IsSelection => false;

            public CompoundUndo(IEnumerable<IUndoable> undoables, string description)
            {
                this.Undoables = undoables;
                this.Description = description;
            }

            public bool Undo()
            {
                foreach (var undoable in this.Undoables)
                {
                    if (!undoable.Undo())
                    {
                        return false;
                    }
                }

                return true;
            }

            public bool Redo()
            {
                foreach (var undoable in this.Undoables.Reverse())
                {
                    if (!undoable.Redo())
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        private class UndoTransaction : IDisposable
        {
            private UndoManager UndoManager { get; }
            private IUndoable LastUndo { get; }
            private string Description { get; }
            private int StartCount { get; }

            public UndoTransaction(UndoManager undoManager, IUndoable lastUndo, string description)
            {
                UndoManager = undoManager;
                StartCount = undoManager.m_UndoCount;
                LastUndo = lastUndo;
                Description = description;
            }

            public void Dispose()
            {
                var undoables = new List<IUndoable>();
                var undoStack = UndoManager.m_UndoStack;
                var undoable = undoStack.FirstOrDefault();

                // Pops down to the entry that was on top when the transaction was created. If the
                // stack was empty then, LastUndo is null and the loop drains the whole stack.
                while (undoable != null && undoable != LastUndo)
                {
                    undoables.Add(undoable);
                    undoStack.Pop();
                    undoable = undoStack.FirstOrDefault();
                }

                // A transaction that recorded nothing leaves no empty group behind.
                if (undoables.Count > 0)
                {
                    undoStack.Push(new CompoundUndo(undoables, Description));
                    UndoManager.m_UndoCount = StartCount + 1;
                }

                // The wrapped items now form a group, so a following Undo does not also commit
                // them under "Unknown".
                UndoManager.IsCommitRequired = false;

                GC.SuppressFinalize(this);
            }
        }
    }
}
