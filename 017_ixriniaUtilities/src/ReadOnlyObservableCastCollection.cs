using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ixrinia.Utilities
{
	/// <summary>
	/// A class that allows one to convert a collection from an arbitrary type to another arbitrary type
	/// (typically used when converting an Observable Collection of C++ classes to one containing Managed counterparts)
	/// </summary>
	/// <remarks>
	/// This collection supports property change notifications and updates subscribers accordingly whenever elements are
	/// inserted or removed into/from the passed in fromCollection.  All lazily evaluated on-the-fly, no temporary
	/// lists are created for faster performance.
	/// 
	/// WARNING: Note that this read-only collection is unlike a read-only collection in .Net as the wrapped collection can
	/// change as long as it supports IList (so just do not modify the collection from this class)
	/// </remarks>
	/// <typeparam name="FromType">generic parameter for the type from which to convert every element in the passedin collection</typeparam>
	/// <typeparam name="ToType">The resulting type to which every element in the inputed collection will be converted</typeparam>
	public class ReadOnlyObservableCastCollection<FromType, ToType> : IReadOnlyList<ToType>,
																	  INotifyCollectionChanged,
																	  INotifyPropertyChanged
	{
		/// <summary>
		/// The source list is wrapped, not copied. Each read converts elements afresh through
		/// ConvertTo.
		/// </summary>
		protected IList<FromType> FromCollection { get; private set; }

		private void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
		{
			// Items are converted for the event only when someone is subscribed. They match
			// indexer results only as far as ConvertTo returns equal values for the same input.
			if (CollectionChanged != null)
			{
				switch (args.Action)
				{
					case NotifyCollectionChangedAction.Add:
						{
							List<ToType> list = args.NewItems.Cast<FromType>().Select(item => ConvertTo(item)).ToList();
							CollectionChanged(this,
											  new NotifyCollectionChangedEventArgs(args.Action, list, args.NewStartingIndex));
							break;
						}

					case NotifyCollectionChangedAction.Remove:
						{
							List<ToType> list = args.OldItems.Cast<FromType>().Select(item => ConvertTo(item)).ToList();
							CollectionChanged(this,
											  new NotifyCollectionChangedEventArgs(args.Action, list, args.OldStartingIndex));
							break;
						}

					case NotifyCollectionChangedAction.Move:
						{
							// The item list comes first, then the new index, then the old index,
							// matching the Move constructor of NotifyCollectionChangedEventArgs.
							List<ToType> list = args.NewItems.Cast<FromType>().Select(item => ConvertTo(item)).ToList();
							CollectionChanged(this, new NotifyCollectionChangedEventArgs(args.Action, list, args.NewStartingIndex,
																						 args.OldStartingIndex));
							break;
						}

					case NotifyCollectionChangedAction.Replace:
						{
							List<ToType> oldList = args.OldItems.Cast<FromType>().Select(item => ConvertTo(item)).ToList();
							List<ToType> newList = args.NewItems.Cast<FromType>().Select(item => ConvertTo(item)).ToList();
							// Replace takes new items before old items. One index serves both.
							CollectionChanged(this, new NotifyCollectionChangedEventArgs
							(args.Action, newList, oldList, args.OldStartingIndex));
							break;
						}

					// Reset carries no items, so the source arguments are passed on unchanged.
					default:
						CollectionChanged(this, args);
						break;
				}
			}
		}

		private void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			PropertyChanged?.Invoke(this, args);
		}

		/// <summary>
		/// Callback for converting items to another type in this read only collection
		/// </summary>
		public ConvertToDelegate ConvertTo
		{
			// Swapping the converter changes later reads but raises no event.
			get;
			set;
		}

		public delegate ToType ConvertToDelegate(FromType type);

		public ReadOnlyObservableCastCollection(IList<FromType> fromCollection, ConvertToDelegate convertTo)
		{
			ConvertTo = convertTo;
			FromCollection = fromCollection;

			// If the source implements neither interface, this collection never raises events.
			// Each handler is wrapped with WeakEventHandler.Wrap, and the second argument is the
			// way to unsubscribe it.
			if (FromCollection is INotifyPropertyChanged)
			{
				var notifyPropertyChanged = FromCollection as INotifyPropertyChanged;
				notifyPropertyChanged.PropertyChanged += WeakEventHandler.Wrap<PropertyChangedEventHandler>((sender, args) =>
				   OnPropertyChangedWeakHandler(sender, args), eventHandler => notifyPropertyChanged.PropertyChanged -= eventHandler);
			}
			if (FromCollection is INotifyCollectionChanged)
			{
				var notifyCollectionChanged = FromCollection as INotifyCollectionChanged;
				notifyCollectionChanged.CollectionChanged += WeakEventHandler.Wrap<NotifyCollectionChangedEventHandler>((sender, args) =>
				   OnCollectionChangedWeakHandler(sender, args), eventHandler => notifyCollectionChanged.CollectionChanged -= eventHandler);
			}
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public IEnumerator<ToType> GetEnumerator()
		{
			// Lazy, so changing the source while enumerating follows the source enumerator's
			// rules.
			return FromCollection.Select(item => ConvertTo(item)).GetEnumerator();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		void OnPropertyChangedWeakHandler(object sender, PropertyChangedEventArgs args)
		{
			OnPropertyChanged(args);
		}

		void OnCollectionChangedWeakHandler(object sender, NotifyCollectionChangedEventArgs args)
		{
			OnCollectionChanged(args);
		}

		public virtual ToType this[int index]
		{
			get { return ConvertTo(FromCollection[index]); }
			// Writes are always refused. Change the source list instead.
			set { throw new NotSupportedException(); }
		}

		public int Count
		{
			// The count comes straight from the source, with no conversion.
			get { return FromCollection.Count; }
		}
	}
}
