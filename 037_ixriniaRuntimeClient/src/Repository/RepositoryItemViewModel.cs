/*
 * A concrete repository item view model that adds nothing of its own, handing the model, key
 * callback and change callback straight to its base.
 */
using System;
using System.Windows;
using ixrinia.Configuration;
using ixrinia.Repository;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.Repository
{
    public class RepositoryItemViewModel<TModel> : RepositoryItemViewModelBase<TModel> where TModel : class
    {
        public RepositoryItemViewModel(TModel model, Func<TModel, string> getKeyCallback, ChangedDelegate changedCallback) : base(model, getKeyCallback, changedCallback)
        {
        }
    }
}
