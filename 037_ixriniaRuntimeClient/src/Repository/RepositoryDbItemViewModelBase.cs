namespace ixrinia.RuntimeClient.Repository
{
    using ixrinia.Repository;
    using ixrinia.Fields.Interfaces;
    using ixrinia.WpfControls;

    /// <summary>
    /// The base class for an item view model that contains a DbItem
    /// </summary>
    public class RepositoryDbItemViewModelBase<TModel> : RepositoryItemViewModelBase<TModel> where TModel : DbItem
    {
        /// <summary>
        /// Setting this also raises TextFontWeight, because the display weight depends on the
        /// changed flag; dropping that name would leave the font stale.
        /// </summary>
        public override bool HasChanged { get => this.Model.InternalIschanged; set => this.SetProperty(x => x.InternalIschanged, value, this.OnChanged, "HasChanged", "TextFontWeight"); }
        public override bool IsDeleted { get => this.Model.IsDeleted; set => this.SetProperty(x => x.IsDeleted, value, this.OnChanged, "IsDeleted"); }
        /// <summary>
        /// Read only, since the lock state comes from the model and has no setter here.
        /// </summary>
        public override LockStates LockState { get => this.Model.LockState; }

        /// <summary>
        /// Initializes a new RepositoryDbItemViewModelBase class.
        /// </summary>
        /// <param name="model">The model entity instance that this view model instance will wrap</param>
        /// <param name="getKeyCallback">A delegate instance that returns a unique string key for this item</param>
        /// <param name="changedCallback">The changed delegate that notifies of changes</param>
        public RepositoryDbItemViewModelBase(TModel model, System.Func<TModel, string> getKeyCallback,
            ChangedDelegate changedCallback) : base(model, getKeyCallback, changedCallback)
        {
        }

        /// <summary>
        /// SetProperty reports the model member name InternalIschanged; that name is filtered here
        /// so only the view model names passed explicitly, such as HasChanged, reach bindings.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName != "InternalIschanged") base.OnPropertyChanged(propertyName);
        }
    }
}
