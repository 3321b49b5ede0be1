/*
 * Declares access to an object's parent, to named member objects, and to checks and resets of
 * property values addressed by name or by numeric code.
 */
namespace ixrinia.Utilities
{
  public interface IObjectAccessor
  {
    #region properties

    object Parent { get; }

    #endregion
    #region method interface

    object FindMemberObject(string name);

    bool HasPropertyValue(string propertyName);
    bool HasPropertyValue(ushort propertyCode);

    void ResetPropertyValue(string propertyName);
    void ResetPropertyValue(ushort propertyCode);

    #endregion
  }
}
