/*
 * Linear search helpers over any sequence. FindIndex returns the zero-based position of the first
 * match, or -1, and IndexOf reuses it with the default equality comparer.
 */
using System;
using System.Collections.Generic;

namespace ixrinia.Utilities
{
 public static class EmunerableExtensions
 {
  public static int FindIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
  {
   if (items == null) throw new ArgumentNullException("items");
   if (predicate == null) throw new ArgumentNullException("predicate");

   int retVal = 0;
   foreach (var item in items)
   {
    if (predicate(item)) return retVal;
    retVal++;
   }
   return -1;
  }

  public static int IndexOf<T>(this IEnumerable<T> items, T item)
  {
   return items.FindIndex(i => EqualityComparer<T>.Default.Equals(item, i));
  }
 }
}
