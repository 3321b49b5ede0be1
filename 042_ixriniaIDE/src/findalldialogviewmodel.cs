namespace ixrinia.IDE
{
    /// <summary>
    /// The view model for the FindAllDialog.
    /// </summary>
    public class FindAllDialogViewModel
    {
        #region Properties

        #region RunnableSearcher

        /// <summary>
        /// Gets the object for the RunnableSearcher view model.
        /// </summary>
        public RunnableSearcherViewModel RunnableSearcher
        {
            // The XAML binds to FindText and Results on this object, so it must be set before the
            // view is shown.
            get;
        }

        #endregion
        #region FindCommand

        /// <summary>
        /// Invoked when the user clicks on the find button.
        /// </summary>
        public Utilities.UI.DelegateCommand FindCommand { get; }

        #endregion
        #region StopCommand

        /// <summary>
        /// Invoked when the user clicks on the stop button.
        /// </summary>
        public Utilities.UI.DelegateCommand StopCommand { get; }

        #endregion
        #region CloseCommand

        /// <summary>
        /// Invoked when the user closes this dialog.
        /// </summary>
        public Utilities.UI.DelegateCommand<Utilities.IModelessWindowView> CloseCommand { get; }

        #endregion

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public FindAllDialogViewModel(RunnableSearcherViewModel runnableSearcher, Repository.Interfaces.IRunnableManager runnableManager)
        {
            RunnableSearcher = runnableSearcher;

            FindCommand = new Utilities.UI.DelegateCommand(() =>
            {
                // The search covers every runnable held by the manager passed to the constructor,
                // not only the ones that are open.
                RunnableSearcher.SearchAll(runnableManager);
            });

            StopCommand = new Utilities.UI.DelegateCommand(() =>
            {
                // Stop goes through the same searcher, so it applies to the search that Find
                // started.
                RunnableSearcher.StopSearchAll();
            });

            CloseCommand = new Utilities.UI.DelegateCommand<Utilities.IModelessWindowView>((thisWindow) =>
            {
                // The XAML passes the window itself as the command parameter, so the view model
                // can close it without holding a reference to it.
                thisWindow.Close();
            });
        }
        #endregion
    }
}
