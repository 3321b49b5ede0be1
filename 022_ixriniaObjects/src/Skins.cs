using System;

namespace ixrinia.Objects
{

    /// <summary>
    /// Skins.
    /// </summary>
    [Flags]
    public enum Skins
    {
        /// <summary>
        /// Classic.
        /// </summary>
        Classic = 1,
        /// <summary>
        /// Material.
        /// </summary>
        Material = 2,
        // Skins of earlier clients, which properties still name.
        Default = 4,
        XP = 8,
        Office2007 = 16,
        WPF = 32,
        Newlook = 64,
        /// <summary>
        /// All.
        /// </summary>
        All = short.MaxValue * 2 + 1
    }

}
