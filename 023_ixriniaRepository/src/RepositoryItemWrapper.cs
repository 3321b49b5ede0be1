namespace ixrinia.Repository
{
    /// <summary>
    /// Keeps one model object loaded from an item view: it reloads on outside changes and ignores
    /// the changes its own Save makes.
    /// </summary>
    public class RepositoryItemWrapper<TModel> where TModel : class
    {
        #region Fields

        private TModel Model { get; }

        private IRepositoryItemView<TModel> RepositoryItemView { get; }

        private bool IgnoreOwnUpdates { get; set; }

        #endregion

        #region Construction

        public RepositoryItemWrapper(TModel model, IRepositoryItemView<TModel> repositoryItemView)
        {
            Model = model;
            RepositoryItemView = repositoryItemView;

            // The model is filled before subscribing, so the first load raises no handler.
            RepositoryItemView.TryLoad(model);

            RepositoryItemView.RepositoryViewUpdated += OnRepositoryItemViewUpdated;
            // Local and remote updates both reload the model, except during this wrapper's own
            // Save.
            RepositoryItemView.RepositoryViewRemotelyUpdated += OnRepositoryItemViewUpdated;
            RepositoryItemView.RepositoryViewReset += OnRepositoryItemViewReset;
        }

        #endregion

        #region Methods

        public void Save()
        {
            try
            {
                IgnoreOwnUpdates = true;
                RepositoryItemView.Save(Model);
            }
            finally
            {
                IgnoreOwnUpdates = false;
            }
        }

        #endregion

        #region Event Handlers

        private void OnRepositoryItemViewUpdated(object sender, RepositoryViewUpdatedArgs e)
        {
            if (IgnoreOwnUpdates)
            {
                return;
            }

            RepositoryItemView.TryLoad(Model);
        }

        private void OnRepositoryItemViewReset(object sender, RepositoryViewResetArgs e)
        {
            RepositoryItemView.TryLoad(Model);
        }

        #endregion
    }
}
