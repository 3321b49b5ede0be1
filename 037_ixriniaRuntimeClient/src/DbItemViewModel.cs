using System;
using System.ComponentModel;
using System.Windows;
using ixrinia.Repository;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient {
    /// <summary>
    /// A view-model that encapsulates an IDbItem
    /// </summary>
    /// <typeparam name="TModel">The type of item that we encapsulate</typeparam>
    public class DbItemViewModel<TModel> : PersistentViewBase<TModel>, ICopyable where TModel : class, IDbItem, ILockState {
        /// <summary>
        /// Accessor otherwise identical as 'Model'
        /// </summary>
        public TModel RepositoryItem => Model;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DbItemViewModel{TModel}" /> class.
        /// </summary>
        /// <param name="item">The item that we encapsulate</param>
        public DbItemViewModel(TModel item) : base(item) {
            // The base constructor has already received the item by this point, so a null item
            // fails here rather than on first property access.
            if (item == null) {
                throw new ArgumentNullException(nameof(item));
            }
        }
        #endregion


        #region State properties

        /// <summary>
        /// Gets or Sets whether the item is deleted
        /// </summary>
        public bool IsDeleted {
            // This is a straight pass-through to the repository item, with no change notification
            // raised from this view-model.
            get => RepositoryItem.IsDeleted;
            set => RepositoryItem.IsDeleted = value;
        }

        /// <summary>
        /// Gets whether the item has unsaved changes
        /// </summary>
        public bool HasChanged => RepositoryItem.IsChanged;

        /// <summary>
        /// Gets the font weight for the display text to indicate whether there are unsaved changes. If there is changed
        /// data then the font is made heavier.
        /// </summary>
        public FontWeight TextFontWeight {
            // Bold marks unsaved changes. It is re-raised together with HasChanged so the two
            // always agree.
            get {
                if (RepositoryItem.IsChanged) {
                    return FontWeights.Bold;
                }
                return FontWeights.Normal;
            }
        }

        /// <summary>
        /// Only a Locked item is unlocked. In any other state the call does nothing and raises no
        /// notifications.
        /// </summary>
        public void Unlock() {
            if (LockState == LockStates.Locked) {
                Model.Unlock();
                if (!Model.GetType().IsInstanceOfType(typeof(INotifyPropertyChanged))) {
                    OnPropertyChanged(nameof(LockState));
                    OnPropertyChanged(nameof(RecordState));
                    OnPropertyChanged(nameof(RecordStateImage));
                }
            }
        }

        /// <summary>
        /// Only a view-model of the same TModel is copied from, and only its model reference is
        /// taken. Any other ICopyable is ignored.
        /// </summary>
        void ICopyable.CopyFrom(ICopyable copyable) {
            if (copyable is DbItemViewModel<TModel> copy) {
                Model = copy.Model;
            }
        }

        /// <summary>
        /// Base handling runs first. An IsChanged change on the model then refreshes the two
        /// change-dependent view properties.
        /// </summary>
        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
            base.OnModelPropertyChanged(sender, args);
            if (args.PropertyName == nameof(IChangeState.IsChanged)) {
                OnPropertyChanged(nameof(HasChanged));
                OnPropertyChanged(nameof(TextFontWeight));
            }
        }

        /// <summary>
        /// Only the first edit of a clean model flags it, raises the change notifications and
        /// records the lock state. Validation runs on every change.
        /// </summary>
        protected override void OnChanged() {
            if (!Model.IsChanged) {
                Model.IsChanged = true;
                OnChangedCompleted();
                // This is recorded after notifications so it holds the lock state at the moment
                // the item first became dirty.
                PreviousLockState = LockState;
            }
            Validate();
        }

        /// <summary>
        /// The base behaviour runs before the change-dependent properties are re-raised.
        /// </summary>
        protected override void OnChangedCompleted() {
            base.OnChangedCompleted();
            OnPropertyChanged(nameof(HasChanged));
            OnPropertyChanged(nameof(TextFontWeight));
        }

        /// <summary>
        /// When the model has been saved, then this is called to update the state for the view. Sub-classes override this method to perform
        /// specific update logic.
        /// </summary>
        public virtual void Saved() {
            // The lock state is re-captured so the saved state becomes the new baseline.
            OnPropertyChanged(nameof(HasChanged));
            OnPropertyChanged(nameof(TextFontWeight));
            PreviousLockState = LockState;
        }
        #endregion
    }
}
