using System;

namespace obderio.Web.Extensions
{
    /// <summary>
    /// Specifies optional parameters for a Session instance.
    /// </summary>
    [Flags]
    public enum SessionOptions
    {
        /// <summary>
        /// Flags can be combined, for example RecreateWhenDestroyed | CreateWhenMissing gives 0x3.
        /// </summary>
        None = 0x0,
        RecreateWhenDestroyed = 0x1,
        CreateWhenMissing = 0x2,
    }
}
