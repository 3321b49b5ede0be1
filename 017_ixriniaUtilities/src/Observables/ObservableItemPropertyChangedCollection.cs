using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ixrinia.Utilities.Observables
{
    /// <summary>
    /// Provide a collection where we want to know when properties of items in the collection change
    /// </summary>
    /// <typeparam name="TItemType">The subscribed collection type</typeparam>
    /// <remarks>
    /// This class is basically an over-engineered way to do the following if you can 
    /// carry the dependency around with you:
    ///
    ///                x.PropertyChanged -= PropertyChangedSubscriber
    ///       or 
    ///                x.CollectionItemPropertyChanged -= ItemPropertyChangedSubscriber;    
    /// </remarks>
    public class ObservableItemPropertyChangedCollection<TItemType>
        : ObservableItemCollectionBase<INotifyPropertyChanged, PropertyChangedEventHandler>, INotifyCollectionItemChanged<TItemType>
    {
        public event EventHandler<CollectionItemPropertyChangedEventArgs<TItemType>> CollectionItemPropertyChanged;

        protected virtual void OnCollectionItemChanged(object sender, CollectionItemPropertyChangedEventArgs<TItemType> args)
        {
            CollectionItemPropertyChanged?.Invoke(sender, args);
        }

        public ObservableItemPropertyChangedCollection(IEnumerable items)
        : this(items, items as INotifyCollectionChanged)
        {
        }

        public ObservableItemPropertyChangedCollection(IEnumerable items, INotifyCollectionChanged notifyCollectionChanged)
            : base(items, notifyCollectionChanged)
        {
        }

        protected override PropertyChangedEventHandler Subscribe(INotifyPropertyChanged propertyChanged)
        {
            // A weak wrapper keeps a long-lived item from holding this collection alive; the
            // lambda detaches it after the collection has been collected.
            var weakHandler = WeakEventHandler.Wrap<PropertyChangedEventHandler>(ContainedElementChanged,
                                                                                 handler =>
                                                                                 propertyChanged.PropertyChanged -= handler);

            propertyChanged.PropertyChanged += weakHandler;
            // The same wrapper instance is returned so that Unsubscribe can remove exactly the
            // delegate that was added.
            return weakHandler;
        }

        protected override void Unsubscribe(INotifyPropertyChanged propertyChanged, PropertyChangedEventHandler eventHandler)
        {
            propertyChanged.PropertyChanged -= eventHandler;
        }

        private void ContainedElementChanged(object sender, PropertyChangedEventArgs args)
        {
            // The sender is cast to TItemType, so an element that implements
            // INotifyPropertyChanged but is not a TItemType throws here; the event reports this
            // collection as its sender.
            OnCollectionItemChanged(this, new CollectionItemPropertyChangedEventArgs<TItemType>((TItemType)sender, args.PropertyName));
        }
    }
}
