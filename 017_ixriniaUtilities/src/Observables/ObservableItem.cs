/*
 * Holds one value and pushes each change to its observers. A new subscriber first gets the current
 * value if it isn't null, then later changes. Completion can come from Completed, from Dispose, or
 * from any update while CompletedOnUpdate is true. It notifies observers, clears them and stops
 * new subscriptions, after which Subscribe returns a no-op handle. Notification loops run over a
 * copy of the list, so an observer may unsubscribe inside its callback.
 */
using System;
using System.Collections.Generic;

namespace ixrinia.Utilities.Observables
{
	using JetBrains.Annotations;

	[PublicAPI]
	public class ObservableItem<TObservableType> : IObservable<TObservableType>, IDisposable where TObservableType : class
	{
		private static readonly NullSubscriber s_NullSubscriber = new NullSubscriber();

		#region Fields

		private readonly List<IObserver<TObservableType>> m_Observers = new List<IObserver<TObservableType>>();
		private TObservableType m_ObservableValue;

		#endregion

		#region Constructors

		public ObservableItem(TObservableType observableValue = null)
		{
			CompletedOnUpdate = false;
			AllowNewSubcribers = true;
			m_ObservableValue = observableValue;
		}

		~ObservableItem()
		{
			Dispose(false);
		}

		#endregion

		#region Properties

		public bool CompletedOnUpdate { get; set; }

		public TObservableType ObservableValue
		{
			get => m_ObservableValue;
			set
			{
				// With the class constraint, == compares references. Assigning the same instance
				// again sends nothing, while an equal but distinct object notifies.
				if(m_ObservableValue == value)
				{
					return;
				}

				m_ObservableValue = value;
				OnNext(value);
			}
		}

		protected bool AllowNewSubcribers { get; set; }

		#endregion

		#region Methods

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Completed()
		{
			OnCompleted();
		}

		public IDisposable Subscribe(IObserver<TObservableType> observer)
		{
			if(!AllowNewSubcribers)
			{
				return s_NullSubscriber;
			}

			// Subscribing an observer that is already listed sends it the current value again, but
			// it stays in the list only once.
			if(ObservableValue != null)
			{
				observer.OnNext(ObservableValue);
			}

			if(!m_Observers.Contains(observer)) m_Observers.Add(observer);
			// The returned handle removes the observer from this shared list when disposed.
			return new ObservableItemSubscriber(m_Observers, observer);
		}

		/// <summary>
		/// The finalizer passes false and so does nothing; only an explicit Dispose completes the
		/// observers.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				OnCompleted();
				m_Observers.Clear();
			}
		}

		protected virtual void OnNext(TObservableType value)
		{
			new List<IObserver<TObservableType>>(m_Observers).ForEach(observer => { observer.OnNext(value); });

			// With CompletedOnUpdate set, the first value or error is also the last notification
			// observers receive.
			if(CompletedOnUpdate)
			{
				OnCompleted();
			}
		}

		protected virtual void OnError(Exception exception)
		{
			new List<IObserver<TObservableType>>(m_Observers).ForEach(observer => { observer.OnError(exception); });

			if(CompletedOnUpdate)
			{
				OnCompleted();
			}
		}

		protected virtual void OnCompleted()
		{
			new List<IObserver<TObservableType>>(m_Observers).ForEach(observer => { observer.OnCompleted(); });
			m_Observers.Clear();
			AllowNewSubcribers = false;
		}

		#endregion

		private class ObservableItemSubscriber : IDisposable
		{
			#region Fields

			private readonly IObserver<TObservableType> m_Observer;
			private readonly IList<IObserver<TObservableType>> m_Observers = new List<IObserver<TObservableType>>();

			#endregion

			#region Constructors

			public ObservableItemSubscriber(IList<IObserver<TObservableType>> observers,
				IObserver<TObservableType> observer)
			{
				m_Observers = observers;
				m_Observer = observer;
			}

			#endregion

			#region Methods

			public void Dispose()
			{
				if(m_Observer != null) m_Observers.Remove(m_Observer);
				GC.SuppressFinalize(this);
			}

			#endregion
		}

		private class NullSubscriber : IDisposable
		{
			#region Methods

			public void Dispose()
			{
			}

			#endregion
		}
	}
}
