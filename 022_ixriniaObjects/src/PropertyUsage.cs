namespace ixrinia.Objects
{
    /// <summary>
    /// Specifies the property usage.
    /// </summary>
    public enum PropertyUsage
    {
        /// <summary>
        /// Common.
        /// </summary>
        Common = 0,

        /// <summary>
        /// Advanced.
        /// </summary>
        Advanced
    }
}
