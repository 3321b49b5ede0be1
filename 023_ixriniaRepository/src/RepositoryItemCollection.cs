/*
 * Keeps a local, sorted, observable list of models in step with an IRepositoryView. Callers edit
 * the writable inner collection through Add, Insert, Move and Delete, and push their edits with
 * Save. Save sets IgnoreInternalUpdates so the view's own events for those edits are skipped, then
 * re-sorts. Changes made elsewhere arrive as item events, which insert, replace or remove copies
 * found by binary search, or as reset and remote-update events, which reload everything. Items are
 * ordered by key, compared ordinally, and the paired subclass puts non-local items before local
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public class RepositoryItemCollection<TModel> : ReadOnlyObservableCollection<TModel> where TModel : class
    {
        #region Fields

        /// <summary>
        /// The writable list behind the read-only base; every change goes through it so the base
        /// and its CollectionChanged subscribers see it.
        /// </summary>
        private ObservableRangedCollection<TModel> InternalCollection { get; }

        public IRepositoryView<TModel> RepositoryView { get; }

        /// <summary>
        /// Set only while Save pushes local edits, so the item events the view raises for them are
        /// not applied a second time.
        /// </summary>
        private bool IgnoreInternalUpdates { get; set; }

        #endregion

        #region Construction

        public RepositoryItemCollection(IRepositoryView<TModel> repositoryView)
            : this(repositoryView, new ObservableRangedCollection<TModel>())
        {
        }

        private RepositoryItemCollection(IRepositoryView<TModel> repositoryView,
                                         ObservableRangedCollection<TModel> collection)
            : base(collection)
        {
            RepositoryView = repositoryView;
            InternalCollection = collection;

            RepositoryView.RepositoryViewItemUpdated += OnRepositoryViewItemUpdated;
            RepositoryView.RepositoryViewReset += OnRepositoryViewReset;
            RepositoryView.RepositoryViewRemotelyUpdated += OnRepositoryViewRemotelyUpdated;

            // Avoid copying all the items individually, use AddRange instead
            collection.AddRange(repositoryView.GetAll());
        }

        #endregion

        #region IRepositoryItemCollection<TModel> Methods

        /// <summary>
        /// ReadOnlyObservableCollection exposes CollectionChanged only as protected or through the
        /// explicit INotifyCollectionChanged interface, so this public event forwards subscriptions
        /// to it.
        /// </summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }

        /// <summary>
        /// Add, Insert and Move change only the local list; the view learns of them on the next
        /// Save.
        /// </summary>
        public void Add(TModel item)
        {
            InternalCollection.Add(item);
        }

        /// <summary>
        /// Unlike Add, Delete reaches the view immediately, and an item not in the local list is
        /// still deleted from the view.
        /// </summary>
        public void Delete(TModel item)
        {
            if (InternalCollection.Contains(item))
            {
                InternalCollection.Remove(item);
            }

            RepositoryView.Delete(item);
        }

        public void Insert(int index, TModel item)
        {
            InternalCollection.Insert(index, item);
        }

        public void Move(int oldIndex, int newIndex)
        {
            InternalCollection.Move(oldIndex, newIndex);
        }

        /// <summary>
        /// Saves one item and tells the view which earlier item it follows. It walks back from the
        /// item's position past items with an empty key to the nearest item that has a key, and
        /// leaves insertAfter null if there is none; e.g. in [A "a", B "", C], saving C skips B and
        /// passes A. An item not in the list is saved with null. The finally block re-sorts the
        /// list even when the save throws.
        /// </summary>
        public void Save(TModel item)
        {
            try
            {
                IgnoreInternalUpdates = true;

                var index = InternalCollection.IndexOf(item);
                if (index >= 0)
                {
                    var insertAfter = default(TModel);

                    if (index >= 1)
                    {
                        index -= 1;
                        insertAfter = InternalCollection[index];
                        while (string.IsNullOrEmpty(RepositoryView.GetKey(insertAfter)))
                        {
                            index -= 1;
                            if (index < 0)
                            {
                                insertAfter = default(TModel);
                                break;
                            }

                            insertAfter = InternalCollection[index];
                        }
                    }

                    RepositoryView.AddOrUpdate(item, insertAfter);
                }
                else
                {
                    RepositoryView.AddOrUpdate(item, null);
                }
            }
            finally
            {
                IgnoreInternalUpdates = false;
                InternalCollection.QuickSort(Comparer<TModel>.Create(CompareRepositoryItem));
            }
        }

        /// <summary>
        /// Saves the whole list in order through the grouped AddOrUpdate extension, with the view's
        /// events suppressed, then re-sorts.
        /// </summary>
        public void Save()
        {
            try
            {
                IgnoreInternalUpdates = true;
                RepositoryView.AddOrUpdate(InternalCollection);
            }
            finally
            {
                IgnoreInternalUpdates = false;
                InternalCollection.QuickSort(Comparer<TModel>.Create(CompareRepositoryItem));
            }
        }

        /// <summary>
        /// Applies a change reported by the view to the local list. Every lookup is a binary
        /// search, so the list must already be sorted. Inserted and replacing items are copies made
        /// by RepositoryView.Copy, not the view's own instance.
        /// </summary>
        protected virtual void OnRepositoryViewItemUpdated(object sender, RepositoryViewItemUpdatedArgs<TModel> args)
        {
            if (IgnoreInternalUpdates)
            {
                return;
            }

            switch (args.State)
            {
                case RepositoryItemUpdateState.Added:
                {
                    // A negative result holds the insertion point as its complement, so
                    // Math.Abs(index) - 1 recovers it: -3 means insert at 2. A non-negative result
                    // means the key is already present, which throws.
                    var index = InternalCollection.BinarySearch(args.Item, CompareRepositoryItem);
                    if (index < 0)
                    {
                        index = Math.Abs(index) - 1;
                        TModel item = RepositoryView.Copy(args.Item);
                        // An insertion point equal to Count means append.
                        if (index < InternalCollection.Count)
                        {
                            InternalCollection.Insert(index, item);
                        }
                        else
                        {
                            InternalCollection.Add(item);
                        }
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    break;
                }
                case RepositoryItemUpdateState.Updated:
                {
                    // Searches by the old key because an update may have changed the item's key; a
                    // miss throws.
                    var index = InternalCollection.BinarySearch(args.OldKey, (key, model) =>
                                                                             CompareRepositoryItemKey(key,
                                                                                                      args.Item,
                                                                                                      model));
                    if (index >= 0)
                    {
                        TModel item = RepositoryView.Copy(args.Item);
                        InternalCollection[index] = item;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    break;
                }
                case RepositoryItemUpdateState.Deleted:
                {
                    // A delete for an item that is not found is ignored, e.g. one already removed
                    // locally by Delete.
                    var index = InternalCollection.BinarySearch(args.OldKey, (key, model) =>
                                                                             CompareRepositoryItemKey(key,
                                                                                                      args.Item,
                                                                                                      model));
                    if (index >= 0)
                    {
                        InternalCollection.RemoveAt(index);
                    }
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // All the operations above could of changed the items order
            InternalCollection.QuickSort(Comparer<TModel>.Create(CompareRepositoryItem));
        }

        /// <summary>
        /// Compares the first item's key with the second item's key ordinally; a null first item
        /// sorts before anything.
        /// </summary>
        protected virtual int CompareRepositoryItem(TModel previousItem, TModel currentItem)
        {
            if (previousItem != null)
            {
                var key = RepositoryView.GetKey(previousItem);
                return CompareRepositoryItemKey(key, previousItem, currentItem);
            }

            return -1;
        }

        protected virtual int CompareRepositoryItemKey(string updatedKey, TModel updatedModel, TModel existingModel)
        {
            return string.CompareOrdinal(updatedKey, RepositoryView.GetKey(existingModel));
        }

        #endregion

        #region Methods

        /// <summary>
        /// A reset and a remote update are handled the same way, by reloading the whole list from
        /// GetAll.
        /// </summary>
        private void OnRepositoryViewReset(object sender, RepositoryViewResetArgs args)
        {
            InternalCollection.SetCollection(RepositoryView.GetAll());
        }

        private void OnRepositoryViewRemotelyUpdated(object sender, RepositoryViewUpdatedArgs args)
        {
            InternalCollection.SetCollection(RepositoryView.GetAll());
        }

        #endregion
    }

    /// <summary>
    /// Sorts paired items by IsLocal first, where false comes before true so non-local items lead,
    /// then by key ordinally; null items throw instead of sorting first.
    /// </summary>
    public class RepositoryPairedItemCollection<TModel> : RepositoryItemCollection<RepositoryPairedItem<TModel>>
        where TModel : class, ICopyable, IEquatable<TModel>
    {
        #region Constructors

        public RepositoryPairedItemCollection(IRepositoryView<RepositoryPairedItem<TModel>> repositoryView)
            : base(repositoryView)
        {
        }

        #endregion

        #region Overrides of RepositoryItemCollection<RepositoryPairedItem<TModel>>

        protected override int CompareRepositoryItem(RepositoryPairedItem<TModel> left, RepositoryPairedItem<TModel> right)
        {
            if (left == null) throw new ArgumentNullException(nameof(left));
            if (right == null) throw new ArgumentNullException(nameof(right));

            return CompareRepositoryItemKey(left.Key, left, right);
        }

        protected override int CompareRepositoryItemKey(string updatedKey, RepositoryPairedItem<TModel> updatedModel,
                                                        RepositoryPairedItem<TModel> existingModel)
        {
            // e.g. a non-local item keyed "z" comes before a local item keyed "a".
            var result = updatedModel.IsLocal.CompareTo(existingModel.IsLocal);

            return result != 0 ? result : string.CompareOrdinal(updatedKey, existingModel.Key);
        }

        #endregion
    }
}
