namespace ixrinia.Utilities;

/// <summary>
/// Provides a base interface to copy the current instance from another instance.
/// </summary>
public interface ICopyable
{
    /// <summary>
    /// Copies the state of another instance of the same type into this instance.
    /// </summary>
    void CopyFrom(ICopyable item);
}
