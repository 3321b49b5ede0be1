using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// An event (OnChange, OnGotFocus, ...) triggered by one item of an
	/// <see cref="ObservableEventTriggeredCollection{T}"/>.
	/// </summary>
	public class CollectionItemEventTriggeredEventArgs<T> : EventArgs
	{
		public CollectionItemEventTriggeredEventArgs(T item, EventTriggeredEventArgs args)
		{
			Item = item;
			EventName = args.EventName;
			RunnableName = args.RunnableName;
			State = args.State;
		}

		public T Item { get; }

		public string EventName { get; }

		public string RunnableName { get; }

		public object State { get; }
	}

	/// <summary>
	/// Listens to the events triggered by the items of a collection (e.g. the fields of a
	/// screen) and reports each with its item. Items added to or removed from an observable
	/// source are followed. Dispose stops listening.
	/// </summary>
	public class ObservableEventTriggeredCollection<T> : IEnumerable<T>, IDisposable where T : class, INotifyEventTriggered
	{
		private readonly List<T> m_Items = new List<T>();
		private readonly INotifyCollectionChanged m_Source;

		public ObservableEventTriggeredCollection(IEnumerable items)
		{
			foreach (var item in items.OfType<T>())
			{
				Attach(item);
			}

			m_Source = items as INotifyCollectionChanged;
			if (m_Source != null)
			{
				m_Source.CollectionChanged += OnSourceCollectionChanged;
			}
		}

		public event EventHandler<CollectionItemEventTriggeredEventArgs<T>> CollectionItemChanged;

		public IEnumerator<T> GetEnumerator() => m_Items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public void Dispose()
		{
			if (m_Source != null)
			{
				m_Source.CollectionChanged -= OnSourceCollectionChanged;
			}

			foreach (var item in m_Items.ToList())
			{
				Detach(item);
			}
		}

		private void Attach(T item)
		{
			if (!m_Items.Contains(item))
			{
				m_Items.Add(item);
				item.EventTriggered += OnItemEventTriggered;
			}
		}

		private void Detach(T item)
		{
			if (m_Items.Remove(item))
			{
				item.EventTriggered -= OnItemEventTriggered;
			}
		}

		private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			if (args.Action == NotifyCollectionChangedAction.Reset)
			{
				m_Items.ToList().ForEach(Detach);
				((IEnumerable)sender).OfType<T>().ToList().ForEach(Attach);
				return;
			}

			args.OldItems?.OfType<T>().ToList().ForEach(Detach);
			args.NewItems?.OfType<T>().ToList().ForEach(Attach);
		}

		private void OnItemEventTriggered(object sender, EventTriggeredEventArgs args)
		{
			CollectionItemChanged?.Invoke(this, new CollectionItemEventTriggeredEventArgs<T>((T)sender, args));
		}
	}
}
