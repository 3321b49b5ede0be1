using ixrinia.Fields;

namespace ixrinia.RuntimeClient.Helpers
{
    /// <summary>
    /// Saves host screens to screen files (.nl), once or each time a new screen arrives.
    /// </summary>
    public interface ISaveScreenHelper : System.IDisposable
    {
        /// <summary>
        /// Saves the last screen when the session ends.
        /// </summary>
        bool SaveLastScreen { get; set; }

        /// <summary>
        /// Saves every screen received to the next free file name.
        /// </summary>
        bool ContinuousSave { get; set; }

        /// <summary>
        /// Tells the user about each screen saved.
        /// </summary>
        bool NotifySaveScreen { get; set; }

        string SaveDirectory { get; set; }

        string SaveExtension { get; set; }

        void Save(IScreen screen, string filename);
    }
}
