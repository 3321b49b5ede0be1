/*
 * Raises an event when a property of an item in a collection changes.
 */
namespace ixrinia.Utilities;

public interface INotifyCollectionItemChanged<TItemType>
{
    event EventHandler<CollectionItemPropertyChangedEventArgs<TItemType>> CollectionItemPropertyChanged;
}
