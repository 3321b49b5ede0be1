/*
 * Backs a save-as dialog for a screen. It lists the known screen IDs, keeps the ID being saved,
 * and links the typed name to the list selection. Typing a name selects the list entry with
 * exactly that name, and picking an entry copies its name into the text; the selection then
 * decides whether the save creates a new form, re-saves the current one or replaces another.
 * SaveCommand does nothing when run and only exposes CanSave as its enabled state for the view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

using ixrinia.Repository;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    public class SaveFormDialogViewModel : ObservableObject
    {
        private ScreenID m_SaveScreenID;
        private ScreenIDViewModel m_SelectedScreenID;
        private string m_ScreenIDName = String.Empty;

        public SaveFormDialogViewModel(IEnumerable<ScreenRecord> screenRecords, ScreenID existingScreenID)
        {
            // A null existing ID is rejected because the constructor reads its name and the key
            // comparisons below depend on it.
            if (null == existingScreenID)
                throw new ArgumentNullException("existingScreenID");

            m_SaveScreenID = existingScreenID;
            ScreenIDs = new MvvmObservableCollection<ScreenRecord, ScreenIDViewModel>(screenRecords, (item) => new ScreenIDViewModel(item.ScreenID));
            SaveScreenID = new ScreenIDViewModel(m_SaveScreenID);
            // Setting the name here also selects the matching list entry, if the list has one.
            ScreenIDName = m_SaveScreenID.Name;
            ScreenIDNameTextSelection = TextSelection.SelectAll;
            SaveCommand = new DelegateCommand((param) => { }, (param) => CanSave);
        }

        public MvvmObservableCollection<ScreenRecord, ScreenIDViewModel> ScreenIDs { get; private set; }

        /*
         * CanSave is false when:
         * 
         * (1) The selected item in the list view is not our "SaveScreenID", and the selected item is locked by the current user.
         * This means we are trying to replace the contents of some other screen ID, and we can't do that to
         * a locked item.
         *
         * (2) Or, the screen ID name is empty
         */
        public bool CanSave
        {
            get
            {
                if ((SelectedScreenID != null)
                && ((SelectedScreenID.ScreenID.Name != SaveScreenID.ScreenID.Name)
                && SelectedScreenID.ScreenID.IsLockedByUs))
                {
                    return false;
                }

                return !String.IsNullOrWhiteSpace(ScreenIDName);
            }
        }

        // check to see if we are replacing an existing form.
        public bool IsReplacingForm
        {
            get
            {
                // Replacing and re-saving differ only in whether the selected entry's key matches
                // the ID being saved. With no selection neither holds, and the form counts as new.
                if ((SelectedScreenID != null) && (m_SaveScreenID.Key != SelectedScreenID.ScreenID.Key))
                    return true;

                return false;
            }
        }

        // check to see if we are re-saving an existing form.
        public bool IsResavingForm
        {
            get
            {
                if ((SelectedScreenID != null) && (m_SaveScreenID.Key == SelectedScreenID.ScreenID.Key))
                    return true;
                return false;
            }
        }

        public bool IsNewForm { get { return !IsReplacingForm && !IsResavingForm; } }

        public DelegateCommand SaveCommand { get; private set; }

        public ScreenIDViewModel SaveScreenID { get; private set; }

        public ScreenIDViewModel SelectedScreenID
        {
            get { return m_SelectedScreenID; }
            set
            {
                // Ignores a value equal to the current selection or to SaveScreenID, and copies a
                // new entry's name into ScreenIDName. That name is already current, so the name
                // setter does nothing and the mutual updates stop there.
                if ((value != SelectedScreenID) && (value != SaveScreenID))
                {
                    m_SelectedScreenID = value;
                    if(value != null)
                        ScreenIDName = value.ScreenID.Name;
                    OnPropertyChanged("SelectedScreenID");
                }
            }
        }

        public TextSelection ScreenIDNameTextSelection { get; private set; }

        public string ScreenIDName
        {
            get { return m_ScreenIDName; }
            set
            {
                if (value != ScreenIDName)
                {
                    m_ScreenIDName = value;

                    OnPropertyChanged("ScreenIDName");
                    // SingleOrDefault throws InvalidOperationException if two entries share the
                    // name. A name with no match clears the selection, which makes the save a new
                    // form.
                    var matches = from screenID in ScreenIDs
                                  where screenID.ScreenID.Name == m_ScreenIDName
                                  select screenID;

                    var thefirst = matches.SingleOrDefault();
                    if (thefirst != null)
                        SelectedScreenID = thefirst;
                    else
                        SelectedScreenID = null;
                }
            }
        }
    }
}
