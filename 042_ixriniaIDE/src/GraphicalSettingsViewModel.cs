/*
 * Presents the graphical appearance schemes held in the display settings as a collection of view
 * models, and tracks two separate choices: the scheme being edited (selected) and the scheme in
 * use (active). The constructor looks for a scheme whose name matches the stored current scheme
 * name. If none matches, it creates one from defaults and makes it both selected and active. The
 * new, delete and make-active commands change the underlying settings list and then select from
 * Schemes, so they depend on that wrapped collection mirroring the model list. Edits to the
 * selected scheme, and any public change of the active scheme, mark the shared DisplaySettings as
 * changed.
 */
using ixrinia.RuntimeClient;
using ixrinia.Repository;
using ixrinia.Configuration;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ixrinia.IDE
{
    public class GraphicalSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Created lazily by the Schemes getter, wrapping Display.GraphicalAppearanceItems with one
        /// GraphicalSchemeViewModel per model item.
        /// </summary>
        MvvmObservableCollection<GraphicalAppearanceScheme, GraphicalSchemeViewModel> m_Schemes;
        /// <summary>
        /// The selected and active schemes can differ: selection is what the page edits, activation
        /// is what CurrentDspSchemeName names.
        /// </summary>
        GraphicalSchemeViewModel m_SelectedScheme;
        GraphicalSchemeViewModel m_ActiveScheme;

        private DisplaySettingsViewModel DisplaySettings { get; set; }
        private IIniDisplaySettings Display { [DebuggerStepThrough]get { return DisplaySettings.Display; } }

        public DelegateCommand NewSchemeCommand { get; private set; }
        public DelegateCommand DeleteSchemeCommand { get; private set; }
        public DelegateCommand MakeActiveCommand { get; private set; }

        public GraphicalSettingsViewModel(DisplaySettingsViewModel displaySettings)
        {
            // Must be assigned before Schemes is read, because both Schemes and Display go through
            // DisplaySettings.
            this.DisplaySettings = displaySettings;
            // Schemes are matched by name; the break makes the first scheme with that name win.
            foreach (GraphicalSchemeViewModel scheme in this.Schemes)
            {
                if (scheme.Name == this.Display.CurrentDspSchemeName)
                {
                    this.SelectedScheme = scheme;
                    // Called without a callback so no "ActiveScheme" notification is raised, which
                    // keeps the page from being marked changed merely by opening it.
                    SetInternalActiveScheme(scheme);
                    break;
                }
            }

            // If not yet set the current DspScheme is not found. This is an IDE object,
            // and not part of the application stored settings. It represents all changes
            // in this Display page, so create it
            if (this.ActiveScheme == null)
            {
                // Adds a scheme named "Current Scheme", or that name with a suffix from the "
                // ({0})" pattern when it is taken, and writes its name to CurrentDspSchemeName
                // through SetInternalActiveScheme.
                this.SelectedScheme = GenerateCurrentGraphicalScheme();
                SetInternalActiveScheme(this.SelectedScheme);
            }

            // Creating a scheme has no precondition, so the can-execute delegate returns true
            // unconditionally.
            NewSchemeCommand = new DelegateCommand((object p) =>
            {
                DoNewScheme();
            }, (object p) =>
            {
                return true;
            });

            DeleteSchemeCommand = new DelegateCommand((object p) =>
            {
                DoDeleteScheme();
            }, (object p) =>
            {
                return CanDeleteScheme;
            });

            MakeActiveCommand = new DelegateCommand((object p) =>
            {
                DoMakeActive();
            }, (object p) =>
            {
                return CanMakeActive;
            });
        }

        /// <summary>
        /// Starts true; the setter raises a notification only when the value actually flips.
        /// </summary>
        bool m_IsFocused = true;

        public bool IsFocused
        {
            get { return m_IsFocused; }
            set
            {
                if (value != this.m_IsFocused) { this.m_IsFocused = value; OnPropertyChanged("IsFocused"); }
            }
        }

        public MvvmObservableCollection<GraphicalAppearanceScheme, GraphicalSchemeViewModel> Schemes
        {
            get
            {
                // The first callback wraps each model in a view model; the second callback is
                // empty.
                if (m_Schemes == null)
                    m_Schemes = new MvvmObservableCollection<GraphicalAppearanceScheme, GraphicalSchemeViewModel>(Display.GraphicalAppearanceItems,
                        (GraphicalAppearanceScheme model) => { return new GraphicalSchemeViewModel(model); },
                        (GraphicalSchemeViewModel viewModel) => {});

                return m_Schemes;
            }
        }

        public bool IsSchemeSelected
        {
            get
            {
                return this.SelectedScheme != null;
            }
        }

        public GraphicalSchemeViewModel SelectedScheme
        {
            get
            {
                return m_SelectedScheme;
            }
            set
            {
                // Reference comparison: assigning the current selection again does nothing,
                // including no SelectFirstCategory call.
                if (value != this.m_SelectedScheme)
                {
                    // The handler is moved to the new selection because OnSchemePropertyChanged
                    // acts on SelectedScheme rather than on the sender; a handler left on the old
                    // scheme would flag the wrong scheme as changed.
                    if (this.m_SelectedScheme != null)
                    {
                        this.m_SelectedScheme.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnSchemePropertyChanged);
                    }

                    this.m_SelectedScheme = value;

                    if (this.m_SelectedScheme != null)
                    {
                        this.m_SelectedScheme.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnSchemePropertyChanged);
                    }

                    OnPropertyChanged("SelectedScheme");
                    OnPropertyChanged("IsSchemeSelected");

                    if (this.m_SelectedScheme != null)
                    {
                        // Select the first category 
                        this.m_SelectedScheme.SelectFirstCategory();
                    }
                }
            }
        }

        public GraphicalSchemeViewModel ActiveScheme
        {
            get
            {
                return m_ActiveScheme;
            }
            set
            {
                // The public setter passes a callback so "ActiveScheme" is raised, which
                // OnPropertyChanged turns into a HasChanged state.
                SetInternalActiveScheme(value, () =>
                {
                    OnPropertyChanged("ActiveScheme");
                });
            }
        }

        private void SetInternalActiveScheme(GraphicalSchemeViewModel activeScheme, Action actionOnActiveSchemeChanged = null)
        {
            // Does nothing when the scheme is unchanged, so the callback runs only on a real
            // switch.
            if (activeScheme != this.m_ActiveScheme) 
            { 
                if (this.m_ActiveScheme != null) 
                { 
                    // Clearing the previous flag first means this path leaves at most one view
                    // model with IsActive set.
                    this.m_ActiveScheme.IsActive = false; 
                }
        
                this.m_ActiveScheme = activeScheme; 
        
                if (this.m_ActiveScheme != null) 
                { 
                    this.m_ActiveScheme.IsActive = true; 
                    // The stored current scheme name follows the active scheme; passing null
                    // leaves CurrentDspSchemeName as it was.
                    Display.CurrentDspSchemeName = activeScheme.Name; 
                } 
        
                if (actionOnActiveSchemeChanged != null)
                {
                    actionOnActiveSchemeChanged();
                }
            }
        }

        private void DoNewScheme()
        {
            IEnumerable<string> existingNames = Display.GraphicalAppearanceItems.Select(item => item.Name);
            // Unique against the names already in the model list, with the same " ({0})" suffix
            // pattern as the generated current scheme.
            string name = UniqueNameGenerator.NextUniqueName(existingNames, "New Scheme", " ({0})");
            Display.NewGraphicalAppearanceScheme(name);
            // The scheme just added to the model is taken to be the last entry of Schemes.
            this.SelectedScheme = Schemes.Last();
        }

        private bool CanDeleteScheme
        {
            get { return this.SelectedScheme != null; }
        }

        private void DoDeleteScheme()
        {
            // Repeats the can-execute check in case the command is run without it.
            if (this.SelectedScheme == null) return;

            ConfirmationDialogViewModel vm = new ConfirmationDialogViewModel(Resources.UIStrings.ConfirmDelete, 
                String.Format(Resources.UIStrings.ConfirmDeleteScheme, SelectedScheme.Name), Resources.UIStrings.Delete, true);

            // The deletion stops when the confirmation dialog's result equals false.
            if(DisplaySettings.DetailsPane.ModalDialogService.ShowDialog<ConfirmationDialogViewModel>(vm) == false) 
                return; 
            
            // The position is captured before deleting so the neighbour at the same place can be
            // selected afterwards.
            int index = Schemes.IndexOf(this.SelectedScheme);

            // save last key to force re-select of same Scheme
            Display.LastDspSchemeName = SelectedScheme.ToString();

            // Delete selected scheme
            Display.DeleteDspScheme(SelectedScheme.Scheme);

            // Example: with 4 schemes, deleting index 3 leaves Count 3, so index becomes 2;
            // deleting index 1 selects the scheme that moved into index 1. When the list becomes
            // empty, index is -1 and no new selection is made.
            if (index >= Schemes.Count) 
                 index = Schemes.Count - 1;

            if (index >= 0) 
                 this.SelectedScheme = Schemes[index]; 
        }

        /// <summary>
        /// The command is disabled when nothing is selected or when the selection's name already
        /// equals the current scheme name.
        /// </summary>
        private bool CanMakeActive
        {
            get
            {
                if (this.SelectedScheme == null)
                    return false;

                if (this.SelectedScheme.Name == this.Display.CurrentDspSchemeName)
                    return false;

                return true;
            }
        }

        private void DoMakeActive()
        {
            this.ActiveScheme = this.SelectedScheme;
        }

        /// <summary>
        /// Any "ActiveScheme" notification marks the display settings changed before the base class
        /// raises the event.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == "ActiveScheme")
                this.DisplaySettings.ChangeState = EnumChanged.HasChanged;

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Only the listed appearance properties count as edits; any other property name is
        /// ignored.
        /// </summary>
        void OnSchemePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                case "SchemeForegroundColor":
                case "SchemeBackgroundColor":
                case "FontName":
                case "FontSize":
                case "IsFontBold":
                case "IsFontItalic":
                case "IsFontUnderline":
                    this.DisplaySettings.ChangeState = EnumChanged.HasChanged;
                    this.SelectedScheme.Scheme.Changed = true;
                    // Renaming the active scheme also updates CurrentDspSchemeName so the stored
                    // name keeps matching it.
                    if ((e.PropertyName == "Name") && (this.SelectedScheme == this.ActiveScheme))
                    {
                        Display.CurrentDspSchemeName = this.SelectedScheme.Name;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a scheme from defaults with a name unique among existing items and returns its
        /// view model, taken as the last entry of Schemes.
        /// </summary>
        GraphicalSchemeViewModel GenerateCurrentGraphicalScheme()
        {
            IEnumerable<string> existingNames = Display.GraphicalAppearanceItems.Select(item => item.Name);
            string currentSchemeName = UniqueNameGenerator.NextUniqueName(existingNames, "Current Scheme", " ({0})");
            Display.NewGraphicalAppearanceSchemeFromDefaults(currentSchemeName);
            return Schemes.Last();
        }
    }
}
