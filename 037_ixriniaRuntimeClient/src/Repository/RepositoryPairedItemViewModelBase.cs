/*
 * View model base for paired repository items, keyed by the pair's own Key and ordered with shared
 * items before local ones, then by key, matching the collection ordering.
 */
using System;
using ixrinia.Utilities;
using ixrinia.Repository;

namespace ixrinia.RuntimeClient.Repository
{
    public abstract class RepositoryPairedItemViewModelBase<TModel> : RepositoryItemViewModelBase<RepositoryPairedItem<TModel>> where TModel : class, ICopyable, IEquatable<TModel>
    {
        protected RepositoryPairedItemViewModelBase(RepositoryPairedItem<TModel> item, ChangedDelegate changedCallback) : base(item, x => x.Key, changedCallback)
        {
        }
        public override int CompareTo(RepositoryItemViewModelBase<RepositoryPairedItem<TModel>> other)
        {
            if (other is RepositoryPairedItemViewModelBase<TModel> item)
            {
                // Shared copies sort before local ones, as in CompareRepositoryItemKey; only
                // same-locality items compare by key.
                if (Model.IsLocal != item.Model.IsLocal)
                {
                    return Model.IsLocal ? 1 : -1;
                }

                return base.CompareTo(other);
            }
            // Against any item that is not a paired item view model, this item sorts first.
            return -1;
        }
    }
}
