using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ixrinia.Utilities
{
	/// <summary>
	/// Useful extensions for Observable Collections
	/// </summary>
	public static class ObservableCollectionExtensions
	{
		/// <summary>
		/// Sorts in place using Move, so each step raises CollectionChanged. An empty collection
		/// gives right = -1 and nothing happens.
		/// </summary>
		public static void QuickSort<TDataType>(this ObservableCollection<TDataType> arr, IComparer<TDataType> comparer) where TDataType : class
		{
			arr.QuickSort(0, arr.Count - 1, comparer);
		}

		private static void QuickSort<TDataType>(this ObservableCollection<TDataType> collection, int left, int right, IComparer<TDataType> comparer) where TDataType : class
		{
			if (left < right)
			{
				int index = Partition(collection, left, right, comparer);

				if (index > 1)
				{
					QuickSort(collection, left, index - 1, comparer);
				}
				if (index + 1 < right)
				{
					QuickSort(collection, index + 1, right, comparer);
				}
			}
		}

		static int Partition<TDataType>(this ObservableCollection<TDataType> arr, int left, int right, IComparer<TDataType> comparer) where TDataType : class
		{
			// The first element of the range is the pivot.
			TDataType pivot = arr[left];

			while (true)
			{
				while (comparer.Compare(arr[left], pivot) < 0)
				{
					left++;
				}

				while (comparer.Compare(pivot, arr[right]) < 0)
				{
					right--;
				}

				if (left < right)
				{
					// When both scans land on items the comparer rates equal to the pivot, the item
					// at right already belongs in the upper part, so the right scan steps past it.
					if (comparer.Compare(arr[left], arr[right]) == 0)
					{
						right--;
						continue;
					}

					// Move takes the item at left out and inserts it at right, shifting the items
					// in between one place toward left.
					arr.Move(left, right);
				}
				else
				{
					return right;
				}
			}
		}

		/// <summary>
		/// Given a sorted IList, returns the index of the item equal or less than the one given.
		/// If found, the value returned is the index of the last sorted item with a value equal to the value passed in.
		/// In case the search value is not found, the return value is the complement (use the ~ operator) of the value whose sort value matches
		/// what the binary search value given would have if it was added into the list.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list"></param>
		/// <param name="value">value to search for</param>
		/// <param name="comparer">comparer to use (uses default comparer if not given)</param>
		public static int BinarySearch<T>(this IList<T> list, T value, IComparer<T> comparer = null)
		{
			// A null comparer falls back to Comparer<T>.Default.
			comparer = comparer ?? Comparer<T>.Default;
			return list.BinarySearch(value, (arg1, arg2) => comparer.Compare(arg1, arg2));
		}

		/// <summary>
		/// Given a sorted IList, returns the index of the item with the same sort value as the given one,
		/// or if not found, returns the complement of the element that matches what the value would be if it was embedded into the list
		/// respectful of the current sorting order.
		/// 
		/// If found, the value returned is the index of the last sorted item with a value greater than the value passed in.
		/// 
		/// In case the search value is NOT found, the return value is the two complement (~value) of the smallest item index given a sort order.
		/// It's the same as indexOf(biggestElementLessThanGivenElementWithSameSortIndex) + 1 or if on second thought, its ~(value that would be there if entered)
		/// </summary>
		/// <param name="compareCallback">Use this method to make the comparisons between non-identical items, according to your needs. And pass this into the CompareCallback</param>
		/// <returns></returns>
		public static int BinarySearch<T, V>(this IList<T> list, V value, Func<V, T, int> compareCallback)
		{
			if (list == null)
				throw new ArgumentNullException("list");

			// An empty list gives right = -1, so the loop is skipped and the result is ~0 = -1.
			int left = 0, right = list.Count - 1;
			while (left <= right)
			{
				// Adding half the span to left keeps the midpoint from overflowing, as left +
				// right could for large lists.
				int index = left + ((right - left) / 2);
				// The value goes first. A negative result means the value sorts before this item.
				int res = compareCallback(value, list[index]);
				if (res == 0)
					return index;
				if (res < 0)
					right = index - 1;
				else
					left = index + 1;
			}

			//learned from: https://referencesource.microsoft.com/#mscorlib/system/array.cs,1271
			return ~left;
		}
	}
}
