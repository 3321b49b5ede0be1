/*
 * Edits the repository's general rules through properties that write straight into the
 * GeneralRules and ChangeManagementRules objects. Every setter goes through Change, which applies
 * only a differing value, marks the view HasChanged and raises PropertyChanged. The category and
 * policy rules have no property here and are held only to be saved with the rest.
 */
using ixrinia.Repository;
using ixrinia.Resources;

namespace ixrinia.IDE
{
    /// <summary>
    /// The general rules of the repository: description, captions and help of the application,
    /// and whether change history is kept. An edit marks the view changed; saving writes the
    /// general, category, policy and change management rules.
    /// </summary>
    public class GeneralRulesViewModel : DetailsViewModel
    {
        private readonly GeneralRules m_General;
        private readonly CategoryRules m_Categories;
        private readonly PolicyRules m_Policies;
        private readonly ChangeManagementRules m_ChangeManagementRules;

        public GeneralRulesViewModel(IDetailsPaneViewModel detailsPane, GeneralRules general, CategoryRules categories, PolicyRules policies, ChangeManagementRules changeManagementRules)
            : base(detailsPane, general)
        {
            m_General = general;
            m_Categories = categories;
            m_Policies = policies;
            m_ChangeManagementRules = changeManagementRules;
        }

        public override string Title => UIStrings.GeneralRules;

        public override bool IsViewOfRepository => true;

        public string Description
        {
            get => m_General.Description;
            // The differs argument is evaluated before the assignment runs, so it compares the
            // stored value with the new one; setting the same text again leaves ChangeState alone
            // and raises no event.
            set => Change(() => m_General.Description = value, m_General.Description != value, nameof(Description));
        }

        public string GraphicalCaption
        {
            get => m_General.GraphicalCaption;
            set => Change(() => m_General.GraphicalCaption = value, m_General.GraphicalCaption != value, nameof(GraphicalCaption));
        }

        public string EmulatorCaption
        {
            get => m_General.EmulatorCaption;
            set => Change(() => m_General.EmulatorCaption = value, m_General.EmulatorCaption != value, nameof(EmulatorCaption));
        }

        public string LocalHelp
        {
            get => m_General.LocalHelp;
            set => Change(() => m_General.LocalHelp = value, m_General.LocalHelp != value, nameof(LocalHelp));
        }

        public bool IsChangeHistoryEnabled
        {
            get => m_ChangeManagementRules.IsChangeHistoryEnabled;
            set => Change(() => m_ChangeManagementRules.IsChangeHistoryEnabled = value, m_ChangeManagementRules.IsChangeHistoryEnabled != value, nameof(IsChangeHistoryEnabled));
        }

        private void Change(System.Action apply, bool differs, string propertyName)
        {
            if (!differs)
            {
                return;
            }
            apply();
            // The state is marked changed before PropertyChanged is raised, so handlers already
            // see HasChanged.
            ChangeState = EnumChanged.HasChanged;
            OnPropertyChanged(propertyName);
        }

        protected override void InternalSave()
        {
            m_General.Save();
            m_Categories.Save();
            m_Policies.Save();
            m_ChangeManagementRules.Save();
            // The base save runs only after all four rule objects have been written.
            base.InternalSave();
        }
    }
}
