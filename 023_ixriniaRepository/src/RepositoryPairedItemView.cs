using System;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
	/// <summary>
	/// Combines a shared and a local view into one; reads merge both, while writes, deletes and
	/// locks go only to the store named by the item's IsLocal.
	/// </summary>
	public partial class RepositoryPairedItemView<TModel> : IRepositoryView<RepositoryPairedItem<TModel>>, IRepositoryLocks<RepositoryPairedItem<TModel>> where TModel : class, ICopyable, IEquatable<TModel>
	{
		#region Private properties
		private IRepositoryView<RepositoryPairedItem<TModel>> SharedRepositoryView { get; }
		private IRepositoryView<RepositoryPairedItem<TModel>> LocalRepositoryView { get; }
		#endregion

		#region Constructors
		public RepositoryPairedItemView(IRepositoryView<RepositoryPairedItem<TModel>> sharedRepositoryView, IRepositoryView<RepositoryPairedItem<TModel>> localRepositoryView)
		{
			SharedRepositoryView = sharedRepositoryView;
			// Events from either store are raised again with this view as sender, so listeners
			// cannot tell which store raised them.
			SharedRepositoryView.RepositoryViewItemUpdated += (sender, args) => { RepositoryViewItemUpdated?.Invoke(this, args); };
			SharedRepositoryView.RepositoryViewUpdated += (sender, args) => { RepositoryViewUpdated?.Invoke(this, args); };
			SharedRepositoryView.RepositoryViewRemotelyUpdated += (sender, args) => { RepositoryViewRemotelyUpdated?.Invoke(this, args); };
			SharedRepositoryView.RepositoryViewReset += (sender, args) => { RepositoryViewReset?.Invoke(this, args); };

			LocalRepositoryView = localRepositoryView;
			LocalRepositoryView.RepositoryViewItemUpdated += (sender, args) => { RepositoryViewItemUpdated?.Invoke(this, args); };
			LocalRepositoryView.RepositoryViewUpdated += (sender, args) => { RepositoryViewUpdated?.Invoke(this, args); };
			LocalRepositoryView.RepositoryViewRemotelyUpdated += (sender, args) => { RepositoryViewRemotelyUpdated?.Invoke(this, args); };
			LocalRepositoryView.RepositoryViewReset += (sender, args) => { RepositoryViewReset?.Invoke(this, args); };
		}
		#endregion

		#region IRepositoryView interface
		/// <summary>
		/// Creates a read-only copy of item.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public RepositoryPairedItem<TModel> Copy(RepositoryPairedItem<TModel> item)
		{
			return item.IsLocal ? LocalRepositoryView.Copy(item) : SharedRepositoryView.Copy(item);
		}

		/// <summary>
		/// Gets proxy items for all items in view.
		/// </summary>
		/// <returns>Proxy items.</returns>
		public IEnumerable<RepositoryPairedItem<TModel>> GetAll()
		{
			// Shared items always come first, then local ones; nothing removes an item whose key
			// exists in both stores.
			return SharedRepositoryView.GetAll().Select(shared => shared).Concat(LocalRepositoryView.GetAll().Select(local => local));
		}

		/// <summary>
		/// Returns Repository Item Key.
		/// </summary>
		/// <param name="item">Reposiory Item.</param>
		/// <returns>Key.</returns>
		public string GetKey(RepositoryPairedItem<TModel> item)
		{
			return item.Key;
		}

		/// <summary>
		/// Starts a new composite operation.
		/// </summary>
		/// <returns>Node Group.</returns>
		public IDisposable BeginGroup()
		{
			// Opens a group in both stores so that one dispose closes both.
			return new PairedGroup(SharedRepositoryView.BeginGroup(), LocalRepositoryView.BeginGroup());
		}

		/// <summary>
		/// Adds or updates repository item at specified position.
		/// </summary>
		/// <param name="item">Repository item to be added or updated.</param>
		/// <param name="prevousItem">Position previous to item to be added.</param>
		/// <param name="nextItem">Position after item to be added.</param>
		public void AddOrUpdate(RepositoryPairedItem<TModel> item, RepositoryPairedItem<TModel> prevousItem = null, RepositoryPairedItem<TModel> nextItem = null)
		{
			if(item.IsLocal)
			{
				// A neighbour is passed on only if it belongs to the same store; a neighbour from
				// the other store would mean nothing to the target view.
				RepositoryPairedItem<TModel> local = prevousItem?.IsLocal == true ? prevousItem : null;
				// The next item is kept only when the previous one was kept too, so with a local
				// previous item and a local next item both are passed, and a shared previous item
				// drops both.
				RepositoryPairedItem<TModel> previousLocal = local != null && nextItem?.IsLocal == true ? nextItem : null;
				LocalRepositoryView.AddOrUpdate(item, local, previousLocal);
			}
			else
			{
				RepositoryPairedItem<TModel> shared = prevousItem?.IsLocal == false ? prevousItem : null;
				RepositoryPairedItem<TModel> previousShared = shared != null && nextItem?.IsLocal == false ? nextItem : null;
				SharedRepositoryView.AddOrUpdate(item, shared, previousShared);
			}
		}

		public void AddOrUpdateKey(RepositoryPairedItem<TModel> item, RepositoryPairedItem<TModel> prevousItem = null, RepositoryPairedItem<TModel> nextItem = null)
		{
			if(item.IsLocal)
			{
				// Same neighbour filtering as AddOrUpdate, applied to the key-only update.
				RepositoryPairedItem<TModel> local = prevousItem?.IsLocal == true ? prevousItem : null;
				RepositoryPairedItem<TModel> previousLocal = local != null && nextItem?.IsLocal == true ? nextItem : null;
				LocalRepositoryView.AddOrUpdateKey(item, local, previousLocal);
			}
			else
			{
				// Only shared neighbours are passed to the shared view; a local neighbour becomes
				// null.
				RepositoryPairedItem<TModel> shared = prevousItem?.IsLocal == false ? prevousItem : null;
				RepositoryPairedItem<TModel> previousShared = shared != null && nextItem?.IsLocal == false ? nextItem : null;
				SharedRepositoryView.AddOrUpdateKey(item, shared, previousShared);
			}
		}

		/// <summary>
		/// Deletes repository item from view.
		/// </summary>
		/// <param name="item">Repository item to be deleted.</param>
		public void Delete(RepositoryPairedItem<TModel> item)
		{
			if(item.IsLocal)
			{
				LocalRepositoryView.Delete(item);
			}
			else
			{
				SharedRepositoryView.Delete(item);
			}
		}

		public event EventHandler<RepositoryViewItemUpdatedArgs<RepositoryPairedItem<TModel>>> RepositoryViewItemUpdated;
		public event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewUpdated;
		public event EventHandler<RepositoryViewUpdatedArgs> RepositoryViewRemotelyUpdated;
		public event EventHandler<RepositoryViewResetArgs> RepositoryViewReset;

		public bool IsReadOnly => false;
		/// <summary>
		/// Fixed for the combined view whatever the two inner views report.
		/// </summary>
		public bool GenerateNumericOnlyKeys => true;

		/// <summary>
		/// Attempts to lock item.
		/// </summary>
		/// <param name="item">Repository item.</param>
		/// <returns>LockStates</returns>
		public LockStates Lock(RepositoryPairedItem<TModel> item)
		{
			// A local item falls through to the shared view when the local view has no lock
			// support; if neither has it, the default LockStates value is returned.
			if(item.IsLocal && LocalRepositoryView is IRepositoryLocks<RepositoryPairedItem<TModel>> lockRepo)
			{
				return lockRepo.Lock(item);
			}
			return SharedRepositoryView is IRepositoryLocks<RepositoryPairedItem<TModel>> sharedLockRepo ? sharedLockRepo.Lock(item) : default(LockStates);
		}

		/// <summary>
		/// Attempts to unlock item.
		/// </summary>
		/// <param name="item">Repository item.</param>
		/// <returns>LockStates</returns>
		public LockStates Unlock(RepositoryPairedItem<TModel> item)
		{
			if(item.IsLocal && LocalRepositoryView is IRepositoryLocks<RepositoryPairedItem<TModel>> lockRepo)
			{
				return lockRepo.Unlock(item);
			}
			return SharedRepositoryView is IRepositoryLocks<RepositoryPairedItem<TModel>> sharedLockRepo ? sharedLockRepo.Unlock(item) : default(LockStates);
		}

		/// <summary>
		/// Checks if a repository item is locked.
		/// </summary>
		/// <param name="item">Repository Item.</param>
		/// <returns>True if item is locked.</returns>
		public bool IsLocked(RepositoryPairedItem<TModel> item)
		{
			// Returns false when the view that handles the item has no lock support.
			if(item.IsLocal && LocalRepositoryView is IRepositoryLocks<RepositoryPairedItem<TModel>> lockRepo)
			{
				return lockRepo.IsLocked(item);
			}
			return SharedRepositoryView is IRepositoryLocks<RepositoryPairedItem<TModel>> sharedLockRepo && sharedLockRepo.IsLocked(item);
		}

		/// <summary>
		/// Checks if a repository item is locked by us.
		/// </summary>
		/// <param name="item">Repository Item.</param>
		/// <returns>True if item is locked locally.</returns>
		public bool IsLockedByUs(RepositoryPairedItem<TModel> item)
		{
			if(item.IsLocal && LocalRepositoryView is IRepositoryLocks<RepositoryPairedItem<TModel>> lockRepo)
			{
				return lockRepo.IsLockedByUs(item);
			}
			return SharedRepositoryView is IRepositoryLocks<RepositoryPairedItem<TModel>> sharedLockRepo && sharedLockRepo.IsLockedByUs(item);
		}

		/// <summary>
		/// Semaphore lock item.
		/// This locks a repository item during CRUD operations to prevent it from being modified.
		/// There are separate Lock/Unlock methods accessing the lock state within the object's lifetime.
		/// </summary>
		/// <param name="item">Repository item.</param>
		public void SemLock(RepositoryPairedItem<TModel> item)
		{
			// A local item is semaphore-locked in both views, and a shared item only in the shared
			// view; SemUnlock follows the same pattern, so the two must stay alike.
			if(item.IsLocal)
			{
				(LocalRepositoryView as IRepositoryLocks<RepositoryPairedItem<TModel>>)?.SemLock(item);
			}
			(SharedRepositoryView as IRepositoryLocks<RepositoryPairedItem<TModel>>)?.SemLock(item);
		}

		/// <summary>
		/// Semaphore unlocks item.
		/// This unlocks a locked repository item during CRUD operations.
		/// There are separate Lock/Unlock methods accessing the lock state within the item's lifetime.
		/// </summary>
		/// <param name="item"></param>
		public void SemUnlock(RepositoryPairedItem<TModel> item)
		{
			if(item.IsLocal)
			{
				(LocalRepositoryView as IRepositoryLocks<RepositoryPairedItem<TModel>>)?.SemUnlock(item);
			}

			(SharedRepositoryView as IRepositoryLocks<RepositoryPairedItem<TModel>>)?.SemUnlock(item);
		}

		/// <summary>
		/// Checks whether an item is semaphore locked or not.
		/// </summary>
		/// <param name="item"></param>
		/// <returns>True if locked else false.</returns>
		public bool IsSemLocked(RepositoryPairedItem<TModel> item)
		{
			if(item.IsLocal && LocalRepositoryView is IRepositoryLocks<RepositoryPairedItem<TModel>> lockRepo)
			{
				return lockRepo.IsSemLocked(item);
			}
			return SharedRepositoryView is IRepositoryLocks<RepositoryPairedItem<TModel>> sharedLockRepo && sharedLockRepo.IsSemLocked(item);
		}
		#endregion

		#region Private/nested/embedded types
		private class PairedGroup : IDisposable
		{
			#region Private properties
			private IDisposable SharedGroup { get; }
			private IDisposable LocalGroup { get; }
			#endregion

			#region Constructors
			public PairedGroup(IDisposable sharedGroup, IDisposable localGroup)
			{
				SharedGroup = sharedGroup;
				LocalGroup = localGroup;
			}
			#endregion

			#region IDisposable interface
			public void Dispose()
			{
				// Shared is closed before local, the same order in which BeginGroup opened them.
				SharedGroup?.Dispose();
				LocalGroup?.Dispose();
			}
			#endregion
		}
		#endregion
	}
}
