/*
 * Collection view model over paired repository items, each wrapping a model that a subclass
 * creates through CreateNewModel. InsertNewItems is set to false. Items are ordered first by
 * locality and then by ordinal key, so shared items come before local ones.
 */
using System;
using ixrinia.Configuration;
using ixrinia.Repository;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.RuntimeClient.Repository
{
    public abstract class
        RepositoryPairedItemCollectionViewModel<TModel, TViewModel> : RepositoryItemCollectionViewModel<
            RepositoryPairedItem<TModel>, TViewModel> where TModel : class, ICopyable, IEquatable<TModel>
        where TViewModel : RepositoryPairedItemViewModelBase<TModel>
    {
        protected RepositoryPairedItemCollectionViewModel(IRepositoryView<RepositoryPairedItem<TModel>> repositoryView,
            RepositoryItemViewModelBase<RepositoryPairedItem<TModel>>.ChangedDelegate onItemChanged,
            IModalDialogService modalDialogService, ISettings settings, bool initialise = true) : base(repositoryView,
            onItemChanged, modalDialogService, settings, initialise)
        {
            // Assigned only after the base constructor has run with the initialise flag.
            InsertNewItems = false;
        }

        #region Class Members

        protected abstract TModel CreateNewModel();

        protected override RepositoryPairedItem<TModel> CreateNew()
        {
            return new RepositoryPairedItem<TModel>(CreateNewModel());
        }

        #endregion

        #region Repositoryviewmodelbase overrides

        protected override int CompareRepositoryItem(RepositoryPairedItem<TModel> previousItem,
            RepositoryPairedItem<TModel> currentItem)
        {
            // The previous item's own key serves as the updated key.
            return this.CompareRepositoryItemKey(previousItem.Key, previousItem, currentItem);
        }

        protected override int CompareRepositoryItemKey(string updatedKey, RepositoryPairedItem<TModel> updatedModel, RepositoryPairedItem<TModel> existingModel)
        {
            // Booleans order false before true, so a shared item against a local one gives -1
            // whatever the keys; with equal locality, keys compare ordinally, e.g. "A" before "B".
            var order = updatedModel.IsLocal.CompareTo(existingModel.IsLocal);
            if (order == 0)
            {
                return string.CompareOrdinal(updatedKey, existingModel.Key);
            }

            return order;
        }
        #endregion
    }
}
