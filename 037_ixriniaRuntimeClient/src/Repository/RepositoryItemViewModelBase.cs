/*
 * Wraps a repository model for editing, tracking unsaved changes, deletion and a lock. A key
 * callback derives the item's key, which decides both whether it counts as persistent (non-blank
 * key) and its ordinal sort order. Lock state and validation errors combine into a record state
 * that picks an icon and tooltip; whenever that derived state changes, the owner's change callback
 * hears RecordStateModified. Changes routed through OnChanged, such as setting IsDeleted, ask the
 * same callback whether the modification is accepted before the item is marked changed, then
 * revalidate.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Autofac;
using ixrinia.ApplicationContext;
using ixrinia.Repository;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.Logging;

namespace ixrinia.RuntimeClient.Repository
{
    public abstract class RepositoryItemViewModelBase<TModel> : ViewModelBase<TModel>, IComparable, IComparable<RepositoryItemViewModelBase<TModel>> where TModel : class
    {
        /// <summary>
        /// Backing flag shared by HasChanged and InternalHasChanged.
        /// </summary>
        private bool m_HasChanged;
        private bool m_IsDeleted;
        private LockStates m_LockState;
        private RecordStates m_PreviousRecordState;

        protected RepositoryItemViewModelBase(TModel model, Func<TModel, string> getKeyCallback, ChangedDelegate changedCallback)
            : base(model)
        {
            // Both callbacks are required; a null one throws at construction.
            GetKeyCallback = getKeyCallback ?? throw new ArgumentNullException("getKeyCallback");
            ChangedCallback = changedCallback ?? throw new ArgumentNullException("changedCallback");
        }

        private Func<TModel, string> GetKeyCallback { get; }
        private ChangedDelegate ChangedCallback { get; }

        public delegate bool ChangedDelegate(RepositoryItemViewModelBase<TModel> item, ChangeAction changeAction);

        /// <summary>
        /// Without a model the key is empty, which makes IsPersistent false.
        /// </summary>
        public string Key => Model == null ? string.Empty : GetKeyCallback(Model);

        public virtual bool HasChanged
        {
            get => m_HasChanged;
            set => SetProperty(ref m_HasChanged, value, "HasChanged", "TextFontWeight");
        }

        /// <summary>
        /// Writes the same flag as HasChanged but raises no notifications, so bindings to
        /// HasChanged and TextFontWeight are not refreshed.
        /// </summary>
        public bool InternalHasChanged
        {
            get => m_HasChanged;
            set => m_HasChanged = value;
        }

        /// <summary>
        /// Unsaved items show in bold.
        /// </summary>
        public FontWeight TextFontWeight => HasChanged ? FontWeights.Bold : FontWeights.Normal;

        public virtual bool IsDeleted
        {
            get => m_IsDeleted;
            // OnChanged is handed to SetProperty as its change callback.
            set => SetProperty(ref m_IsDeleted, value, OnChanged, "IsDeleted");
        }

        public bool IsPersistent => !string.IsNullOrWhiteSpace(Key);
        public bool IsLockedByUs => LockState == LockStates.LockedByUs;

        /// <summary>
        /// If the record has been changed to allow for edits, it needs a lock.
        /// This returns the state of that lock
        /// </summary>
        public virtual LockStates LockState
        {
            get => m_LockState;
            set
            {
                if (value != m_LockState)
                {
                    m_LockState = value;
                    OnPropertyChanged("LockState");
                }

                // Runs even when the lock state is unchanged so the record state is re-derived;
                // PreviousRecordState only notifies when the value differs.
                PreviousRecordState = RecordState;
            }
        }

        /// <summary>
        /// Holds the last record state reported, so the owner is called only when the derived state
        /// actually moves, e.g. from Unlocked to Locked once a lock is taken.
        /// </summary>
        protected RecordStates PreviousRecordState
        {
            get => m_PreviousRecordState;
            set
            {
                if (value != m_PreviousRecordState)
                {
                    m_PreviousRecordState = value;
                    OnPropertyChanged("RecordStateImage");
                    ChangedCallback(this, ChangeAction.RecordStateModified);
                }
            }
        }

        public TModel RepositoryItem => Model;

        public RecordStates RecordState
        {
            get
            {
                // LockFailed overrides errors; otherwise errors combine with lock ownership. One
                // error while LockedByUs gives ErrorLocked; no errors and no lock gives Unlocked.
                if (LockState == LockStates.LockFailed)
                {
                    return RecordStates.LockFailed;
                }

                if (Errors.Count > 0)
                {
                    return LockState == LockStates.LockedByUs ? RecordStates.ErrorLocked : RecordStates.Error;
                }

                return LockState == LockStates.LockedByUs ? RecordStates.Locked : RecordStates.Unlocked;
            }
        }

        public virtual ImageSource RecordStateImage
        {
            get
            {
                string imageRescourceName = null;
                // Unlocked shows no icon; any unlisted state leaves the name null and reaches
                // LoadImage with "lookUnknownImage" as its second argument.
                switch (RecordState)
                {
                    case RecordStates.Unlocked:
                        return null;

                    case RecordStates.Locked:
                        imageRescourceName = "lookLockedImage";
                        break;

                    case RecordStates.LockFailed:
                        imageRescourceName = "lookLockFailedImage";
                        break;

                    case RecordStates.Error:
                        imageRescourceName = "lookErrorImage";
                        break;

                    case RecordStates.ErrorLocked:
                        imageRescourceName = "lookErrorLockedImage";
                        break;
                }

                return ResourceHelper.LoadImage(imageRescourceName, "lookUnknownImage");
            }
        }

        public virtual string RecordStateToolTip
        {
            get
            {
                // Joins every error message on its own line, so errors "A" and "B" give "A\nB";
                // with no errors there is no tooltip.
                if (Errors.Count > 0)
                {
                    var strToolTip = new StringBuilder();
                    foreach (var error in Errors.Values)
                    {
                        if (strToolTip.Length > 0)
                        {
                            strToolTip.Append("\n");
                        }

                        strToolTip.Append(error);
                    }

                    return strToolTip.ToString();
                }

                return null;
            }
        }

        public override bool Validate()
        {
            var result = base.Validate();
            // Validation can add or clear errors and so change RecordState, so the stored state is
            // refreshed afterwards and the owner told of any change.
            PreviousRecordState = RecordState;
            return result;
        }

        protected virtual void OnChanged()
        {
            // On the first change the owner's callback decides whether the item becomes changed; a
            // false return keeps HasChanged false and skips OnChangedCompleted. Once changed, the
            // callback is not asked again.
            if (HasChanged == false)
            {
                HasChanged = ChangedCallback(this, ChangeAction.Modified);
                if (HasChanged)
                {
                    OnChangedCompleted();
                }
            }
            else
            {
                OnChangedCompleted();
            }

            // Revalidates on every call, even when the owner rejected the change.
            Validate();
        }

        protected virtual void OnChangedCompleted()
        {
        }

        public virtual void Close()
        {
        }

        public virtual void Saved()
        {
            // Clears the flag with notification, so the text returns to normal weight.
            this.HasChanged = false;
        }

        #region IComparable Members

        public int CompareTo(object other)
        {
            if (other is RepositoryItemViewModelBase<TModel> repositoryItem)
            {
                return this.CompareTo(repositoryItem);
            }

            // Any object that is not an item of the same model type throws.
            throw new InvalidOperationException();
        }

        public virtual int CompareTo(RepositoryItemViewModelBase<TModel> other)
        {
            // Ordinal, so case matters: "B" sorts before "a".
            return string.CompareOrdinal(Key, other.Key);
        }

        #endregion
    }

}
