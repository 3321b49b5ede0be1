/*
 * Abstract base for selectors that list runnables. A subclass supplies RunnablesCollection, which
 * Items exposes, and can read its filtered collection from the protected field. The debugger
 * client and repository are set once at construction, and RunnableManager is read through the
 * repository. NextUniqueName proposes a runnable name that does not clash with any saved runnable
 * or any open runnable details view.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ixrinia.Runtime;
using ixrinia.Repository;
using ixrinia.Designer;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Recognition;

namespace ixrinia.IDE
{
    public abstract class RunnablesSelector : SelectorBase
    {
        #region Properties

        /// <summary>
        /// Left for subclasses to build and cache when they supply RunnablesCollection.
        /// </summary>
        protected FilteredObservableCollection<Runnable> m_FilteredCollection;
        public abstract ReadOnlyObservableCollection<Runnable> RunnablesCollection
        {
            get;
        }

        #endregion


        #region Properties (protected)

        protected IDeveloperRuntimeClient Debugger
        {
            get;
        }

        protected SidRepository Repository
        {
            get;
            private set;
        }

        /// <summary>
        /// Read through Repository on each access, so the repository passed to the constructor must
        /// not be null.
        /// </summary>
        public RunnableManager RunnableManager
        {
            get { return Repository.RunnableManager; }
        }

        #endregion


        #region Properties (protected)

        public override ICollection Items
        {
            get { return RunnablesCollection; }
        }

        #endregion

        #region Constructors

        protected RunnablesSelector(IDetailsPaneViewModel detailsPane,
            IDeveloperRuntimeClient debugger,
            SidRepository repository)
            : base(detailsPane)
        {
            this.Debugger = debugger;
            Repository = repository;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Union merges and de-duplicates the saved runnable names and the titles of open runnable
        /// views, and the generator then varies the requested name with a " ({0})" suffix until it
        /// is unused.
        /// </summary>
        public string NextUniqueName(string runnableName)
        {

            // Titles of open details views that match Runnable are included, so a new name also
            // avoids items that are open but not yet saved.
            var detailNames = (from view in DetailsPane.Items
                               where view.Match(typeof(Runnable))
                               select view.Title);

            var runnableNames = RunnableManager.Runnables.Select(runnable => runnable.Name);

            return UniqueNameGenerator.NextUniqueName(runnableNames.Union(detailNames), runnableName, " ({0})");
        }
        #endregion
    }
}
