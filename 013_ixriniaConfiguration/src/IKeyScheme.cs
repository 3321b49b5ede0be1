using System.Collections.Generic;

namespace ixrinia.Configuration
{
    /// <summary>
    /// A named set of key maps, kept in a .nlk file or in the solution .ini file.
    /// </summary>
    public interface IKeyScheme
    {
        string Name { get; }

        string File { get; }

        bool IsChanged { get; }

        IReadOnlyList<KeyMap> KeyMaps { get; }
    }
}
