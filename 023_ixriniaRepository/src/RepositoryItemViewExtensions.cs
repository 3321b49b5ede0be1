/*
 * Saves a sequence in order inside one group, which closes when the using block ends even on an
 * exception; each item is placed after the one before it and the first after null, e.g. X, Y, Z go
 * after null, X and Y.
 */
using System.Collections.Generic;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public static class RepositoryItemViewExtensions
    {
        public static void AddOrUpdate<TItem>(this IRepositoryView<TItem> repositoryView, IEnumerable<TItem> items) where TItem : class
        {
            using (repositoryView.BeginGroup())
            {
                var last = default(TItem);
                foreach (var item in items)
                {
                    repositoryView.AddOrUpdate(item, last);
                    last = item;
                }
            }
        }
    }
}
