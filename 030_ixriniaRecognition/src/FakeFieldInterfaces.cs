namespace ixrinia.Recognition
{
    /// <summary>
    /// Interface for access to Open Access field properties
    /// </summary>
    public interface ISupportsOpenAccessFieldInfo
    {
        /// <summary>
        /// Returned by ref so callers can modify the stored struct in place instead of a copy.
        /// </summary>
        ref OpenAccessFieldInfo OA { get; }
    }

    /// <summary>
    /// Interface for access to Open Access screen properties
    /// </summary>
    public interface ISupportsOpenAccessScreenInfo
    {
        /// <summary>
        /// By ref, like the field variant, so screen settings changes write through.
        /// </summary>
        ref OpenAccessScreenInfo OA { get; }
    }
}
