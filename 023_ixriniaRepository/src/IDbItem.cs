namespace ixrinia.Repository
{
    public interface IChangeState {
        bool IsChanged { get; set; }    // This object has been modified since it was serialized
    }

    /// <summary>
    /// Persisted item identified by Key. Load may throw database exceptions.
    /// </summary>
    public interface IDbItem : IChangeState, IBinarySerializable {
        string Key { get; set; }        // Serialized object identifier
        bool IsDeleted { get; set; }    // True if has been deleted
        bool IsPersistent { get; }      // Indicates data can be saved
        void Load();    // Could throw a database related exception
    }
}
