namespace obderio.Web
{
    /// <summary>
    /// A structure that represents the screens to be presented to the user.
    /// </summary>
    public struct DisplayState
    {
        #region Public Members

        /// <summary>
        /// Construct an instance of the display state using the specified title, master screen, active screen and base screen.
        /// </summary>
        ///
        /// <param name="title">
        /// The title of the form.
        /// </param>
        /// <param name="masterScreen">
        /// The master or parent screen of the executing procedure.
        /// </param>
        /// <param name="activeScreen">
        /// The active screen that is presented to the user.
        /// </param>
        /// <param name="baseScreen">
        /// The base screen used when no active screen is being used.
        /// </param>
        public DisplayState(string title, ixrinia.ApplicationContext.Screen masterScreen,
            ixrinia.ApplicationContext.Screen activeScreen, ixrinia.ApplicationContext.Screen baseScreen)
        {
            // Any of the three screens may be null. OuterMostScreen falls back from the master
            // screen to the base screen.
            Title = title;
            MasterScreen = masterScreen;
            ActiveScreen = activeScreen;
            BaseScreen = baseScreen;
        }

        /// <summary>
        /// Property to retrieve the form title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Property to retrieve the outermost screen of the executing procedure.
        /// </summary>
        public ixrinia.ApplicationContext.Screen MasterScreen { get; }

        /// <summary>
        /// Property to retrieve the active screen that is to be presented to the user.
        /// </summary>
        public ixrinia.ApplicationContext.Screen ActiveScreen { get; }

        /// <summary>
        /// Property to retrieve the active screen that is to be presented to the user.
        /// </summary>
        public ixrinia.ApplicationContext.Screen TopScreen => ActiveScreen;

        /// <summary>
        /// Property to retrieve the base screen that is active when no active screen is to be presented to the user.
        /// </summary>
        public ixrinia.ApplicationContext.Screen BaseScreen { get; }

        /// <summary>
        /// Property to retrieve the main screen or master screen of the procedure.
        /// </summary>
        public ixrinia.ApplicationContext.Screen OuterMostScreen => MasterScreen ?? BaseScreen;

        #endregion
    }
}
