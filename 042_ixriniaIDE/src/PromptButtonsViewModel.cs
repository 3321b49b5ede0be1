/*
 * Edits the prompt button rules in the details pane, exposing each rule field as a property that
 * reads and writes the PromptButtonRules model directly. Change events from the model are raised
 * again under the same property names, and the model's IsChanged flag drives ChangeState. Saving
 * writes the rules, runs the base save and then releases the lock. Closing releases a lock held by
 * this editor and reloads the rules, so unsaved edits are dropped.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ixrinia.Repository;
using ixrinia.Resources;

namespace ixrinia.IDE
{
    public class PromptButtonsViewModel : DetailsViewModel
    {
        #region Data Members

        private readonly PromptButtonRules m_PromptButtonRules;
        /// <summary>
        /// Starts true; the setter raises IsFocused only when the value actually changes.
        /// </summary>
        private bool m_IsFocused = true;

        #endregion

        public PromptButtonsViewModel(IDetailsPaneViewModel detailsPane, PromptButtonRules promptButtonRules) : base(detailsPane, promptButtonRules)
        {
            m_PromptButtonRules = promptButtonRules;
        }

        #region DocumentEditorBaseViewModel Overrides

        public bool IsFocused
        {
            get { return m_IsFocused; }
            set
            {
                if (value == m_IsFocused)
                    return;

                m_IsFocused = value;
                OnPropertyChanged(@"IsFocused");
            }
        }

        public override string Title
        {
            get { return UIStrings.PromptButtons; }
        }

        /// <summary>
        /// This editor always reports itself as a view of repository data.
        /// </summary>
        public override bool IsViewOfRepository
        {
            get { return true; }
        }
        #endregion

        #region Model Properties

        // Property mappings to the rules model
        //
        public virtual string BuddyProperty
        {
            get { return m_PromptButtonRules.BuddyProperty; }

            set
            {
                // An equal value is not written back, so the model is assigned only when the value
                // differs; the setters below use the same check.
                if (BuddyProperty != value)
                    m_PromptButtonRules.BuddyProperty = value;
            }
        }

        public virtual int BuddyKey
        {
            get { return m_PromptButtonRules.BuddyKey; }

            set
            {
                if (BuddyKey != value)
                    m_PromptButtonRules.BuddyKey = value;
            }
        }

        /// <summary>
        /// Read-only key map taken directly from the rules model; it has no setter here.
        /// </summary>
        public virtual ReadOnlyDictionary<int, string> KeyConstants
        {
            get { return m_PromptButtonRules.KeyConstants; }
        }

        public virtual string BuddyValue
        {
            get { return m_PromptButtonRules.BuddyValue; }

            set
            {
                if (BuddyValue != value)
                    m_PromptButtonRules.BuddyValue = value;
            }
        }

        public virtual string ButtonImage
        {
            get { return m_PromptButtonRules.ButtonImage; }

            set
            {
                if (ButtonImage != value)
                    m_PromptButtonRules.ButtonImage = value;
            }
        }

        public virtual string ButtonCaption
        {
            get { return m_PromptButtonRules.ButtonCaption; }

            set
            {
                if (ButtonCaption != value)
                    m_PromptButtonRules.ButtonCaption = value;
            }
        }

        public override void Close()
        {
            // The lock is released only if this editor holds it. Load then rereads the rules,
            // discarding unsaved edits, before the base close runs.
            if (m_PromptButtonRules.IsLockedByUs)
                m_PromptButtonRules.Unlock();

            m_PromptButtonRules.Load();

            base.Close();
        }

        #endregion

        #region DbItemViewModel<TDbItemType>

        // Save Repository and Unlock
        //
        protected override void InternalSave()
        {
            // The rules are written first, then the base save runs, and the lock is released last.
            m_PromptButtonRules.Save();

            base.InternalSave();

            m_PromptButtonRules.Unlock();
        }

        #endregion

        #region DbItemViewModel<TDbItemType> Overrides

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The base handler runs first. Matching names are then raised on this view model so
            // that bindings to its wrapper properties update.
            base.OnModelPropertyChanged(sender,args);

            switch (args.PropertyName)
            {
                case "BuddyProperty":
                    OnPropertyChanged(args.PropertyName);
                    break;

                case "BuddyKey":
                    OnPropertyChanged(args.PropertyName);
                    break;

                case "BuddyValue":
                    OnPropertyChanged(args.PropertyName);
                    break;

                case "ButtonImage":
                    OnPropertyChanged(args.PropertyName);
                    break;

                case "ButtonCaption":
                    OnPropertyChanged(args.PropertyName);
                    break;

                // IsChanged is turned into ChangeState instead of being raised again: a model with
                // unsaved edits gives EnumChanged.HasChanged.
                case "IsChanged":
                    ChangeState = m_PromptButtonRules.IsChanged ? EnumChanged.HasChanged : EnumChanged.HasNotChanged;
                    break;
            }
        }
        #endregion
    }
}
