using ixrinia.Configuration;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using System;
using System.Linq;
using ixrinia.Repository;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Defines data properties that are required by commands to implement the 
    /// shortcut object for objects that do not inherit from ActionSolution (for example the RuntimeClientManager).
    /// </summary>
    public interface ISolution : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when loading the repository fails, so callers can react without an exception
        /// reaching them.
        /// </summary>
        event EventHandler<RepositoryLoadErrorArgs> RepositoryLoadError;

        /// <summary>
        /// Gets the application breakpoints defined for this solution.
        /// </summary>
        IBreakPointCollection BreakPoints { get; }

        /// <summary>
        /// Gets the application configuration settings.
        /// </summary>
        ISettings Settings { get; }

        /// <summary>
        /// Gets the application user settings.
        /// </summary>
        IUserSettings UserSettings { get; }

        /// <summary>
        /// Gets the solution Repository.
        /// </summary>
        SidRepository Repository { get; }

        /// <summary>
        /// Gets a value indicating whether the Repository has been loaded.
        /// </summary>
        bool IsRepositoryLoaded { get; }

        /// <summary>
        /// Gets the runnable manager.
        /// </summary>
        IRunnableManager RunnableManager { get; }

        /// <summary>
        /// Gets the solution's Connection Manager.
        /// </summary>
        IConnectionManager ConnectionManager { get; }

        /// <summary>
        /// Gets the filename and path for the solution's "settings.ini" file.
        /// </summary>
        string SettingsFileName { get; }

        /// <summary>
        /// Gets a value indicating whether a solution, repository and datasource are loaded.
        /// </summary>
        bool IsSolutionLoaded { get; }
    }
}
