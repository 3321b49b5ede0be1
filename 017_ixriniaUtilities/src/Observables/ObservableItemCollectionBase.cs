using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ixrinia.Utilities.Observables
{
	/// <summary>
	/// Provides a base for helper classes which need to subscribe to INotifyCollectionChanged and 
	/// an event supplied by types T1 in a collection that provides both interfaces
	///
	/// TEventHandler = System.ComponentModel.PropertyChangedEventHandler (INotifyPropertyChanged) or
	/// System.Collections.Specialized.NotifyCollectionChangedEventHandler (INotifyNotifyNotifyCollectionChanged)
	///
	/// </summary>
	/// <typeparam name="TItemType">Type of the collection's elements</typeparam>
	/// <typeparam name="TEventHandler">Event Handler - see above</typeparam>
	/// <remarks>
	/// Uses weak references on all underlying events
	/// </remarks>
	public abstract class ObservableItemCollectionBase<TItemType, TEventHandler> : IDisposable
		where TItemType : class
	{
		#region Fields

		/// <summary>
		/// Each item is a key, so the same instance is subscribed only once.
		/// </summary>
		private readonly IDictionary<TItemType, TEventHandler> m_EventHandlers =
			new ConcurrentDictionary<TItemType, TEventHandler>();

		#endregion

		#region Constructors

		protected ObservableItemCollectionBase(IEnumerable items,
			INotifyCollectionChanged notifyCollectionChanged)
		{
			Items = items;
			// The items already present are subscribed before collection changes are watched.
			Subscribe(Items);

			if(notifyCollectionChanged != null)
			{
				// The collection holds a weak handler, so this helper does not stay alive just
				// because the collection does; the lambda detaches it after this object has been
				// collected.
				notifyCollectionChanged.CollectionChanged +=
					WeakEventHandler.Wrap<NotifyCollectionChangedEventHandler>(OnCollectionChanged,
						eventHandler => notifyCollectionChanged.CollectionChanged -= eventHandler);
			}
		}

		#endregion

		#region Properties

		public IEnumerable Items { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Subscribe an event on the contained element that will provide an update.
		/// </summary>
		/// <returns>The event handler (for unsubscription)</returns>
		protected abstract TEventHandler Subscribe(TItemType item);

		/// <summary>
		/// Unsubscribe the event.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="eventHandler">The event handler.</param>
		protected abstract void Unsubscribe(TItemType item, TEventHandler eventHandler);

		/// <summary>
		/// Called when the collection is changed.
		/// </summary>
		protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// Reset carries no old items, so every subscription is dropped and the current Items
			// are subscribed again.
			if(args.Action == NotifyCollectionChangedAction.Reset)
			{
				ClearSubscriptions();
				Subscribe(Items);
			}
			else if(args.Action != NotifyCollectionChangedAction.Move)
			{
				Unsubscribe(args.OldItems);
				Subscribe(args.NewItems);
			}
		}

		private void Subscribe(IEnumerable iList)
		{
			if(iList == null) return;

			foreach(var enumerable in iList)
			{
				// Elements that are not of the item type, including nulls, are skipped without
				// being subscribed.
				if(!(enumerable is TItemType typedItem) || m_EventHandlers.ContainsKey(typedItem)) continue;
				var eventReceiver = Subscribe(typedItem);
				m_EventHandlers.Add(typedItem, eventReceiver);
			}
		}

		private void Unsubscribe(IEnumerable iList)
		{
			if(iList == null) return;

			foreach(var obj in iList)
				if(obj is TItemType typedItem && m_EventHandlers.TryGetValue(typedItem, out var eventHandler))
				{
					// Items that were never tracked, or have already been removed, are ignored
					// here.
					m_EventHandlers.Remove(typedItem);
					Unsubscribe(typedItem, eventHandler);
				}
		}

		private void ClearSubscriptions()
		{
			// ConcurrentDictionary lets this loop run while entries are removed, and the Clear
			// that follows removes everything.
			foreach(var eventHandler in m_EventHandlers)
				Unsubscribe(eventHandler.Key, eventHandler.Value);

			m_EventHandlers.Clear();
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			// Only per-item handlers are removed; the weak collection handler detaches itself once
			// this object has been collected.
			ClearSubscriptions();
		}

		#endregion
	}
}
