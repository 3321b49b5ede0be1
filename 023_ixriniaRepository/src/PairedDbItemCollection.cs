/*
 * Presents two item stores, one shared and one local, as a single read-only observable list. Each
 * side is a DbItemCollection whose change events are folded into the merged list by
 * OnDbItemsCollectionChanged, which also sets each item's IsLocal flag from the side that raised
 * the event and runs the Initialise hook on persistent items. Public operations pick a side from
 * the item's IsLocal flag and go to that collection, so the merged list changes only through those
 * events. The constructor fills the list with two Reset events, and subclasses supply the
 * Initialise and New hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ixrinia.Utilities;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;

namespace ixrinia.Repository
{
	public abstract class PairedDbItemCollection<TDbItem> : ReadOnlyObservableCollection<TDbItem>, IDbItemCollection<TDbItem> where TDbItem : class, IPairedDbItem, ILockState, IComparable, ICloneable, ICopyable
	{
		/// <summary>
		/// The merged list behind the read-only base; it is written only by the change handler and
		/// by Delete.
		/// </summary>
		private readonly ObservableRangedCollection<TDbItem> m_Items;
		private readonly DbItemCollection<TDbItem> m_LocalItems;
		private readonly DbItemCollection<TDbItem> m_SharedItems;
		/// <summary>
		/// Runs on each persistent item as it enters the merged list through an Add, Replace or
		/// Reset event.
		/// </summary>
		protected abstract void Initialise(TDbItem dbItem);
		/// <summary>
		/// Called by Duplicate to give the clone its new name before it is added.
		/// </summary>
		protected abstract void New(TDbItem dbItem, string name);

		/// <summary>
		/// Hands the same list to the base and keeps a writable reference to it, which the base
		/// does not expose.
		/// </summary>
		private PairedDbItemCollection(ObservableRangedCollection<TDbItem> collection) : base(collection)
		{
			m_Items = collection;
		}

		/// <summary>
		/// Handlers are attached before the two Reset calls so later changes are caught. Both inner
		/// collections exist before the first Reset, because each Reset rebuilds the whole list
		/// from both sides.
		/// </summary>
		protected PairedDbItemCollection(IRepositoryView<TDbItem> sharedRepositoryView, IRepositoryView<TDbItem> localRepositoryView) : this(new ObservableRangedCollection<TDbItem>())
		{
			SharedRepositoryView = sharedRepositoryView;
			LocalRepositoryView = localRepositoryView;

			m_SharedItems = new DbItemCollection<TDbItem>(sharedRepositoryView);
			m_SharedItems.CollectionChanged += OnDbItemsCollectionChanged;
			m_SharedItems.GenerateNumericOnlyKeys = true;

			m_LocalItems = new DbItemCollection<TDbItem>(localRepositoryView);
			m_LocalItems.CollectionChanged += OnDbItemsCollectionChanged;
			m_LocalItems.GenerateNumericOnlyKeys = true;

			OnDbItemsCollectionChanged(m_SharedItems, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); // populate...
			OnDbItemsCollectionChanged(m_LocalItems, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); // populate...
		}

		#region Properties

		public IRepositoryView<TDbItem> LocalRepositoryView { get; }

		public IRepositoryView<TDbItem> SharedRepositoryView { get; }

		/// <summary>
		/// True when either side is read-only.
		/// </summary>
		public bool ReadOnly => m_LocalItems.ReadOnly || m_SharedItems.ReadOnly;

		protected DbItemCollection<TDbItem> SharedCollection => m_SharedItems;

		protected DbItemCollection<TDbItem> LocalCollection => m_LocalItems;

		#endregion

		#region Public Methods

		/// <summary>
		/// Checks the name against items on both sides and passes " ({0})" as the suffix pattern.
		/// </summary>
		public string CreateUniqueName(string name)
		{
			return UniqueNameGenerator.NextUniqueName(InternalItems.Select(item => item.Name), name, " ({0})");
		}

		/// <summary>
		/// Position comes from the inner collections, so moving and inserting are refused.
		/// </summary>
		public void MoveItem(int oldIndex, int newIndex)
		{
			throw new NotSupportedException();
		}
		
		public virtual void SaveItem(TDbItem dbItem)
		{
			if (dbItem.IsLocal)
			{
				LocalCollection.SaveItem(dbItem);
			}
			else
			{
				SharedCollection.SaveItem(dbItem);
			}
		}

		public void AddItem(TDbItem dbItem)
		{
			// The side is chosen from the item's current IsLocal flag.
			AddItem(dbItem, !dbItem.IsLocal);
		}
		
		protected void AddItem(TDbItem dbItem, bool isShared = true)
		{
			// These read-only checks run before the duplicate-name check.
			if (isShared && SharedRepositoryView.IsReadOnly)
			{
				throw new ArgumentException("Shared database is read-only", nameof(isShared));
			}
			if (!isShared && LocalRepositoryView.IsReadOnly)
			{
				throw new ArgumentException("Local database is read-only", nameof(isShared));
			}

			// Names must be unique across both sides; Find ignores case.
			if (Find(dbItem.Name) != null) throw new InvalidOperationException("DbItem already exists.");

			if (isShared)
			{
				if (SharedRepositoryView == null) throw new InvalidOperationException("Shared database has not been specified.");
				dbItem.IsLocal = false;
				// The merged list is not touched here; the Add event from the inner collection
				// puts the item into it.
				m_SharedItems.AddItem(dbItem);
			}
			else
			{
				if (LocalRepositoryView == null) throw new InvalidOperationException("Local database has not been specified.");
				dbItem.IsLocal = true;
				m_LocalItems.AddItem(dbItem);
			}
		}

		public void InsertItem(int index, TDbItem dbItem)
		{
			throw new NotSupportedException();
		}

		public bool DeleteItem(TDbItem dbItem)
		{
			return dbItem.IsLocal ? m_LocalItems.DeleteItem(dbItem) : m_SharedItems.DeleteItem(dbItem);
		}

		/// <summary>
		/// Returns null without changes when the name is taken. Otherwise the clone is marked
		/// changed, renamed by New and added to the same side as the source.
		/// </summary>
		public virtual TDbItem Duplicate(string name, TDbItem copy)
		{
			if (Find(name) != null) return null;

			var item = (TDbItem)copy.Clone();
			item.IsChanged = true;

			New(item, name);
			AddItem(item, !copy.IsLocal);

			return item;
		}
		
		/// <summary>
		/// Removes the item from the merged list first. A persistent item is only flagged IsDeleted
		/// and stays in its inner collection; any other item is also deleted from its inner
		/// collection. An item not in the merged list is ignored.
		/// </summary>
		public virtual void Delete(TDbItem dbItem)
		{
			if (ReadOnlyItem(dbItem)) throw new ArgumentException("Cannot delete read-only item.");
			if (!(dbItem is TDbItem)) throw new ArgumentException(string.Format("Expecting 'DbType={0}'", typeof(TDbItem).Name));

			var items = InternalItems;
			if (!items.Contains(dbItem)) return;
			items.Remove(dbItem);

			if (dbItem.IsPersistent)
			{
				dbItem.IsDeleted = true;
			}
			else if (dbItem.IsLocal)
			{
				LocalCollection.DeleteItem(dbItem);
			}
			else
			{
				SharedCollection.DeleteItem(dbItem);
			}
		}
		
		/// <summary>
		/// Also deletes persistent items from their inner collection, which Delete alone only
		/// flags.
		/// </summary>
		public void ForceDelete(TDbItem dbItem) // items are deleted immediately...
		{
			Delete(dbItem);
			if (dbItem.IsLocal)
			{
				LocalCollection.DeleteItem(dbItem);
			}
			else
			{
				SharedCollection.DeleteItem(dbItem);
			}
		}
		
		public TDbItem Find(string name)
		{
			// Ordinal and case-insensitive; if two names match, the one earlier in the merged list
			// wins.
			return InternalItems.FirstOrDefault(dbItem => String.Compare(dbItem.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
		}

		public bool Lock(TDbItem dbItem)
		{
			if (ReadOnlyItem(dbItem)) throw new ArgumentException("Cannot lock read-only item.");
			return dbItem.IsLocal ? m_LocalItems.Lock(dbItem) : m_SharedItems.Lock(dbItem);
		}
		
		public bool Unlock(TDbItem dbItem)
		{
			if (ReadOnlyItem(dbItem)) throw new ArgumentException("Cannot unlock read-only item.");
			return dbItem.IsLocal ? m_LocalItems.Unlock(dbItem) : m_SharedItems.Unlock(dbItem);
		}
		
		public void UnlockItems()
		{
			foreach (var item in this)
			{
				// Only items whose state is Locked are unlocked. An item on a read-only side makes
				// Unlock throw.
				if (item.LockState == LockStates.Locked) Unlock(item);
			}
		}

		public virtual bool SaveItems()
		{
			var shared = false;
			var local = false;

			if (SharedRepositoryView != null && !SharedRepositoryView.IsReadOnly)
			{
				shared = m_SharedItems.SaveItems();
			}
			if (LocalRepositoryView != null && !LocalRepositoryView.IsReadOnly)
			{
				local = m_LocalItems.SaveItems();
			}
			// The non-short-circuit | ensures both sides were saved above; the result is true if
			// either save returned true.
			return shared | local;
		}
		
		public TDbItem ReloadItem(TDbItem dbItem)
		{
			if (ReadOnlyItem(dbItem)) throw new ArgumentException("Cannot reload read-only item.");
			// A local item without a local view falls through to the shared branch when a shared
			// view exists; with neither, the item comes back unchanged.
			if (dbItem.IsLocal && LocalRepositoryView != null)
			{
				return m_LocalItems.ReloadItem(dbItem);
			}
			if (SharedRepositoryView != null)
			{
				return m_SharedItems.ReloadItem(dbItem);
			}
			return dbItem;
		}
		
		public void LoadItems()
		{
			if (SharedRepositoryView != null)
			{
				m_SharedItems.LoadItems();
			}
			if (LocalRepositoryView != null)
			{
				m_LocalItems.LoadItems();
			}
		}

		public void ReloadItems()
		{
			if (LocalRepositoryView != null)
			{
				m_LocalItems.ReloadItems();
			}
			if (SharedRepositoryView != null)
			{
				m_SharedItems.ReloadItems();
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Read-only status of the side the item belongs to.
		/// </summary>
		private bool ReadOnlyItem(TDbItem dbItem)
		{
			if (!dbItem.IsLocal && SharedRepositoryView.IsReadOnly) return true;
			if (dbItem.IsLocal && LocalRepositoryView.IsReadOnly) return true;
			return false;
		}

		private void OnDbItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Only the first item of each event is handled.
					var addedItem = (TDbItem)args.NewItems[0];
					// added items will be initialised here...
					if (addedItem.IsPersistent)
					{
						Initialise(addedItem);
					}
					addedItem.IsLocal = sender == m_LocalItems;
					// Appended at the end, so after an Add the list is no longer ordered
					// shared-first.
					m_Items.Add(addedItem);
					break;
				case NotifyCollectionChangedAction.Remove:
					m_Items.Remove((TDbItem)args.OldItems[0]);
					break;
				case NotifyCollectionChangedAction.Replace:
					// do nothing if replace is just position change in parent collection
					if (args.OldStartingIndex != args.NewStartingIndex || args.OldItems[0] != args.NewItems[0])
					{
						var oldItem = (TDbItem)args.OldItems[0];
						var index = m_Items.IndexOf(oldItem);
						var newItem = (TDbItem)args.NewItems[0];
						// An item not in the merged list gives index -1, and the replacement is
						// then skipped.
						if (index >= 0 && index <= m_Items.Count)
						{
							if (newItem.IsPersistent)
							{
								Initialise(newItem);
							}
							newItem.IsLocal = sender == m_LocalItems;
							m_Items[index] = newItem;
						}
					}
					break;
				// Order within an inner collection does not affect the merged list.
				case NotifyCollectionChangedAction.Move:
					break;
                // Initialises and flags every item of the side that reset, then rebuilds the list
                // from both sides with shared items first.
                case NotifyCollectionChangedAction.Reset:
					((DbItemCollection<TDbItem>)sender).ForEach(innerDbItem => {
						// force initialisation
						if (innerDbItem.IsPersistent)
						{
							Initialise(innerDbItem);
						}
						innerDbItem.IsLocal = sender == m_LocalItems;
					});

					var items = m_SharedItems.Concat(m_LocalItems).ToArray();
					m_Items.SetCollection(items);
					break;
			}
		}

		private ObservableRangedCollection<TDbItem> InternalItems => m_Items;
		#endregion


	}
}
