using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// Represents a dynamic collection object that maintains in sorted order. [sorted on INSERT]
	/// </summary>
	public class SortedObservableCollection<T> : ObservableCollection<T>
	{
		#region Private/Protected Properties

		private IComparer<T> Comparer { get; }

		#endregion Private/Protected Properties

		#region Public constructor

		/// <summary>
		/// Ignores the index it is given and inserts the item in sorted order.
		/// </summary>
		public SortedObservableCollection(IComparer<T> comparer = null)
		{
			Comparer = comparer ?? System.Collections.Generic.Comparer<T>.Default;
		}

		#endregion Public constructor

		#region Public methods

		protected override void InsertItem(int index, T item)
		{
			for (int i = 0; i < Count; i++)
			{
				switch (Math.Sign(Comparer.Compare(this[i], item)))
				{
					case -1:
						break;
					// Equal items go before the existing ones, so the newest of a run of equals
					// comes first.
					case 0:
						base.InsertItem(i, item);
						return;
					case 1:
						base.InsertItem(i, item);
						return;
				}
			}
			// No larger item found: append at the end.
			base.InsertItem(Count, item);
		}

		#endregion Public methods
	}
}
