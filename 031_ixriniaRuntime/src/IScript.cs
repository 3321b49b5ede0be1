using ixrinia.Repository.Interfaces;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Represents a script which can be parsed by newlook.
    /// </summary>
    public interface IScript : IRunnable
    {
        /// <summary>
        /// Gets or sets the scripting language name which can be parsed by newlook.  This may be null.
        /// </summary>
        string ScriptLanguage { get; set; }

        /// <summary>
        /// Gets the script source
        /// </summary>
        string Source { get; }
    }
}
