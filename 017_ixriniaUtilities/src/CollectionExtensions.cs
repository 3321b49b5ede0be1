using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Utilities
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Add range to any collection
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="collection">Collection</param>
        /// <param name="items">Items to add</param>
        public static void AddRange<TItem>(this ICollection<TItem> collection, IEnumerable<TItem> items)
        {
            // Items are added one at a time. If Add throws partway, the items before it stay
            // added.
            foreach (TItem item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Add a range of collection to a dictionary.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="dictionary">Dictionary.</param>
        /// <param name="items">Items to add.</param>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            foreach (var item in items)
            {
                // The indexer overwrites an existing key where Add would throw, so for duplicate
                // keys the last item wins.
                dictionary[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Iterate over a list allowing the removal of items from the list
        /// Use when the body of a ForEach loop is going to remove items from the list
        /// Example: collection.GetRemoveSafeEnumerator().ForEach(item=>{...});
        /// </summary>
        public static IEnumerable GetRemoveSafeEnumerator(this IList list)
        {
            // Walking backwards lets the caller remove the item just yielded without shifting
            // items not yet visited.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                // If the caller removed more than one item, the index may now be past the end. It
                // is clamped to the last item, and iteration stops once the list is empty.
                if (i >= list.Count)
                {
                    if (list.Count == 0)
                        yield break;
                    i = list.Count - 1;
                }
                yield return list[i];
            }
        }

        /// <summary>
        /// Adds a method to all IEnumerables to iterate over
        /// the enumerable instance.
        /// </summary>
        /// <typeparam name="TItem">The type of the items.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="action">An action delegate.</param>
        public static void ForEach<TItem>(this IEnumerable<TItem> source, Action<TItem> action)
        {
            // Unlike GetRemoveSafeEnumerator, this enumerates source directly, so the action must
            // not modify it.
            foreach (TItem item in source)
            {
                action(item);
            }
        }

        public static void RemoveWhere<TItem>(this ICollection<TItem> collection, Func<TItem, bool> predicate)
        {
            // Counting down keeps the indexes of unvisited items stable after a removal.
            for (int i = collection.Count() - 1; i >= 0; i--)
            {
                var item = collection.ElementAt(i);
                if (predicate(item))
                    collection.Remove(item);
            }
        }
    }
}
