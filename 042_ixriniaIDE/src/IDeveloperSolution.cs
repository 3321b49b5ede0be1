using System.ComponentModel;
using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.Repository;
using ixrinia.RuntimeClient;
using ixrinia.Resources;

namespace ixrinia.IDE {
    /// <summary>
    /// Solution as the IDE sees it, adding a screen factory and recently used lists.
    /// </summary>
    public interface IDeveloperSolution : ISolution, INotifyPropertyChanged {
        IScreenFactory ScreenFactory { get; }

        /// <summary>
        /// Most recently used screen records, kept beside the most recently used runnables.
        /// </summary>
        MRUScreenRecordsList FormsMRUList { get; }

        MRURunnablesList RunnablesMRUList { get; }

        /// <summary>
        /// Setting it opens the named solution; null closes it.
        /// </summary>
        new string SettingsFileName { get; set; }

        /// <summary>
        /// The settings of the solution's .ini file.
        /// </summary>
        new IIniSettings Settings { get; }
    }
}
