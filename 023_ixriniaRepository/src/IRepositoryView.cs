/*
 * Contract for a keyed, ordered item store. Items are fetched all at once or by key, and are
 * written, re-keyed and deleted one at a time. previousItem and nextItem name the neighbours an
 * item should sit between. In CIndexRepositoryView, BeginGroup lets several writes end in one
 * save. Events report item changes, whole-view updates and resets.
 */
using System;
using System.Collections.Generic;

namespace ixrinia.Repository {
    public interface IRepositoryView<TItem> where TItem : class {

        event EventHandler<RepositoryViewItemUpdatedArgs<TItem>> RepositoryViewItemUpdated;
        event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewUpdated;
		event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewRemotelyUpdated;
        event EventHandler<RepositoryViewResetArgs> RepositoryViewReset;	// Raised when the database is opened, closed or cleared
        bool IsReadOnly { get; }
        bool GenerateNumericOnlyKeys { get; }

        TItem Copy(TItem item);
        void ChangeKey(TItem item, TItem previousItem);
        IEnumerable<TItem> GetAll();
        TItem Get(string key);
        string GetKey(TItem item);
        IDisposable BeginGroup();
        void AddOrUpdate(TItem item, TItem previousItem = null, TItem nextItem = null);
        void AddOrUpdateKey(TItem item, TItem previousItem = null, TItem nextItem = null);
        void Delete(TItem item);
    }
}
