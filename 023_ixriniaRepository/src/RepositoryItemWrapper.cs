/*
 * Binds one model object to an IRepositoryItemView. The constructor loads the model from the view
 * and subscribes, so any later update, remote update or reset loads it again. Save writes the
 * model back with IgnoreOwnUpdates set, so the update event caused by that write does not reload
 * over the model. Unlock gives up a record lock only when LockState says this wrapper holds it and
 * the view supports locks.
 */
namespace ixrinia.Repository
{
    public class RepositoryItemWrapper<TModel> where TModel : class
    {
        #region Fields

        private TModel Model { get; }

        private IRepositoryItemView<TModel> RepositoryItemView { get; }

        /// <summary>
        /// True only during Save; while it is set, update events from the view, local or remote,
        /// are skipped.
        /// </summary>
        private bool IgnoreOwnUpdates { get; set; }

        #endregion

        #region Construction

        public RepositoryItemWrapper(TModel model, IRepositoryItemView<TModel> repositoryItemView)
        {
            Model = model;
            RepositoryItemView = repositoryItemView;

            RepositoryItemView.TryLoad(model);

            RepositoryItemView.RepositoryViewUpdated += OnRepositoryItemViewUpdated;
            // Local and remote updates share one handler, so either one reloads the model.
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
                // Cleared in finally so a failed save does not leave later updates ignored.
                IgnoreOwnUpdates = false;
            }
        }

        /// <summary>
        /// The lock this wrapper holds on the item's record.
        /// </summary>
        private LockStates LockState { get; set; }

        public bool IsLockedByUs => LockState == LockStates.Locked;

        /// <summary>
        /// Reads the model again from the view, dropping edits that were not saved.
        /// </summary>
        public void Load()
        {
            RepositoryItemView.TryLoad(Model);
        }

        /// <summary>
        /// Releases the record lock, only when this wrapper holds it.
        /// </summary>
        public void Unlock()
        {
            // A view that does not implement IRepositoryItemLockState is skipped, and LockState
            // keeps its value.
            if (IsLockedByUs && RepositoryItemView is IRepositoryItemLockState<TModel> locks)
            {
                LockState = locks.Unlock(Model);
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
