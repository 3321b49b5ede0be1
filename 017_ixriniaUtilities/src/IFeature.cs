namespace ixrinia.Utilities;

/// <summary>
/// An interface to provide information relative to whether a feature is enabled.
/// </summary>
public interface IFeature
{
    /// <summary>
    /// Whether the feature is enabled.
    /// </summary>
    bool IsEnabled { get; }
}
