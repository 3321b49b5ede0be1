/*
 * Edits the user preferences held in an IIniPreferenceSettings object for a settings view. The
 * constructor subscribes to the settings' PropertyChanged event and builds the list of close-popup
 * choices. From then on, a change to any of the listed preference properties marks the view as
 * changed. Picking a close-popup item writes its key code straight into the settings. InternalSave
 * persists the settings with Save, while Close calls Load when changes are pending and then drops
 * the event subscription.
 */
using ixrinia.Configuration;
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace ixrinia.IDE
{
    public class PreferencesViewModel : DetailsViewModel
    {
        public PreferencesViewModel(IDetailsPaneViewModel detailsPane, IIniPreferenceSettings preferencesSettings) : base(detailsPane)
        {
            m_PreferencesSettings = preferencesSettings;
            m_PreferencesSettings.PropertyChanged += OnPreferencesSettingsPropertyChanged;

            // Each option becomes one item. VirtualKey.Close is inserted at index 0, so it heads
            // the list wherever it sits in m_ClosePopupOptions, and the other options keep their
            // order. If no option equals the current ClosePopup value, the selection stays null.
            foreach (var value in ixrinia.Configuration.PreferenceSettings.m_ClosePopupOptions)
            {
                ClosePopupViewModel model = new ClosePopupViewModel(value);

                if (value == Utilities.VirtualKey.Close)
                {
                    m_ClosePopopItems.Insert(0, model);
                }
                else
                {
                    m_ClosePopopItems.Add(model);
                }

                if (value == m_PreferencesSettings.ClosePopup)
                {
                    m_SelectedClosePopupItem = model;
                }
            }
        }

        void OnPreferencesSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the names listed here set HasChanged; any other property name, or a null one,
            // leaves ChangeState as it is.
            switch (e.PropertyName)
            {
                case "ClosePopup":
                case "SplashScreen":
                case "ConnectionDialog":
                case "HelpToolbars":
                case "HelpMenus":
                case "HelpFunctionKeys":
                case "Sounds":
                case "WindowCenterMain":
                case "WindowCenterPopup":
                case "ConfirmDelete":
                case "ConfirmCancel":
                case "ConfirmDisconnect":
                case "ConfirmExit":
                case "SmartGridOption":
                case "SmartCommandEntry":
                case "SmartCombo":
                case "IntermediateWait":
                    ChangeState = EnumChanged.HasChanged;
                    break;
            }
        }

        #region PROPERTIES

        public bool IsFocused
        {
            get => m_IsFocused;
            set
            {
                if (value != m_IsFocused)
                {
                    m_IsFocused = value;
                    OnPropertyChanged("IsFocused");
                }
            }
        }
        public override string Title => ixrinia.Resources.UIStrings.Preferences;
        public override bool IsViewOfSettings => true;

        public IPreferenceSettings Preference => m_PreferencesSettings;
        public ObservableCollection<ClosePopupViewModel> ClosePopupItems => m_ClosePopopItems;
        public ClosePopupViewModel SelectedClosePopupItem
        {
            get { return m_SelectedClosePopupItem; }
            set
            {
                if (value != SelectedClosePopupItem)
                {
                    m_SelectedClosePopupItem = value;
                    // The new item's key code goes into the shared settings object at once, so the
                    // edited value lives there until it is saved or reloaded.
                    m_PreferencesSettings.ClosePopup = m_SelectedClosePopupItem.VirtualKeyCode;
                    OnPropertyChanged("SelectedClosePopupItem");
                }
            }
        }

        #endregion

        #region METHODS

        public override void Close()
        {
            // Load is called only after a listed property has changed, so an untouched view closes
            // without touching the settings object.
            if (ChangeState == EnumChanged.HasChanged)
            {
                m_PreferencesSettings.Load();
            }

            // Unsubscribing before base.Close keeps the settings object from calling back into
            // this closed view.
            m_PreferencesSettings.PropertyChanged -= OnPreferencesSettingsPropertyChanged;
            base.Close();
        }

        protected override void InternalSave()
        {
            m_PreferencesSettings.Save();
            base.InternalSave();
        }

        #endregion

        #region FIELDS

        readonly IIniPreferenceSettings m_PreferencesSettings;
        ClosePopupViewModel m_SelectedClosePopupItem;
        readonly ObservableCollection<ClosePopupViewModel> m_ClosePopopItems = new ObservableCollection<ClosePopupViewModel>();
        bool m_IsFocused = true;

        #endregion
    }
}
