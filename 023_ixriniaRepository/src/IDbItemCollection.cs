using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ixrinia.Repository
{
	/// <summary>
	/// DbItem collection interface type - implementors must inherit from <see cref="ObservableCollection{TDbItemType}"/>
	/// </summary>
	/// <typeparam name="TDbItemType">Collection type</typeparam>
	public interface IDbItemCollection<TDbItemType> : IEnumerable<TDbItemType>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		/// <summary>
		/// Implementations are expected to derive from ObservableCollection so change notices
		/// follow its Reset, Add and Move rules.
		/// </summary>
		int Count { get; }
		bool ReadOnly { get; }        // Used by non-active collections

		void LoadItems();				// Item.Load()
		void UnlockItems();				// item.Unlock
		/// <summary>
		/// Reloads every item and then raises a single Reset notice, rather than one notice per
		/// item.
		/// </summary>
		void ReloadItems();				// item.Load() and RaiseCollectionChanged(CollectionChangedAction.Reset)
		TDbItemType ReloadItem(TDbItemType dbItem);		// loads and refreshes a single item
		bool SaveItems();
		void AddItem(TDbItemType dbItem);
		void InsertItem(int index, TDbItemType dbItem);	// Reference: System.Collections.ObjectModel.ObservableCollection<>
		void MoveItem(int oldIndex, int newIndex); // Reference: System.Collections.ObjectModel.ObservableCollection
		int IndexOf(TDbItemType dbItem);
		bool DeleteItem(TDbItemType item);
	}

}
