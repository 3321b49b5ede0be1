namespace ixrinia.Utilities
{
  /// <summary>
  /// Supplements the <see cref="IObjectAccessor"/> interface with operations to get and set indexed properties. 
  /// </summary>
  public interface IObjectIndexedPropertyAccessor
  {
    #region method interface

    /// <summary>
    /// Index holds one entry per dimension of the indexed property; returns false instead of
    /// throwing when the value cannot be read.
    /// </summary>
    bool TryGetPropertyValue(string propertyName, int[] index, out object properyValue);

    object GetPropertyValue(string propertyName, int[] index);
    void SetPropertyValue(string propertyName, int[] index, object propertyValue);

    #endregion
  }
}
