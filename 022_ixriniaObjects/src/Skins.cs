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
        /// <summary>
        /// All.
        /// </summary>
        All = short.MaxValue * 2 + 1
    }

}
