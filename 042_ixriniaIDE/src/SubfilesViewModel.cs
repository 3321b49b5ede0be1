/*
 * Edits the subfile rules in the details pane. The rule settings map directly onto the
 * SubfileRules model, and its SubMarkers collection is passed to the base together with a factory
 * that wraps each marker in a SubfileMarkerViewModel. Change events from the model are raised
 * again under the same names, while IsChanged sets ChangeState. Saving writes the rules, releases
 * a lock held by this editor and then runs the base save. Closing releases the lock and reloads
 * the rules, so unsaved edits are dropped. Select lets a query result highlight one marker.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    public class SubfilesViewModel : DbItemCollectionViewModel<SubMarker, SubfileMarkerViewModel>
    {
        #region Helper Properties

        private SubfileRules SubfileRules { get; set; }

        /// <summary>
        /// The same list as the base's ViewModels, exposed under a marker-specific name.
        /// </summary>
        public ReadOnlyCollection<SubfileMarkerViewModel> SubMarkers
        {
            get { return  ViewModels; }
        }

        #endregion

        #region Data Members

        private bool m_IsFocused = true;

        #endregion

        public SubfilesViewModel(IDetailsPaneViewModel detailsPane, SubfileRules subfileRules)
            : base(detailsPane, subfileRules, subfileRules.SubMarkers, item => new SubfileMarkerViewModel(item))
        {
            SubfileRules = subfileRules;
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
            get { return UIStrings.Subfiles; }
        }

        #endregion

        #region Model Properties

        // Property mappings to the rules model
        //
        public string DefaultOption
        {
            get { return SubfileRules.DefaultOption; }

            set
            {
                // The setters here assign every value, even an unchanged one, with no equality
                // check.
                SubfileRules.DefaultOption = value;
            }
        }

        public bool AutoDetectColumns
        {
            get { return SubfileRules.AutoDetectColumns; }

            set
            {
                SubfileRules.AutoDetectColumns = value;
            }
        }

        public bool AutoFitColumns
        {
            get { return SubfileRules.AutoFitColumns; }

            set
            {
                SubfileRules.AutoFitColumns = value;
            }
        }

        public int BlockSize
        {
            get { return SubfileRules.BlockSize; }

            set
            {
                SubfileRules.BlockSize = value;
            }
        }

        public bool LoadAllRecords
        {
            get { return SubfileRules.LoadAllRecords; }

            set
            {
                SubfileRules.LoadAllRecords = value;
            }
        }

        #endregion

        #region DbItemViewModel<TDbItemType>

        // Save Repository and Unlock
        //
        protected override void InternalSave()
        {
            // The rules are written first, the lock is released only if this editor holds it, and
            // the base save runs last.
            SubfileRules.Save();

            if (SubfileRules.IsLockedByUs)
                SubfileRules.Unlock();

            base.InternalSave();
        }

        #endregion

        #region DbItemViewModel<TDbItemType> Overrides

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The base handler runs first. The listed names are then raised again so that bindings
            // to these wrappers refresh.
            base.OnModelPropertyChanged(sender, args);

            switch (args.PropertyName)
            {
                case "DefaultOption":
                case "AutoDetectColumns":
                case "AutoFitColumns":
                case "LoadAllRecords":
                case "BlockSize":
                    OnPropertyChanged(args.PropertyName);
                    break;

                // Unsaved edits in the model give EnumChanged.HasChanged; a model without them
                // gives HasNotChanged.
                case "IsChanged":
                    ChangeState = SubfileRules.IsChanged ? EnumChanged.HasChanged : EnumChanged.HasNotChanged;
                    break;
            }
        }
        #endregion

        #region Navigation from Query

        public void Select(ISubMarker marker)
        {
            // Select the incoming interest marker
            //
            SubfileMarkerViewModel model = SubMarkers.FirstOrDefault(x => x.SubMarker == marker);

            if (model == null)
                return;

            // Clearing first makes this marker the only selection.
            SelectedViewModels.Clear();
            SelectedViewModels.Add(model);
        }

        /// <summary>
        /// Clean up. Unlock and reload file since last change wasn't committed
        /// </summary>
        public override void Close()
        {
            if (SubfileRules.IsLockedByUs)
                SubfileRules.Unlock();

            // Reloading after unlocking discards edits that were never saved.
            SubfileRules.Load();

            base.Close();
        }

        protected override SubMarker CreateNew()
        {
            // Each call returns a new SubMarker from its parameterless constructor.
            return new SubMarker();
        }

        #endregion
    }
}
