/*
 * Per-item contract with Load, TryLoad and Save, plus Match against a table ID and key. It raises
 * the same view-level update and reset events as IRepositoryView.
 */
using System;

namespace ixrinia.Repository {
    public interface IRepositoryItemView<in TItem> {
	    event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewUpdated;
		event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewRemotelyUpdated;
		event EventHandler<RepositoryViewResetArgs> RepositoryViewReset;	// Raised when the database is opened, closed or cleared
		bool TryLoad(TItem item);
        void Load(TItem item);
        void Save(TItem item);
		bool Match(DbTableID dbTableID, string key);
    }
}
