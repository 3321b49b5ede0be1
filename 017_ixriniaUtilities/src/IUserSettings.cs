using System.Xml.Linq;

namespace ixrinia.Utilities;

/// <summary>
/// Settings are stored as named XML sections in one file.
/// </summary>
public interface IUserSettings
{
    /// <summary>
    /// The filename associated with this settings instance.
    /// </summary>                
    string FileName { get; set; }

    /// <summary>
    /// Returns an xml element of a specific section.
    /// </summary>
    /// <param name="section">The section name.</param>
    /// <returns>
    /// <see cref="XElement"/> corresponding to the section or null
    /// if not found.
    /// </returns>
    XElement GetSection(string section);

    /// <summary>
    /// Sets the specified <see cref="XElement"/> in the given section.
    /// </summary>
    /// <param name="section">The section name.</param>
    /// <param name="element">The Xml element.</param>
    void SetSection(string section, XElement element);

    /// <summary>
    /// Saves the settings
    /// </summary>
    void Save();
}
