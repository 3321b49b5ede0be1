/*
 * Keeps an editable, selectable list of view models in step with a repository view. Models live in
 * RepositoryCollection, each is wrapped in a view model by RepositoryViewModelsCollection, and
 * ViewModels shows that list with items marked deleted filtered out. Edits go through
 * OnInternalItemChanged, which locks a persistent item on its first modification; SaveItems later
 * writes deletions and adds or updates in one group, unlocks, and re-sorts by key. Repository
 * events flow back in: single-item updates are merged by binary search, resets reload everything,
 * and remote updates are merged by Difference so that unsaved and self-locked rows survive. Most
 * of these steps rely on RepositoryCollection being ordered by CompareRepositoryItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using ixrinia.Configuration;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Repository
{
    /// <summary>
    /// Derived classes supply Convert and CreateNew. The class listens for selection changes
    /// through the weak-event manager, which calls ReceiveWeakEvent.
    /// </summary>
    public abstract class RepositoryItemCollectionViewModel<TModel, TViewModel> : ObservableObject, IWeakEventListener, IDisposable
        where TModel : class, ICopyable, IEquatable<TModel>
        where TViewModel : RepositoryItemViewModelBase<TModel>
    {
        /// <summary>
        /// The owner's callback. OnInternalItemChanged calls it only after any needed lock is
        /// obtained; New calls it directly.
        /// </summary>
        private RepositoryItemViewModelBase<TModel>.ChangedDelegate OnItemChanged { get; }
        private IModalDialogService ModalDialogService { get; }
        private ISettings Settings { get; }
        /// <summary>
        /// Set while SaveItems writes, so that item events the repository raises for those writes
        /// are not merged back in. The Added branch would throw for a key that is already present.
        /// </summary>
        private bool IgnoreInternalUpdates { get; set; }

        /// <summary>
        /// Code here indexes this list and RepositoryViewModelsCollection with the same index, so
        /// it relies on the two staying aligned.
        /// </summary>
        protected ObservableRangedCollection<TModel> RepositoryCollection { get; }
        protected MvvmObservableCollection<TModel, TViewModel> RepositoryViewModelsCollection { get; }
        protected IRepositoryView<TModel> RepositoryView { get; }

        /// <summary>
        /// Builds a new read-only wrapper on every read. Items marked deleted are excluded because
        /// it wraps the filtered list.
        /// </summary>
        public ReadOnlyCollection<TViewModel> Items => new ReadOnlyCollection<TViewModel>(ViewModels);

        public bool IsItemSelected => SelectedViewModel != null;

        public TViewModel SelectedViewModel
        {
            // A value is returned only when exactly one item is selected. With zero or several
            // selected this is null, so IsItemSelected is false during a multi-selection.
            get => SelectedViewModels.Count == 1 ? SelectedViewModels[0] : null;
            set
            {
                // The compare uses the getter. Assigning null while several items are selected
                // therefore changes nothing, because the getter already returns null.
                if (value != SelectedViewModel)
                {
                    if (value == null)
                        SelectedViewModels.Clear();
                    else if (SelectedViewModels.Count == 0)
                        SelectedViewModels.Add(value);
                    else if (SelectedViewModels.Count == 1)
                        SelectedViewModels[0] = value;
                    else
                    {
                        // A multi-selection collapses to the single assigned item.
                        SelectedViewModels.Clear();
                        SelectedViewModels.Add(value);
                    }
                }
            }
        }

        private FilteredObservableCollection<TViewModel> m_ViewModels;
        public FilteredObservableCollection<TViewModel> ViewModels
        {
            get
            {
                if (m_ViewModels == null)
                {
                    // The field is assigned before EnsureActiveInitialised runs. That method reads
                    // this property again, and the assignment keeps it from creating a second
                    // collection.
                    m_ViewModels = CreateViewModels();
                    EnsureActiveInitialised();
                }

                return m_ViewModels;
            }
        }

        protected virtual FilteredObservableCollection<TViewModel> CreateViewModels()
        {
            // The predicate is passed as a method group, so overriding FilterViewModelPredicate
            // changes what the list shows.
            return new FilteredObservableCollection<TViewModel>(RepositoryViewModelsCollection, FilterViewModelPredicate);
        }

        private ObservableRangedCollection<TViewModel> m_SelectedViewModels;
        public ObservableRangedCollection<TViewModel> SelectedViewModels
        {
            get
            {
                if (m_SelectedViewModels == null)
                {
                    m_SelectedViewModels = CreateSelectedViewModels();
                    EnsureActiveInitialised();
                }

                return m_SelectedViewModels;
            }
        }

        protected virtual ObservableRangedCollection<TViewModel> CreateSelectedViewModels()
        {
            var results = new ObservableRangedCollection<TViewModel>();

            // Registers this object with the weak-event manager, so ReceiveWeakEvent gets this
            // list's changes and raises SelectedViewModel notifications.
            CollectionChangedEventManager.AddListener(results, this);
            
            return results;
        }

        protected virtual bool FilterViewModelPredicate(TViewModel item)
        {
            // Items marked deleted stay in RepositoryCollection until SaveItems removes them; this
            // only hides them from view.
            return !item.IsDeleted;
        }

        /// <summary>
        /// New inserts at index 0 when true and appends at the end when false.
        /// </summary>
        protected bool InsertNewItems { get; set; } = true;

        /// <summary>
        /// Passing initialise as false skips the first load, leaving the derived class to call
        /// Initialise itself.
        /// </summary>
        protected RepositoryItemCollectionViewModel(IRepositoryView<TModel> repositoryView, RepositoryItemViewModelBase<TModel>.ChangedDelegate onItemChanged, IModalDialogService modalDialogService, ISettings settings, bool initialise = true)
        {
            RepositoryView = repositoryView;
            // Each handler is wrapped together with an action that detaches the wrapper from the
            // same event.
            RepositoryView.RepositoryViewItemUpdated += WeakEventHandler.Wrap<EventHandler<RepositoryViewItemUpdatedArgs<TModel>>>(OnRepositoryViewItemUpdated, eventHandler => repositoryView.RepositoryViewItemUpdated -= eventHandler);
            RepositoryView.RepositoryViewReset += WeakEventHandler.Wrap<EventHandler<RepositoryViewResetArgs>>(OnRepositoryViewReset, eventHandler => repositoryView.RepositoryViewReset -= eventHandler);
            RepositoryView.RepositoryViewRemotelyUpdated += WeakEventHandler.Wrap<EventHandler<RepositoryViewUpdatedArgs>>(OnRepositoryViewRemotelyUpdated, eventHandler => repositoryView.RepositoryViewRemotelyUpdated -= eventHandler);
            OnItemChanged = onItemChanged;
            ModalDialogService = modalDialogService;
            Settings = settings;
            RepositoryCollection = new ObservableRangedCollection<TModel>();
            // Every view model is created with OnInternalItemChanged as its change callback, so
            // its edits pass through the locking step.
            RepositoryViewModelsCollection = new MvvmObservableCollection<TModel, TViewModel>(RepositoryCollection, item => Convert(item, OnInternalItemChanged));

            CollectionChangedEventManager.AddListener(RepositoryViewModelsCollection, this);

            if (initialise)
                Initialise();
        }

        private void OnRepositoryViewRemotelyUpdated(object sender, RepositoryViewUpdatedArgs args)
        {
            // A remote change is merged rather than reloaded, so local unsaved and locked items
            // are kept.
            Resynchronise();
        }

        private void OnRepositoryViewReset(object sender, RepositoryViewResetArgs args)
        {
            // A reset reloads the whole model list from the view.
            Initialise();
        }

        protected void Initialise()
        {
            RepositoryCollection.SetCollection(RepositoryView.GetAll().ToList());
            // Reading ViewModels may create it lazily; either way, the first visible item is
            // selected if nothing is selected yet.
            if (ViewModels.Any() && SelectedViewModels.Count <= 0) SelectedViewModels.Add(ViewModels.First());
        }

        public virtual void SaveItems()
        {
            try
            {
                // The finally block clears this flag and re-sorts even if a store call throws.
                IgnoreInternalUpdates = true;

                // All store writes of one save run inside a single group, which ends when the
                // using block disposes it.
                using (RepositoryView.BeginGroup())
                {
                    // The | operator runs both steps, so deletions and changes both reach the
                    // store before the items are marked Saved() below.
                    if (InternalDeleteItems() | InternalAddOrUpdate())
                        UnlockItems();

                    // Deleted items were already removed, so only the remaining visible items are
                    // marked saved.
                    ViewModels.ForEach(viewModel => viewModel.Saved());
                }
            }
            finally
            {
                IgnoreInternalUpdates = false;

                RepositoryCollection.QuickSort(Comparer<TModel>.Create(CompareRepositoryItem));
            }
        }

        /// <summary>
        /// Walks the unfiltered list, so hidden deleted items are included. Only persistent ones
        /// are deleted from the store; unsaved new items are just dropped locally.
        /// </summary>
        private bool InternalDeleteItems()
        {
            var repositoryDataChanged = false;
            for (var index = 0; index < RepositoryViewModelsCollection.Count; index++)
            {
                TViewModel viewModel = RepositoryViewModelsCollection[index];
                if (!viewModel.IsDeleted)
                    continue;

                if (viewModel.IsPersistent)
                {
                    RepositoryView.Delete(viewModel.RepositoryItem);
                    repositoryDataChanged = true;
                }
                
                RepositoryCollection.RemoveAt(index);
                // RemoveAt shifts the next item into this slot, so the index steps back. For
                // example, with deleted items at 2 and 3, removing 2 sets index to 1, and the loop
                // then checks the old item 3 at index 2.
                index--;
            }

            return repositoryDataChanged;
        }

        /// <summary>
        /// Sends each changed item to the view with its neighbours. The previous item is the last
        /// one visited, whether changed or not. Because deletions run first, removed items are
        /// never used as neighbours.
        /// </summary>
        private bool InternalAddOrUpdate()
        {
            TModel previousItem = null;
            var repositoryDataChanged = false;
            for (var index = 0; index < RepositoryViewModelsCollection.Count; index++)
            {
                TViewModel viewModel = RepositoryViewModelsCollection[index];
                if (!viewModel.HasChanged)
                {
                    previousItem = viewModel.RepositoryItem;
                    continue;
                }

                // The next neighbour is the first later item whose Key is not null or whitespace.
                // For example, in A, B (changed), C (blank key), D, item B is sent with A and D.
                TViewModel nextItem = RepositoryViewModelsCollection.Skip(index+1).SkipWhile(skipItem => string.IsNullOrWhiteSpace(skipItem.Key)).FirstOrDefault();
                RepositoryView.AddOrUpdate(viewModel.RepositoryItem, previousItem, nextItem?.RepositoryItem);
                repositoryDataChanged = true;
                previousItem = viewModel.RepositoryItem;
            }

            // When the view generates numeric-only keys, the list is re-sorted by key after the
            // writes.
            if (RepositoryView.GenerateNumericOnlyKeys)
                RepositoryCollection.QuickSort(Comparer<TModel>.Create(CompareRepositoryItem));
            return repositoryDataChanged;
        }

        /// <summary>
        /// Does nothing unless the view supports locks. Every item, changed or not, gets the state
        /// that Unlock returns.
        /// </summary>
        public virtual void UnlockItems()
        {
            if (RepositoryView is IRepositoryLocks<TModel> repositoryLocks)
            {
                RepositoryViewModelsCollection.ForEach(item =>
                {
                    item.LockState = repositoryLocks.Unlock(item.RepositoryItem);
                });
            }
        }

        protected virtual bool ValidateAllViewModels()
        {
            // All stops at the first view model that fails Validate, so later items are not
            // validated in that call.
            return ViewModels.All(viewModel => viewModel.Validate());
        }

        public bool CanNew => true;

        /// <summary>
        /// Adds a fresh model, selects its view model, marks it changed and notifies the owner. No
        /// lock is taken, because the owner's callback is called directly.
        /// </summary>
        public virtual TViewModel New()
        {
            var newModel = CreateNew();
            
            if (InsertNewItems)
                RepositoryCollection.Insert(0, newModel);
            else
                RepositoryCollection.Add(newModel);

            // The new view model is found by reference to the model just inserted.
            SelectedViewModel = ViewModels.First(x => x.RepositoryItem == newModel);
            SelectedViewModel.HasChanged = true;
            OnItemChanged(SelectedViewModel, ChangeAction.Modified);
            SelectedViewModel?.Validate();

            return SelectedViewModel;
        }

        protected abstract TViewModel Convert(TModel model, RepositoryItemViewModelBase<TModel>.ChangedDelegate onChanged);
        protected abstract TModel CreateNew();

        public virtual bool CanDuplicate => SelectedViewModels.Count == 1;

        /// <summary>
        /// The copy starts as a fresh model from CreateNew and then takes the original's data via
        /// CopyFrom.
        /// </summary>
        protected virtual TModel CreateDuplicate(TModel originalModel)
        {
            var newModel = CreateNew();
            newModel.CopyFrom(originalModel);
            return newModel;
        }

        public virtual void Duplicate()
        {
            if (!CanDuplicate)
                return;

            var oldModel = SelectedViewModel.RepositoryItem;
            var newModel = CreateDuplicate(oldModel);

            // Inserting at the original's index puts the copy just before it.
            var index = RepositoryCollection.IndexOf(oldModel);
            RepositoryCollection.Insert(index, newModel);

            // Unlike New, this lookup matches with Equals rather than by reference.
            var newViewModel = ViewModels.First(x => x.RepositoryItem.Equals(newModel));
            newViewModel.HasChanged = true;
            SelectedViewModel = newViewModel;
            // HasChanged is already true, so OnInternalItemChanged skips the lock branch and only
            // notifies the owner.
            OnInternalItemChanged(SelectedViewModel, ChangeAction.Modified);
            SelectedViewModel?.Validate();
        }

        public virtual bool CanDelete => SelectedViewModels.Count != 0;

        public virtual void Delete()
        {
            if (!CanDelete)
                return;

            if (!ConfirmDeleteWithUser())
                return;

            // Marks each selected item from the last to the first. Items whose lock fails are left
            // undeleted.
            for (var index = SelectedViewModels.Count - 1; index >= 0; index--)
            {
                var itemToDelete = SelectedViewModels[index];
                Delete(itemToDelete);
            }

            // Refresh re-applies the filter so newly deleted items disappear; selection then moves
            // to the first visible item, or to none.
            ViewModels.Refresh();
            SelectedViewModels.Clear();
            SelectedViewModel = ViewModels.FirstOrDefault();
            ValidateAllViewModels();
        }

        protected virtual void Delete(TViewModel viewModel)
        {
            // IsDeleted is set before the change is reported and is rolled back when
            // OnInternalItemChanged refuses because the lock failed.
            viewModel.IsDeleted = true;
            if (!OnInternalItemChanged(viewModel, ChangeAction.Modified))
                viewModel.IsDeleted = false;
        }

        protected virtual void OnViewModelsCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
        }

        protected virtual void OnSelectedViewModelsCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            OnPropertyChanged(nameof(SelectedViewModel));
        }

        protected virtual void OnViewModelPropertyChanged(TViewModel viewModel, System.ComponentModel.PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// A lock is requested only on the first modification of a persistent, unchanged item. It
        /// returns false when the lock is not granted, and in that case the owner's callback is not
        /// called, so callers can undo their edit.
        /// </summary>
        protected virtual bool OnInternalItemChanged(RepositoryItemViewModelBase<TModel> item, ChangeAction changeAction)
        {
            if (changeAction == ChangeAction.Modified && !item.HasChanged && item.IsPersistent)
            {
                var lockManager = RepositoryView as IRepositoryLocks<TModel>;
                if (lockManager != null)
                {
                    item.LockState = lockManager.Lock(item.RepositoryItem);
                    if (item.LockState != LockStates.LockedSuccessfully)
                        return false;
                }
            }

            OnItemChanged(item, changeAction);
            return true;
        }

        private void OnRepositoryViewItemUpdated(object sender, RepositoryViewItemUpdatedArgs<TModel> args)
        {
            // Events caused by this object's own save are ignored.
            if (IgnoreInternalUpdates) return;

            switch (args.State)
            {
                case RepositoryItemUpdateState.Added:
                    var index = RepositoryCollection.BinarySearch(args.Item, CompareRepositoryItem);
                    if (index < 0)
                    {
                        // A negative BinarySearch result encodes the insertion point.
                        // Math.Abs(index) - 1 turns -3 into index 2.
                        index = Math.Abs(index) - 1;
                        // A copy from the view is stored, not the instance carried by the event.
                        var copy = RepositoryView.Copy(args.Item);
                        // An insertion point equal to Count means the item sorts after every
                        // existing one, so it is appended.
                        if (index < RepositoryCollection.Count)
                            RepositoryCollection.Insert(index, copy);
                        else
                            RepositoryCollection.Add(copy);
                    }
                    else
                        throw new ArgumentOutOfRangeException();
                    break;

                case RepositoryItemUpdateState.Updated:
                    // The search uses OldKey, so an item whose key changed is still found at its
                    // old place.
                    index = RepositoryCollection.BinarySearch(args.OldKey, (key, model) => CompareRepositoryItemKey(key, args.Item, model));
                    if (index >= 0)
                    {
                        var copy = RepositoryView.Copy(args.Item);
                        RepositoryCollection[index] = copy;
                    }
                    else
                        throw new ArgumentOutOfRangeException();
                    break;

                case RepositoryItemUpdateState.Deleted:
                    // A deletion for a key that is not present is ignored, while a missing Updated
                    // item throws.
                    index = RepositoryCollection.BinarySearch(args.OldKey, (key, model) => CompareRepositoryItemKey(key, args.Item, model));
                    if (index >= 0)
                    {
                        RepositoryCollection.RemoveAt(index);
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Re-sorts, since an update may change an item's key and move it out of order.
            RepositoryCollection.QuickSort(Comparer<TModel>.Create(CompareRepositoryItem));
        }

        public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs args)
        {
            // Dispatch depends on the sender. The method always returns true, so every delivered
            // event counts as handled.
            if (sender == SelectedViewModels)
            {
                OnSelectedViewModelsCollectionChanged((NotifyCollectionChangedEventArgs)args);
            }
            else if (sender == ViewModels)
            {
                OnViewModelsCollectionChanged((NotifyCollectionChangedEventArgs)args);
            }
            else
            {
                // Other senders are treated as view models. The args cast uses as, so a
                // non-property event arrives as null.
                var viewModel = sender as TViewModel;
                if (viewModel != null)
                {
                    OnViewModelPropertyChanged(viewModel, args as System.ComponentModel.PropertyChangedEventArgs);
                }
            }
            return true;
        }

        private void EnsureActiveInitialised()
        {
            var viewModels = ViewModels;

            // Selects the first visible item when nothing is selected and the list is not empty.
            if (SelectedViewModels.Count <= 0 && viewModels.Count > 0)
                SelectedViewModels.Add(ViewModels.First());
        }

        public void Dispose()
        {
            // Locks are released before the filtered list is disposed, if that list was ever
            // created.
            UnlockItems();
            m_ViewModels?.Dispose();
        }

        public void Resynchronise()
        {
            // Fetches the current contents and strips entries that match items locked by us, so
            // Difference does not replace them with store copies before merging.
            List<TModel> updatedCollection = RepositoryView.GetAll().ToList();
            StripLockedItems(updatedCollection);
            Difference(RepositoryCollection, updatedCollection);
        }

        private bool FilterModifiedOrLocked(int index, TModel currentItem)
        {
            // Returns true for persistent items not locked by us. Its shape matches the filter
            // parameter of VerifyCollectionSorted.
            var viewModel = RepositoryViewModelsCollection[index];
            if (!viewModel.IsPersistent) return false;
            return !viewModel.IsLockedByUs;
        }

        /// <remarks>
        /// This assumes that both collections are sorted with the comparer specified as being valid for this repository.
        /// If this assumption is broken, this algorithm will not function correctly.
        /// </remarks>
        private void Difference(IList<TModel> currentCollection, IList<TModel> updatedCollection)
        {
            var currentIndex = 0;
            var updatedIndex = 0;

            while (currentCollection.Count >= updatedIndex || updatedCollection.Count >= currentIndex)
            {
                // The current list is exhausted, so every remaining fresh item is appended.
                if (currentIndex >= currentCollection.Count)
                {
                    for (var index = updatedIndex; index < updatedCollection.Count; index++)
                    {
                        currentCollection.Add(updatedCollection[index]);
                    }
                    break;
                }

                // The fresh list is exhausted, so the remaining current items that are persistent
                // and not locked by us are removed. The index advances only past kept items.
                if (updatedIndex >= updatedCollection.Count)
                {
                    var index = currentIndex;
                    while (index < currentCollection.Count)
                    {
                        TViewModel currentViewModel = RepositoryViewModelsCollection[index];

                        if (!currentViewModel.IsPersistent || currentViewModel.IsLockedByUs)
                        {
                            index++;
                            continue;
                        }

                        currentCollection.RemoveAt(index);
                    }
                    break;
                }

                TViewModel currentViewmodel = RepositoryViewModelsCollection[currentIndex];
                TModel updatedModel = updatedCollection[updatedIndex];

                // Unsaved and self-locked items are kept and skipped without using up a fresh
                // item.
                if (!currentViewmodel.IsPersistent || currentViewmodel.IsLockedByUs)
                {
                    currentIndex++;
                    continue;
                }

                // Example: current key "B" against fresh "C" gives B < C, so B is no longer stored
                // and is removed. Current "D" against fresh "C" inserts C before D. Equal keys
                // replace the current model with the fresh one.
                var itemComparison = CompareRepositoryItem(currentViewmodel.RepositoryItem, updatedModel);
                if (itemComparison < 0)
                {
                    currentCollection.RemoveAt(currentIndex);
                    continue;
                }

                if (itemComparison > 0)
                {
                    currentCollection.Insert(currentIndex, updatedModel);
                }
                else
                {
                    currentCollection[currentIndex] = updatedModel;
                }
                currentIndex++;
                updatedIndex++;
            }
        }

        /// <summary>
        /// This assumes the view models sort in the same order as the stored list, because it walks
        /// the fresh list only once. An item locked by us with no match stops the scan at the first
        /// stored item that sorts after it, so later locked items are still checked.
        /// </summary>
        private void StripLockedItems(IList<TModel> updatedCollection)
        {
            // Works on a copy sorted with TViewModel's default comparison, leaving the live
            // collection's order alone.
            var sortedList = RepositoryViewModelsCollection.ToArray();
            Array.Sort(sortedList);

            int updateCollectionIndex = 0;

            foreach (TViewModel currentViewModel in sortedList)
            {
                if (!currentViewModel.IsLockedByUs)
                    continue;

                while (updateCollectionIndex < updatedCollection.Count)
                {
                    TModel updatedModel = updatedCollection[updateCollectionIndex];
                    var itemComparison = CompareRepositoryItem(currentViewModel.RepositoryItem, updatedModel);
                    // The matching fresh entry is removed, and the index stays put because the
                    // next entry shifts into its slot.
                    if (itemComparison == 0)
                    {
                        updatedCollection.RemoveAt(updateCollectionIndex);
                        break;
                    }

                    // The locked item sorts before the current fresh entry, so it has no match.
                    // The scan keeps its position for the next locked item.
                    if (itemComparison < 0)
                        break;

                    updateCollectionIndex++;
                }
            }
        }

        /// <summary>
        /// True only when the items that pass the filter are strictly increasing, so duplicate keys
        /// return false. An empty list returns true.
        /// </summary>
        public bool VerifyCollectionSorted(IList<TModel> collection, Func<int, TModel, bool> filter = null)
        {
            TModel previousModel = null;
            for (var index = 0; index < collection.Count; index++)
            {
                TModel currentModel = collection[index];

                if (filter == null || filter(index, currentModel))
                {
                    if (previousModel != null && CompareRepositoryItem(previousModel, currentModel) >= 0)
                        return false;

                    previousModel = currentModel;
                }
            }

            return true;
        }

        protected virtual int CompareRepositoryItem(TModel previousItem, TModel currentItem)
        {
            // A null first item compares as smaller. Otherwise the first item's key is compared
            // ordinally with the second's.
            if (previousItem != null)
            {
                var key = RepositoryView.GetKey(previousItem);
                return CompareRepositoryItemKey(key, previousItem, currentItem);
            }

            return -1;
        }

        protected virtual int CompareRepositoryItemKey(string updatedKey, TModel updatedModel, TModel existingModel)
        {
            var key = RepositoryView.GetKey(existingModel);
            // Ordinal comparison puts "10" before "9", because '1' sorts below '9'. Taking the key
            // as a separate argument lets callers search by an old key.
            return string.CompareOrdinal(updatedKey, key);
        }

        /// <summary>
        /// Falls back to false, meaning no prompt, when Preferences is null.
        /// </summary>
        private bool ConfirmDelete => Settings.Preferences?.ConfirmDelete ?? false;

        private bool ConfirmDeleteWithUser()
        {
                if (ConfirmDelete)
                {
                    var viewModel = new ConfirmationDialogViewModel(UIStrings.ConfirmDelete, UIStrings.ConfirmDeleteSelectedItems, UIStrings.Delete, false);
                    // Only a true dialog result confirms the delete.
                    return ModalDialogService.ShowDialog(viewModel) == true;
                }

                return true;
        }
    }
}
