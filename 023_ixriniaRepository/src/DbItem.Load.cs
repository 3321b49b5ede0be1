namespace ixrinia.Repository
{
    public abstract partial class DbItem
    {
        /// <summary>
        /// Loads the item from a record already read from its table (the collections read a whole
        /// table at once): the key is set and the record deserialized. A record that cannot be
        /// read leaves the item invalid, as Deserialize does.
        /// </summary>
        public void Load(string key, byte[] definition)
        {
            m_IsLoading = true;
            try
            {
                Key = key;
                Deserialize(definition);
            }
            finally
            {
                m_IsLoading = false;
            }
        }
    }
}
