namespace ixrinia.Repository
{
    public interface IBinarySerializable {
        bool Deserializing { get; }    // True if in the middle of deserializing
        /// <summary>
        /// While set, the object must be neither used nor modified.
        /// </summary>
        bool IsInvalid { get; }  // Indicates that object has not been successfully deserialized - do not use or modify!
        byte[] Serialize();
        void Deserialize(byte[] data);
    }

     public interface IBinarySerializer<TModel> {
        /// <summary>
        /// HadError is set when data was only partly read. The item is still returned and counted
        /// as a table error.
        /// </summary>
        byte[] Serialize(TModel model);
        (TModel Item, bool HadError) Deserialize(byte[] data);
    }
}
