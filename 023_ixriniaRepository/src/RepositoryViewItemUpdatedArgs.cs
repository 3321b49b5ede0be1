/*
 * Carries an item, an update state and, for Updated or Deleted, the item's previous key. The
 * constructor requires a non-empty oldKey for those two states and rejects one for any other
 * state, so OldKey is null otherwise.
 */
using System;

namespace ixrinia.Repository;

public class RepositoryViewItemUpdatedArgs<TItem> : EventArgs
{
    public TItem Item { get; }

    public string OldKey { get; }

    public RepositoryItemUpdateState State { get; }

    public RepositoryViewItemUpdatedArgs(TItem item, RepositoryItemUpdateState state, string oldKey = null)
    {
        Item = item;
        State = state;

        if (State == RepositoryItemUpdateState.Updated || State == RepositoryItemUpdateState.Deleted)
        {
            if (string.IsNullOrEmpty(oldKey))
            {
                throw new ArgumentException("'Updated/Delete' events requires value for 'OldKey'.");
            }

            OldKey = oldKey;
        }
        else
        {
            if (!string.IsNullOrEmpty(oldKey))
            {
                throw new ArgumentException("Only 'Updated' event requires value for 'OldKey'.");
            }
        }
    }
}
