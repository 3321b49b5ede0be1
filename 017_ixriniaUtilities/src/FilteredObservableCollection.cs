/*
 * Presents a live, filtered view of a source sequence in which only items the predicate accepts
 * appear, in source order. A map with one entry per source item records that item's position in
 * the view, or -1, and the source's CollectionChanged events are translated through it into local
 * inserts, removals, moves and replacements. Edits made to the view are forwarded to the source
 * list and come back through those events. RedirectToSourceCollection picks which path the
 * overridden IList operations take, so event handling and re-evaluation switch it off while they
 * work.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace ixrinia.Utilities {
    public class FilteredObservableCollection<TItem>:ObservableRangedCollection<TItem>,IDisposable {
        /// <summary>
        /// Only for local changes: when true, replacing an element with the very same reference
        /// skips the base replacement.
        /// </summary>
        public bool IgnoreReplaceForEqualReferences { get; set; }

        public FilteredObservableCollection(IEnumerable<TItem> sourceCollection, Predicate<TItem> filter) {
            this.m_Filter = filter;
            this.m_FilteredItems = new List<int>(sourceCollection.Count());
            this.m_SourceCollection = sourceCollection;

            // Own items collection must get populated before subscribing to events.
            this.ReevaluateItems();

            // Subscribe to events after the initial evaluation.
            this.RedirectToSourceCollection = true;
            var sourceNotifyCollectionChanged = sourceCollection as INotifyCollectionChanged;
            if(sourceNotifyCollectionChanged != null) {
                // The wrapped handler is kept so that Dispose can detach the same delegate.
                this.m_SourceNotifyCollectionChangedHandler = WeakEventHandler.Wrap<NotifyCollectionChangedEventHandler>( OnCollectionChanged, eventHandler => { sourceNotifyCollectionChanged.CollectionChanged -= eventHandler; } );
                sourceNotifyCollectionChanged.CollectionChanged += this.m_SourceNotifyCollectionChangedHandler;
            }
        }

        /// <summary>
        /// True except while this class applies changes to itself; while true, insert, remove,
        /// clear and set on the view edit the source list instead.
        /// </summary>
        protected bool RedirectToSourceCollection { get; set; }

        protected override void InsertItem(int index,TItem item) {
            if(this.RedirectToSourceCollection) {
                IList<TItem> sourceList = this.m_SourceCollection as IList<TItem>;
                if(sourceList == null) {
                    throw new InvalidOperationException("Collection is read-only.");
                }
                // An index that is negative or at or past the end appends to the source. Otherwise
                // the item goes just before the source position of the view item now at index.
                // Example: source [a,b,c,d] and view [b,d]; inserting x at view index 1 puts x at
                // source index 3, before d. If the filter rejects x, it stays out of the view.
                if((index<0)||(index>=this.Count)) {
                    sourceList.Add(item);
                } else {
                    int nSourceIndex = sourceList.IndexOf(this[index]);
                    sourceList.Insert(nSourceIndex,item);
                }
            } else {
                base.InsertItem(index,item);
            }
        }

        protected override void RemoveItem(int index) {
            if(this.RedirectToSourceCollection) {
                IList<TItem> sourceList = this.m_SourceCollection as IList<TItem>;
                if(sourceList == null) {
                    throw new InvalidOperationException("Collection is read-only.");
                }
                // Removes the first source element equal to the view item; the resulting Remove
                // event then takes it out of the view.
                sourceList.Remove(this[index]);
            } else {
                base.RemoveItem(index);
            }
        }

        protected override void ClearItems() {
            if(this.RedirectToSourceCollection) {
                IList<TItem> sourceList = this.m_SourceCollection as IList<TItem>;
                if(sourceList == null) {
                    throw new InvalidOperationException("Collection is read-only.");
                }
                // Equal counts mean every source item is in the view, so the source can be cleared
                // in one call.
                if(this.Items.Count == sourceList.Count) {
                    sourceList.Clear();
                } else {
                    // A snapshot is needed because each source removal raises an event that
                    // shrinks this collection's Items during the loop.
                    TItem[] subsetToRemove = this.Items.ToArray(); // Need to force TItem[] type
                    foreach(var item in subsetToRemove) {
                        sourceList.Remove(item);
                    }
                }
            } else {
                base.ClearItems();
            }
        }

        protected override void SetItem(int index,TItem item) {
            if(this.RedirectToSourceCollection) {
                IList<TItem> sourceList = this.m_SourceCollection as IList<TItem>;
                if(sourceList == null) {
                    throw new InvalidOperationException("Collection is read-only.");
                }
                // The first source element equal to the current view item is overwritten, and the
                // Replace event then updates the view.
                int sourceIndex = sourceList.IndexOf(this[index]);
                sourceList[sourceIndex] = item;
            } else if(!this.IgnoreReplaceForEqualReferences || (!ReferenceEquals(this[index],item))) {
                base.SetItem(index,item);
            }
        }

        #region Filtering Functionality

        private void CheckItemsValidity() {
            int nSourceIndex = 0;

            // Call the filter on all source items. This might cause exceptions if the items are no longer valid.
            foreach(var item in this.m_SourceCollection) {
                this.m_Filter(item); // Exceptions are fine here.
                nSourceIndex++;
            }
        }

        //
        // Forces a re-evaluation of all items.
        //
        public void Refresh() {
            // Redirect is off so that the re-evaluation's inserts and removals change only this
            // view; the finally restores it even if the filter throws. Use this when the filter's
            // answer changes for items the source has not reported as changed.
            bool lRedirectToSource = this.RedirectToSourceCollection;
            this.RedirectToSourceCollection = false;
            try {
                this.ReevaluateItems();
            } finally {
                this.RedirectToSourceCollection = lRedirectToSource;
            }
        }

        /// <summary>
        /// Detaches from the source's change event; after this the view no longer follows the
        /// source.
        /// </summary>
        public void Dispose() {
            var sourceNotifyCollectionChanged = this.m_SourceCollection as INotifyCollectionChanged;
            if((null != sourceNotifyCollectionChanged)&&(null!=this.m_SourceNotifyCollectionChangedHandler)) {
                sourceNotifyCollectionChanged.CollectionChanged -= this.m_SourceNotifyCollectionChangedHandler;
            }
        }

        private void ReevaluateItems() {
            this.ReevaluateItems(this);
        }

        /// <summary>
        /// Walks the source in order, with nSourceIndex as the next view position. Accepted items
        /// are inserted or moved to that position and rejected ones are removed, so items ends up
        /// in source order, and the map gets one entry per source item.
        /// </summary>
        private void ReevaluateItems(IList<TItem> items) {
            this.m_FilteredItems.Clear();
            int nSourceIndex = 0;

            // Call the filter on all source items to decide whether to include
            // or not.
            foreach(var item in this.m_SourceCollection) {
                if(m_Filter(item)) {
                    int nPresentIndex = items.IndexOf(item);
                    if(nPresentIndex < 0) {
                        // Add the item
                        items.Insert(nSourceIndex,item);
                    } else if(nPresentIndex != nSourceIndex) {
                        // Present somewhere else - move in.
                        items.RemoveAt(nPresentIndex);
                        // Removing an entry that sits before the target position shifts that
                        // position down by one.
                        if(nPresentIndex < nSourceIndex) {
                            nSourceIndex--;
                        }
                        items.Insert(nSourceIndex,item);
                    }
                    m_FilteredItems.Add(nSourceIndex);
                    nSourceIndex++;
                } else {
                    // Remove if present
                    int nPresentIndex = items.IndexOf(item);
                    if(nPresentIndex >= 0) {
                        items.RemoveAt(nPresentIndex);
                    }
                    m_FilteredItems.Add(-1);
                }
            }

            // Renumber the filtered items indexes in the quick lookup.
            this.ReIndexFilteredItems();
        }

        //
        // Renumbers m_FilteredItems entries of the filtered items (anything >= 0) sequentially.
        // 
        private void ReIndexFilteredItems() {
            // Example: [-1,5,0,-1,0] becomes [-1,0,1,-1,2]. Each non-negative entry ends up as the
            // count of accepted items before it, which is its view index, so callers insert 0 as a
            // placeholder to learn the index for a new item.
            int nFilteredItemIndex = 0;
            for(int i = 0;i<this.m_FilteredItems.Count;i++) {
                if(this.m_FilteredItems[i] >= 0) {
                    this.m_FilteredItems[i] = nFilteredItemIndex++;
                }
            }
        }

        /// <summary>
        /// Handles source changes with redirect off, so the base and overridden operations called
        /// here act only on this view; the finally turns redirect back on even after an exception.
        /// Positions come from the event's starting indexes, which must match the source.
        /// </summary>
        virtual protected void OnCollectionChanged(object sender,NotifyCollectionChangedEventArgs info) {
            this.RedirectToSourceCollection = false;
            try {
                switch(info.Action) {
                    case NotifyCollectionChangedAction.Add:
                        if(null != info.OldItems) {
                            throw new ArgumentException("Old items present in Add?!","info");
                        }
                        if(null == info.NewItems) {
                            throw new ArgumentException("New items not present in Add?!","info");
                        }
                        for(int i = 0;i<info.NewItems.Count;i++) {
                            int nSourceIndex = info.NewStartingIndex + i;
                            var item = (TItem)info.NewItems[i];
                            if(m_Filter(item)) {
                                // Accepted by filter, check if it can be added to our items.
                                // Placeholder index so the OnInsert won't choke
                                m_FilteredItems.Insert(nSourceIndex,0);
                                this.ReIndexFilteredItems();
                                // Example: map [-1,0,-1,1] for view [b,d]; an accepted x added at
                                // source index 2 gives [-1,0,0,-1,1], which is renumbered to
                                // [-1,0,1,-1,2], so x goes to view index 1, between b and d.
                                base.Insert(this.m_FilteredItems[nSourceIndex],item);
                            } else {
                                // Not accepted by filter.
                                m_FilteredItems.Insert(nSourceIndex,-1);
                            }
                            this.ReIndexFilteredItems();
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        if(null == info.OldItems) {
                            throw new ArgumentException("Old items not present in Remove?!","info");
                        }
                        if(null != info.NewItems) {
                            throw new ArgumentException("New items present in Remove?!","info");
                        }
                        for(int i = 0;i<info.OldItems.Count;i++) {
                            // Every removed item uses OldStartingIndex because, once a map entry
                            // is removed, the next removed item's entry slides into that same
                            // slot.
                            int nSourceIndex = info.OldStartingIndex;
                            var item = (TItem)info.OldItems[i];
                            if(this.Contains(item)) {
                                base.Remove(item);
                            }
                            this.m_FilteredItems.RemoveAt(nSourceIndex);
                            this.ReIndexFilteredItems();
                        }
                        break;
                    case NotifyCollectionChangedAction.Move:
                        if(null == info.NewItems) {
                            throw new ArgumentException("New items not present in Move?!","info");
                        }
                        if(info.NewItems.Count != 1) {
                            throw new NotSupportedException("Move operations only supported for one item at a time.");
                        }
                        var oldItem = (TItem)info.OldItems[0];
                        var newItem = (TItem)info.NewItems[0];

                        // Example: map [0,-1,1,2] for view [a,c,d]; moving source index 0 to 3
                        // takes view index 0, gives [-1,1,2,0], which is renumbered to [-1,0,1,2],
                        // so a moves to view index 2.
                        if(m_Filter(newItem) && m_Filter(oldItem)) {
                            int nOldPresentIndex = this.m_FilteredItems[info.OldStartingIndex];
                            this.m_FilteredItems.RemoveAt(info.OldStartingIndex);
                            this.m_FilteredItems.Insert(info.NewStartingIndex,0);
                            this.ReIndexFilteredItems();
                            int nNewPresentIndex = this.m_FilteredItems[info.NewStartingIndex];
                            base.Move(nOldPresentIndex,nNewPresentIndex);
                        } else {
                            // A rejected item has no place in the view, so only its -1 marker
                            // moves.
                            this.m_FilteredItems.RemoveAt(info.OldStartingIndex);
                            this.m_FilteredItems.Insert(info.NewStartingIndex,-1);
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        if(null == info.OldItems) {
                            throw new ArgumentException("Old items not present in Replace?!","info");
                        }
                        if(null == info.NewItems) {
                            throw new ArgumentException("New items not present in Replace?!","info");
                        }
                        for(int i = 0;i<info.NewItems.Count;i++) {
                            int nSourceIndex = info.NewStartingIndex + i;
                            var item = (TItem)info.NewItems[i];
                            // The map entry still describes the old item. If the old item is in
                            // view and the new one is accepted, it is set in place; if the new one
                            // is rejected, it is removed. A rejected old item followed by an
                            // accepted new one is inserted at the placeholder's renumbered index.
                            if(this.m_FilteredItems[nSourceIndex] >= 0) {
                                if(m_Filter(item)) {
                                    // Goes through SetItem with redirect off, so
                                    // IgnoreReplaceForEqualReferences applies here.
                                    this[m_FilteredItems[nSourceIndex]] = item;
                                } else {
                                    this.RemoveAt(this.m_FilteredItems[nSourceIndex]);
                                    this.m_FilteredItems[nSourceIndex] = -1;
                                }
                            } else if(m_Filter(item)) {
                                this.m_FilteredItems[nSourceIndex] = 0;
                                this.ReIndexFilteredItems();
                                this.InsertItem(this.m_FilteredItems[nSourceIndex],item);
                            }
                            this.ReIndexFilteredItems();
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Rebuilding into an empty list means every accepted item is simply
                        // appended in source order, and the whole list is then handed to
                        // SetCollection in one step.
                        var items = new List<TItem>();
                        this.m_FilteredItems.Clear();
                        this.ReevaluateItems(items);
                        this.SetCollection(items);
                        break;
                    default:
                        throw new ArgumentException("Unrecognised collection change operation.","info");
                }
            } finally {
                this.RedirectToSourceCollection = true;
            }
        }

        private readonly Predicate<TItem> m_Filter;
        /// <summary>
        /// One entry per source item, in source order, holding that item's index in this view, or
        /// -1 when the filter rejects it.
        /// </summary>
        private readonly IList<int> m_FilteredItems;
        private readonly IEnumerable<TItem> m_SourceCollection;
        private readonly NotifyCollectionChangedEventHandler m_SourceNotifyCollectionChangedHandler;

        #endregion
    }
}
