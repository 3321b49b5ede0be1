using System.Collections.Generic;

namespace ixrinia.Configuration
{
    /// <summary>
    /// Display settings kept in the solution .ini file; the schemes are the .nlg and .nlh files
    /// beside it.
    /// </summary>
    public interface IIniDisplaySettings : IDisplaySettings
    {
        bool IsReadOnly { get; }

        IEnumerable<GraphicalAppearanceScheme> GraphicalAppearanceItems { get; }

        IEnumerable<EmulatorAppearanceScheme> EmulatorAppearanceItems { get; }

        void Load();

        void Save();

        void DeleteDspScheme(GraphicalAppearanceScheme scheme);

        GraphicalAppearanceScheme NewGraphicalAppearanceSchemeFromDefaults(string name);

        EmulatorAppearanceScheme NewEmulatorAppearanceSchemeFromDefaults(string name);
    }
}
