namespace ixrinia.Objects
{
    /// <summary>
    /// Specifies the supported product.
    /// </summary>
    public enum SupportedProduct
    {
        /// <summary>
        /// All.
        /// </summary>
        All = 0,
        /// <summary>
        /// Client only.
        /// </summary>
        ClientOnly,
        /// <summary>
        /// Server only.
        /// </summary>
        ServerOnly,
    }
}
