/*
 * Presents a read-only list of view models that mirrors a source model collection. Each model item
 * goes through the converter delegate, and null items stay null unless convertNulls is set. The
 * private constructor fills the backing ObservableRangedCollection. When the source implements
 * INotifyCollectionChanged, the constructor also subscribes through CollectionChangedEventManager.
 * ReceiveWeakEvent forwards those events to OnSourceCollectionChanged, which replays adds,
 * removes, moves and replaces by index and rebuilds the list on Reset. The optional removal
 * callback hears about view models that leave the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace ixrinia.Utilities
{
	public class MvvmObservableCollection<TModelItem, TViewModelItem> : ReadOnlyObservableCollection<TViewModelItem>, IWeakEventListener, IMove where TModelItem: class
																		 																																																				 where TViewModelItem : class
	{
		/// <summary>
		/// When false, null model items become null entries without calling the converter.
		/// </summary>
		private readonly Boolean m_ConvertNulls;

		private ConvertModelToViewModelDelegate Converter { get; set; }

		private ViewModelRemovedDelegate ViewModelRemoved { get; set; }

		protected IEnumerable SourceCollection { get; private set; }

		/// <summary>
		/// The same list is handed to the read-only base, so changes made here show through the
		/// public view.
		/// </summary>
		protected ObservableRangedCollection<TViewModelItem> ViewModels { get; private set; }

		private MvvmObservableCollection(ObservableRangedCollection<TViewModelItem> viewModels, IEnumerable sourceCollection, ConvertModelToViewModelDelegate converter, Boolean convertNulls = false) : base(viewModels)
		{
			SourceCollection = sourceCollection;
			ViewModels = viewModels;
			Converter = converter;
			m_ConvertNulls = convertNulls;

			// Null source items still produce a null entry, so view model indexes stay aligned
			// one-to-one with source indexes.
			var viewModelList = SourceCollection.Cast<TModelItem>().Select(item => item == null && !m_ConvertNulls ? null : Converter(item));

			//  Add the current items to the viewmodel list.
			ViewModels.SetCollection(viewModelList);

			//  Listen out for change events.
			var notifyCollectionChanged = SourceCollection as INotifyCollectionChanged;
			if (notifyCollectionChanged != null)
				CollectionChangedEventManager.AddListener(notifyCollectionChanged, this);
		}
		
		public MvvmObservableCollection(IEnumerable sourceCollection, ConvertModelToViewModelDelegate converter) : this(new ObservableRangedCollection<TViewModelItem>(), sourceCollection, converter)
		{ }
		
		public MvvmObservableCollection(IEnumerable<TModelItem> sourceCollection, ConvertModelToViewModelDelegate converter) : this(new ObservableRangedCollection<TViewModelItem>(), (IEnumerable)sourceCollection, converter)
		{ }

		public MvvmObservableCollection(IEnumerable<TModelItem> sourceCollection, ConvertModelToViewModelDelegate converter, Boolean convertNulls) : this(new ObservableRangedCollection<TViewModelItem>(), (IEnumerable)sourceCollection, converter, convertNulls)
		{ }

		/// <summary>
		/// The removal callback is set after the initial fill, and the fill itself removes nothing.
		/// </summary>
		public MvvmObservableCollection(IEnumerable collection, ConvertModelToViewModelDelegate converter, ViewModelRemovedDelegate removed) : this(collection, converter)
		{
			ViewModelRemoved = removed;
		}

		public MvvmObservableCollection(IEnumerable<TModelItem> collection, ConvertModelToViewModelDelegate converter, ViewModelRemovedDelegate removed) : this(collection, converter)
		{
			ViewModelRemoved = removed;
		}

		public MvvmObservableCollection(IEnumerable<TModelItem> collection, ConvertModelToViewModelDelegate converter, ViewModelRemovedDelegate removed, Boolean convertNulls) : this(collection, converter, convertNulls)
		{
			ViewModelRemoved = removed;
		}

		public delegate TViewModelItem ConvertModelToViewModelDelegate(TModelItem modelItem);
		public delegate void ViewModelRemovedDelegate(TViewModelItem viewModel);

		/// <summary>
		/// Rebuilds the whole list from the source. It first calls the removal callback for every
		/// current non-null view model.
		/// </summary>
		public void Reset()
		{
			if (ViewModelRemoved != null)
			{
				foreach (var viewModel in ViewModels)
				{
					if (viewModel != null)
					{
						ViewModelRemoved(viewModel);
					}
				}
			}

			// The anonymous pairing is projected straight back to the converted item, so only view
			// models reach SetCollection.
			var viewModelList = SourceCollection
				.Cast<TModelItem>()
				.Select(item => new { modelItem = item, convertedItem = item == null && !m_ConvertNulls ? null : Converter(item)})
				.Select(b => b.convertedItem);

			ViewModels.SetCollection(viewModelList);
		}

		/// <summary>
		/// Every branch relies on view model positions matching source positions, as kept since
		/// construction.
		/// </summary>
		protected virtual void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs info)
		{
			switch (info.Action)
			{
				case NotifyCollectionChangedAction.Add:

					if (info.OldItems != null)
						throw new ArgumentException("Old items present in Add?!", "info");
					if (info.NewItems == null)
						throw new ArgumentException("New items not present in Add?!", "info");

					for (var i = 0; i < info.NewItems.Count; i++)
					{
						// For example, two items added at NewStartingIndex 3 are inserted at
						// positions 3 and 4.
						var insertPosition = info.NewStartingIndex + i;
						// An item that is not a TModelItem becomes null here and is then treated
						// like a null item.
						var modelItem = info.NewItems[i] as TModelItem;
						var viewModel = (modelItem == null && !m_ConvertNulls) ? null : Converter(modelItem);
						ViewModels.Insert(insertPosition, viewModel);
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					if (info.OldItems == null)
						throw new ArgumentException("Old items not present in Remove?!", nameof(info));
					if (info.NewItems != null)
						throw new ArgumentException("New items present in Remove?!", nameof(info));

					for (var i = 0; i < info.OldItems.Count; i++)
					{
						// Each removal shifts later entries down, so the same index is read each
						// time: three items removed from index 2 take the original positions 2, 3
						// and 4.
						var viewModel = ViewModels[info.OldStartingIndex];
						ViewModels.RemoveAt(info.OldStartingIndex);
						if (ViewModelRemoved != null)
						{
							ViewModelRemoved(viewModel);
						}
					}


					break;

				case NotifyCollectionChangedAction.Move:
					if (info.NewItems == null)
						throw new ArgumentException("New items not present in Move?!", nameof(info));
					// Only single-item moves are replayed, and ViewModels.Move is called directly
					// with the source indexes.
					if (info.NewItems.Count != 1)
						throw new NotSupportedException("Move operations only supported for one item at a time.");

					ViewModels.Move(info.OldStartingIndex, info.NewStartingIndex);
					break;

				case NotifyCollectionChangedAction.Replace:
					if (info.OldItems == null)
						throw new ArgumentException("Old items not present in Replace?!", nameof(info));
					if (info.NewItems == null)
						throw new ArgumentException("New items not present in Replace?!", nameof(info));


					// For each replaced position, the existing view model is updated in place when
					// possible, so the list keeps the same object and no removal callback runs.
					for (var i = 0; i < info.NewItems.Count; i++)
					{
						var insertPosition = info.NewStartingIndex + i;
						// A direct cast, so a replaced item that is not a TModelItem throws here,
						// unlike in the Add branch.
						var modelItem = (TModelItem)info.NewItems[i];
						var viewModel = ViewModels[insertPosition];
						var viewModelBase = viewModel as ViewModelBase<TModelItem>;
						if (viewModelBase != null)
						{
							// A ViewModelBase wrapper just receives the new model and is kept.
							viewModelBase.SetModel(modelItem);
							continue;
						}
						else
						{
							var item = (modelItem == null && !m_ConvertNulls) ? null : Converter(modelItem);
							var copyableViewModel = viewModel as ICopyable;
							if (copyableViewModel != null)
							{
								var copyableItem = item as ICopyable;
								if (copyableItem != null)
								{
									// When both the old and the freshly converted view model are
									// ICopyable, the new values are copied into the old one and
									// the new object is dropped.
									copyableViewModel.CopyFrom(copyableItem);
									continue;
								}
							}

							ViewModels[insertPosition] = item;
						}
						// Runs only when the old view model has been replaced in the list.
						if (viewModel != null && ViewModelRemoved != null)
						{
							ViewModelRemoved(viewModel);
						}
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					Reset();
					break;

				default:
					throw new ArgumentException("Unrecognised collection change operation.", "info");
			}
		}

		#region Implementation of IMove

		/// <summary>
		/// Delegates the move to the source collection; the view models move only when the source
		/// then raises its Move event.
		/// </summary>
		public void Move(int oldIndex, int newIndex)
		{
			var sourceCollectionMove = SourceCollection as IMove;
			if (sourceCollectionMove != null)
			{
				sourceCollectionMove.Move(oldIndex, newIndex);
				return;
			}
			
			throw new NotSupportedException();
		}

		#endregion

		/// <summary>
		/// Handles only events from this collection's own source. It always returns true.
		/// </summary>
		public virtual Boolean ReceiveWeakEvent(Type managerType, Object sender, EventArgs args)
		{
			if (sender == SourceCollection)
			{
				var collectionChangedEventArgs = args as NotifyCollectionChangedEventArgs;
				if(collectionChangedEventArgs != null)
					OnSourceCollectionChanged(sender, collectionChangedEventArgs);
			}
			return true;
		}
	}
}
