/*
 * Presents the project's screen records as three lists in the IDE (host forms, added forms and
 * master forms) and turns any selected item into a designable Screen. Each concrete selector picks
 * records from the repository with its own predicate, caches that filtered collection and exposes
 * it through Items. The shared base then sorts the view by Name, resolves an item that may be a
 * Screen, a ScreenID or a ScreenRecord into a Screen, and wraps it in a FormDetailsViewModel.
 * NewItem and ShowDetailsView differ per kind: each builds its own blank screen and opens
 * FormsViewModel in its own view mode.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections;
using System.Collections.ObjectModel;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Designer;
using ixrinia.Communications;
using ixrinia.Utilities;
using ixrinia.Recognition;
using ixrinia.ApplicationContext;
using System.ComponentModel;

namespace ixrinia.IDE
{
    /// <summary>
    /// Base for the form selectors: it holds the solution, reaches the repository through it, and
    /// resolves items to screens for the details pane.
    /// </summary>
    public abstract class FormsSelector : SelectorBase
    {
        #region Fields

        /// <summary>
        /// Cached by each subclass's FormsCollection getter on the first access that finds screen
        /// records, then reused by every later read.
        /// </summary>
        internal FilteredObservableCollection<ScreenRecord> m_FilteredCollection;

        #endregion

        #region Properties

        /// <summary>
        /// Supplied by each subclass with its own filter; Items returns it, so it is the source of
        /// the list shown for this selector.
        /// </summary>
        public abstract ReadOnlyObservableCollection<ScreenRecord>
            FormsCollection
        {
            get;
        }

        /// <summary>
        /// Set only in the constructor; Repository and every screen load go through it, so it must
        /// not be null.
        /// </summary>
        protected IDeveloperSolution Solution
        {
            get;
            private set;
        }

        protected SidRepository Repository
        {
            get { return Solution.Repository; }
        }

        #endregion

        #region Constructors

        protected FormsSelector(IDetailsPaneViewModel detailsPane,
            IDeveloperSolution solution)
            : base(detailsPane)
        {
            Solution = solution;
        }

        #endregion

        #region SelectorBase Implementation

        /// <summary>
        /// The New action is always shown for every forms selector.
        /// </summary>
        public override Visibility NewVisibility
        {
            get
            { return Visibility.Visible; }
        }

        public override ICollection Items
        {
            get { return FormsCollection; }
        }

        /// <summary>
        /// Resolves the item through GetDataContext first, so a Screen, a ScreenID or a
        /// ScreenRecord all end up as the same kind of details view model.
        /// </summary>
        public override DetailsViewModel CreateDetailsViewModel(object item)
        {
            Screen screen = (Screen)this.GetDataContext(item);
            return new FormDetailsViewModel(
                DetailsPane,
                Solution,
                screen);
        }

        /// <summary>
        /// Uses the solution's screen factory and the repository's records so that an ID can be
        /// looked up before the screen is built.
        /// </summary>
        public override object GetDataContext(object item)
        {
            return ConvertObjectToScreen(
                Solution.ScreenFactory,
                Repository.ScreenRecords,
                item);
        }

        /// <summary>
        /// Keeps the base view and adds an ascending sort on the Name property, so forms are listed
        /// alphabetically whatever order the records arrive in.
        /// </summary>
        protected override CollectionViewSource 
            CreateCollectionViewSource(ICollection sourceCollection)
        {
            CollectionViewSource view = base.CreateCollectionViewSource(sourceCollection);
            view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            return view;
        }

        #endregion

        #region Static

        /// <summary>
        /// Accepts three item shapes: a Screen is returned unchanged, a ScreenID is looked up in
        /// the record collection, and anything else is cast to ScreenRecord.
        /// </summary>
        public static Screen ConvertObjectToScreen(
            IScreenFactory screenFactory,
            ScreenRecordCollection screenRecords,
            Object item)
        {
            Screen screen = item as Screen;
            if (screen != null)
            {
                return screen;
            }

            ScreenRecord screenRecord;
            ScreenID screenId = item as ScreenID;
            if (screenId != null)
            {
                screenRecord = screenRecords.FindByScreenID(screenId);
            }
            else
            {
                // An item that is none of the three types makes this cast throw
                // InvalidCastException.
                screenRecord = (ScreenRecord)item;
            }
            
            return LoadScreen(screenFactory, screenRecord);
        }

        public static Screen LoadScreen(IScreenFactory screenFactory,
            ScreenRecord screenRecord)
        {
            Screen screen;
            // Added forms are built from their ID alone; every other record is built from its
            // stored host screen data together with its ID.
            if (screenRecord.ScreenID.IsAddedForm)
            {
                screen = screenFactory.DesignScreen(screenRecord.ScreenID);
            }
            else
            {
                screen = screenFactory.DesignScreen(screenRecord.HostScreenData, screenRecord.ScreenID);
            }
            return screen;
        }
        #endregion
    }
    
    
    /// <summary>
    /// Lists host forms, the records whose ID reports IsHostForm.
    /// </summary>
    public class HostFormsSelector : FormsSelector
    {
        #region Constructors
        
        public HostFormsSelector(
            IDeveloperSolution solution,
            IDetailsPaneViewModel detailsPane,
            SidRepository repository)
            : 
            base(detailsPane, solution)
        {
        }
        #endregion

        #region FormsSelector Implementation

        public override string Name
        {
            get { return "Host Forms"; }
        }

        public override string Description
        {
            get { return "Use host forms to customize the appearance of the graphical forms generated from your host application."; }
        }

        public override string Icon
        {
            get { return "/ixrinia.IDE.Resources;Component/Graphics/Rules/HostForms.ico"; }
        }

        public override ReadOnlyObservableCollection<ScreenRecord>
            FormsCollection
        {
            get
            {
                // While the repository has no screen records, a fresh empty list is returned and
                // nothing is cached, so a later read can still build the filter once records
                // exist.
                if (Repository.ScreenRecords == null)
                {
                    return new ReadOnlyObservableCollection<ScreenRecord>(new ObservableCollection<ScreenRecord>());
                }

                if (m_FilteredCollection == null)
                {
                    m_FilteredCollection =
                        new FilteredObservableCollection<ScreenRecord>(
                            Repository.ScreenRecords,
                            record => record.ScreenID.IsHostForm);
                }

                // A new read-only wrapper is made on each read, but all of them wrap the same
                // cached filtered collection.
                return new ReadOnlyObservableCollection<ScreenRecord>(m_FilteredCollection);
            }
        }

        /// <summary>
        /// Builds a blank host form from empty host screen data with no recognition flags, marks it
        /// as generated and gives it a program and host ID.
        /// </summary>
        public override Object NewItem()
        {
            HostScreenData screenData = new HostScreenData();
            Screen screen = Solution.ScreenFactory.DesignScreen(screenData, RecognitionFlags.None);
            screen.OA.IsGenerated = true;
            screen.ScreenID = new ScreenID(ScreenIDOptions.Program | ScreenIDOptions.Host);
            // Every new host form starts with an exit function key entry.
            screen.FunctionKeys.Add("EXITKEY", "Exit", 114);
            return screen;
        }
        #endregion

        /// <summary>
        /// Opens the forms list in the details pane in host-forms mode, with this selector passed
        /// in as its source.
        /// </summary>
        public override void ShowDetailsView()
        {
            DetailsPane.Add(new FormsViewModel(DetailsPane, Solution, this)
            { View = FormsViewModel.ViewMode.HostForms });
        }
    }

    /// <summary>
    /// Lists added forms, excluding any that are also master forms.
    /// </summary>
    public class AddedFormsSelector : FormsSelector
    {
        #region Constructors

        public AddedFormsSelector(
            IDeveloperSolution solution,
            IDetailsPaneViewModel detailsPane,
            SidRepository repository)
            : 
            base(detailsPane, solution)
        {
        }

        #endregion

        #region FormsSelector Implementation

        public override string Name
        {
            get { return "Added Forms"; }
        }

        public override string Description
        {
            get { return "Use added forms to define interfaces for new functionality within your application."; }
        }

        public override string Icon
        {
            get { return "/ixrinia.IDE.Resources;Component/Graphics/Rules/AddedForms.ico"; }
        }

        public override ReadOnlyObservableCollection<ScreenRecord>
            FormsCollection
        {
            get
            {
                if (Repository.ScreenRecords == null)
                {
                    return new ReadOnlyObservableCollection<ScreenRecord>(new ObservableCollection<ScreenRecord>());
                }

                if (m_FilteredCollection == null)
                {
                    // A record flagged as both added and master is shown only by
                    // MasterFormsSelector, because this predicate rejects master forms.
                    m_FilteredCollection =
                        new FilteredObservableCollection<ScreenRecord>(
                            Repository.ScreenRecords,
                            record => record.ScreenID.IsAddedForm && !record.ScreenID.IsMasterForm);

                }

                return new ReadOnlyObservableCollection<ScreenRecord>(m_FilteredCollection);
            }
        }

        /// <summary>
        /// New added forms come from the factory's parameterless DesignScreen, with no host data or
        /// ID supplied here.
        /// </summary>
        public override Object NewItem()
        {
            return Solution.ScreenFactory.DesignScreen();

        }

        #endregion

        public override void ShowDetailsView()
        {
            DetailsPane.Add(new FormsViewModel(DetailsPane, Solution, this)
            { View = FormsViewModel.ViewMode.AddedForms });
        }
    }

    /// <summary>
    /// Lists master forms, the records whose ID reports IsMasterForm.
    /// </summary>
    public class MasterFormsSelector : FormsSelector
    {
        #region Constructors

        public MasterFormsSelector(
            IDeveloperSolution solution,
            IDetailsPaneViewModel detailsPane,
            SidRepository repository)
            :
            base(detailsPane, solution)
        {
        }

        #endregion

        #region FormsSelector Implementation

        public override string Name
        {
            get { return "Master Forms"; }
        }

        public override string Description
        {
            get { return "Use master forms to display a consistent user interface across all application screens."; }
        }

        public override string Icon
        {
            get { return "/ixrinia.IDE.Resources;Component/Graphics/Rules/MasterForms.ico"; }
        }

        public override ReadOnlyObservableCollection<ScreenRecord>
            FormsCollection
        {
            get
            {
                if (Repository.ScreenRecords == null)
                {
                    return new ReadOnlyObservableCollection<ScreenRecord>(new ObservableCollection<ScreenRecord>());
                }

                if (m_FilteredCollection == null)
                {
                    m_FilteredCollection =
                        new FilteredObservableCollection<ScreenRecord>(
                            Repository.ScreenRecords,
                            record => record.ScreenID.IsMasterForm);
                }

                return new ReadOnlyObservableCollection<ScreenRecord>(m_FilteredCollection);
            }
        }

        public override Object NewItem()
        {
            // Master forms get their own factory method rather than DesignScreen.
            Screen screen = Solution.ScreenFactory.DesignMasterScreen();
            
            return screen;

        }

        #endregion

        public override void ShowDetailsView()
        {
            DetailsPane.Add(new FormsViewModel(DetailsPane, Solution, this)
            { View = FormsViewModel.ViewMode.MasterForms });
        }
    }
}
