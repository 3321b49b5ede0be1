using ixrinia.ApplicationContext;
using ixrinia.License;
using ixrinia.Repository.Interfaces;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.Platform;
using System;

namespace ixrinia.IDE
{
    /// <summary>
    /// Represents the concept of a solution for the developer IDE.
    /// </summary>
    public class DeveloperSolution: Solution, IDeveloperSolution
    {
        /// <summary>
        ///   Gets a reference to the <see cref="ScreenFactory"/>.
        /// </summary>
        private IScreenFactory m_ScreenFactory;

        private MRUScreenRecordsList m_RecentForms;
        private MRURunnablesList m_RecentRunnables;

        /// <summary>
        ///   Gets the <see cref="IScreenFactory"/> dependency.
        /// </summary>
        private Func<IScreenFactory> ScreenFactoryFunc
        {
            get;
        }

        private IDispatcher Dispatcher
        {
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperSolution"/> class.
        /// </summary>
        public DeveloperSolution(CommandLineParameters parameters, ILicenseProvider licenseProvider, IUserContext userContext, Func<IScreenFactory> screenFactoryFunc, IDispatcher dispatcher)
            : base(parameters, licenseProvider, userContext, dispatcher)
        {
            ScreenFactoryFunc = screenFactoryFunc;
            Dispatcher = dispatcher;
        }

        /// <summary>
        ///   Gets a reference to the screen factory object.
        /// </summary>
        public IScreenFactory ScreenFactory
            =>
            m_ScreenFactory
            ?? (m_ScreenFactory = ScreenFactoryFunc());

        /// <summary>
        ///   Gets a reference to the recent forms list.
        /// </summary>
        public MRUScreenRecordsList FormsMRUList
            =>
            m_RecentForms
            ?? (m_RecentForms = new MRUScreenRecordsList(Repository.ScreenRecords, UserContext));

        /// <summary>
        ///   Gets a reference to the recent runnables list.
        /// </summary>
        public MRURunnablesList RunnablesMRUList
            =>
            m_RecentRunnables
            ?? (m_RecentRunnables = new MRURunnablesList(Repository.RunnableManager, UserContext));

        protected override void SetupRepository()
        {
            base.SetupRepository();

            // An MRU list is only created and pointed at the settings file when the repository has
            // the matching source, so a solution without runnables or screen records never builds
            // that list.
            if (Repository.RunnableManager != null)
            {
                RunnablesMRUList.SettingsFilePath = SettingsFileName;
            }

            if (Repository.ScreenRecords != null)
            {
                FormsMRUList.SettingsFilePath = SettingsFileName;
            }
        }

        protected override void AssignSettingsFileName(string settingsFileName)
        {
            base.AssignSettingsFileName(settingsFileName);
            // The screen factory is cleared when the settings file changes, so the next
            // ScreenFactory read calls the factory function again for the new settings.
            m_ScreenFactory = null;
        }

        protected override void ClearSettingsFileName()
        {
            // The MRU paths are emptied before the base clears its own name. Reading these
            // properties creates a list if none exists yet.
            RunnablesMRUList.SettingsFilePath = string.Empty;
            FormsMRUList.SettingsFilePath = string.Empty;

            base.ClearSettingsFileName();
        }
    }
}
