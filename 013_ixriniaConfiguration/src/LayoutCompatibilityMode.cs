namespace ixrinia.Configuration
{
    /// <summary>
    /// Which layout rules screens are laid out by: the current ones or those of the original
    /// product.
    /// </summary>
    public enum LayoutCompatibilityMode
    {
        Default = 0,
        Original = 1
    }
}
