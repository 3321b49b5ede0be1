namespace ixrinia.Utilities;

// This class is needed in order to be backwards compatible with Cloud session connection list in Wing Client.
public interface IReadOnlyIndexableList<TListType> : IReadOnlyList<TListType>
{
    /// <summary>
    /// Adds index lookup to a read-only list.
    /// </summary>
    int IndexOf(TListType item);
}
